using System.Collections.Generic;
using Jalsato.Ville;
using MeshSource = Jalsato.Ville.LwfMesh.MeshSource;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// HP bar over a unit or building, shown as frame "gauge@N" with N = percent + 1. It is
	/// hidden at full HP unless it is always displayed.
	/// </summary>
	public class MeshHpGauge : MeshOrnament
	{
		private const string MESH_NAME = "hpGauge";

		private bool alwaysDisplayed;
		private int maxHp;
		private int hp;
		private bool updateAnimationFlag;

		public int Percent
		{
			get { return maxHp > 0 ? System.Math.Min(System.Math.Max(hp * 100 / maxHp, 0), 100) : 0; }
		}

		public void Init(bool hpAlwaysDisplayed, ref SusanooPlugin.MapObject obj)
		{
			meshSources = new Dictionary<string, List<MeshSource>> { { string.Empty, MeshSourcesOf(MESH_NAME) } };
			alwaysDisplayed = hpAlwaysDisplayed;
			SetPriority(-50.0f);
			InitParam(ref obj);
		}

		/// <summary>Takes the HP of a (re)used unit.</summary>
		public void InitParam(ref SusanooPlugin.MapObject obj)
		{
			maxHp = obj.maxHp;
			ChangeHp(obj.hp);
		}

		public void ChangeHp(int newHp)
		{
			hp = newHp;
			updateAnimationFlag = true;
			gameObject.SetActive(alwaysDisplayed || (hp > 0 && hp < maxHp));
		}

		public override void Update()
		{
			if (initialized && updateAnimationFlag) {
				updateAnimationFlag = false;
				PlaySequence("gauge@" + (Percent + 1), 0, null);
			}
			base.Update();
		}
	}
}
