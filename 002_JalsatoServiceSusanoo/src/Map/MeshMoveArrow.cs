using System.Collections.Generic;
using Jalsato.Ville;
using MeshSource = Jalsato.Ville.LwfMesh.MeshSource;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// One of the four arrows around a building being moved, on the side it points to.
	/// </summary>
	public class MeshMoveArrow : MeshOrnament
	{
		public enum MoveArrowDirection
		{
			BL,
			BR,
			FL,
			FR,
		}

		private const string MESH_NAME = "moveArrow";

		private MoveArrowDirection direction;
		private bool updateAnimationFlag;

		public void Init(MoveArrowDirection direction, float fieldObjectSize)
		{
			meshSources = new Dictionary<string, List<MeshSource>> { { string.Empty, MeshSourcesOf(MESH_NAME) } };
			this.direction = direction;
			// The arrow sits just outside the middle of its side of the footprint.
			float half = fieldObjectSize / 2f;
			switch (direction) {
			case MoveArrowDirection.BL: MoveToObjectOffsetGridPositionXY(half, -0.5f); break;
			case MoveArrowDirection.BR: MoveToObjectOffsetGridPositionXY(-0.5f, half); break;
			case MoveArrowDirection.FL: MoveToObjectOffsetGridPositionXY(fieldObjectSize + 0.5f, half); break;
			case MoveArrowDirection.FR: MoveToObjectOffsetGridPositionXY(half, fieldObjectSize + 0.5f); break;
			}
			SetPriority(-40.0f);
		}

		public void Play()
		{
			updateAnimationFlag = true;
		}

		public override void Update()
		{
			if (initialized && updateAnimationFlag) {
				updateAnimationFlag = false;
				PlaySequence("_root@:" + direction, 0, null);
			}
			base.Update();
		}
	}
}
