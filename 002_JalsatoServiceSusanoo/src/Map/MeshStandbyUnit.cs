using System.Collections.Generic;
using UnityEngine;
using Jalsato.Ville;
using MeshSource = Jalsato.Ville.LwfMesh.MeshSource;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// A unit placed in a multiplayer battle that the other players have not confirmed yet:
	/// shown idle and half transparent where it was put, hidden when the real unit appears.
	/// </summary>
	public class MeshStandbyUnit : MeshCharacter
	{
		private const float STANDBY_ALPHA = 0.5f;

		public void Init(uint fieldObjectId, int level)
		{
			string key = GetUnitArcKeyName(fieldObjectId, (ushort)level);
			string arc, texture, mesh;
			meshSources = new Dictionary<string, List<MeshSource>>();
			if (GetMeshSourcesNecessaryInfo(key, out arc, out texture, out mesh)) {
				meshSources.Add(key, new List<MeshSource> { new MeshSource(arc, texture, mesh) });
			}
			defaultName = key;
		}

		public void Move(Vector3 gridPosition)
		{
			Move(gridPosition, 0.5f);
		}

		public void Put()
		{
			Appear();
			Idle(DirectionType.FL);
		}

		public void Hide()
		{
			Disappear();
		}

		protected override void OnLoad()
		{
			base.OnLoad();
			ChangeAlpha(STANDBY_ALPHA);
		}
	}
}
