using System;
using System.Collections.Generic;
using Jalsato.Ville;
using UnityEngine;

namespace Jalsato.Util
{
	/// <summary>
	/// A frame-by-frame mesh decoded from the mesh entry of an archive. Blank art (a mesh file
	/// without any sequence) answers every lookup with one empty, held frame, so objects whose
	/// art is missing still load and play; a mesh with sequences reports unknown names as the
	/// decoder does.
	/// </summary>
	public class RenderedMesh : OfflineRenderedMesh
	{
		private readonly bool blank;
		private FrameInfo blankFrame;

		public RenderedMesh(byte[] src)
			: base(src)
		{
			blank = !HasSequences();
		}

		public bool IsBlank
		{
			get { return blank; }
		}

		private bool HasSequences()
		{
			// The default sequence is the first one read, so a mesh without sequences has none.
			try {
				base.GetFrameCount(null);
				return true;
			} catch (ArgumentNullException) {
				return false;
			}
		}

		private FrameInfo BlankFrame
		{
			get
			{
				if (blankFrame == null) {
					MeshTable table = new MeshTable();
					table.vec2Array = new List<Vector2[]> { new Vector2[0] };
					table.vec3Array = new List<Vector3[]> { new Vector3[0] };
					table.intArray = new List<int[]> { new int[0] };
					table.color32Array = new List<Color32[]> { new Color32[0] };
					blankFrame = new FrameInfo();
					blankFrame.meshInfo = new MeshInfo();
					blankFrame.meshInfo.table = table;
					blankFrame.events = new string[0];
					blankFrame.programObjects.enable = false;
					blankFrame.next = blankFrame;
				}
				return blankFrame;
			}
		}

		public new FrameInfo GetFrame(string sequenceName = null, int frameNo = 0)
		{
			return blank ? BlankFrame : base.GetFrame(sequenceName, frameNo);
		}

		public new int GetFrameCount(string sequenceName = null)
		{
			return blank ? 1 : base.GetFrameCount(sequenceName);
		}

		public new bool GetMeshProgramObject(out MeshProgramObject result, string label, string sequenceName = null, int frameNo = 0)
		{
			if (blank) {
				result = null;
				return false;
			}
			return base.GetMeshProgramObject(out result, label, sequenceName, frameNo);
		}
	}
}
