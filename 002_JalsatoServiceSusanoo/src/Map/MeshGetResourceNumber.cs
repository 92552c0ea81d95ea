/*
 * Init picks the mesh set by resource type, places the ornament on top of a field object of the
 * given size and stores the number. Play only raises a flag: the next Update after initialization
 * starts the digit sequence and records its last frame, and later Updates hide the object once
 * playback reaches that frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalsato.Ville;
using MeshSource = Jalsato.Ville.LwfMesh.MeshSource;

namespace Jalsato.Service.Susanoo.Map
{
	/// <summary>
	/// Number that rises over an object when resources are collected. The digits are frames
	/// "num1@N|num10@N|..." with N = digit + 1, from the ones upward; the number hides after one
	/// play.
	/// </summary>
	public class MeshGetResourceNumber : MeshOrnament
	{
		public enum ResourceType
		{
			Crystal,
			MateriaHigh,
			MateriaLow,
		}

		private const int MAX_DIGITS = 7;

		private uint number;
		private bool updateAnimationFlag;
		private int endFrame;

		public void Init(byte fieldObjectSize, uint number, ResourceType type, float x, float y)
		{
			// Any type other than Crystal or MateriaHigh uses the MateriaLow mesh.
			string name = type == ResourceType.Crystal ? "getNumberCrystal" : type == ResourceType.MateriaHigh ? "getNumberMateriaHigh" : "getNumberMateriaLow";
			meshSources = new Dictionary<string, List<MeshSource>> { { string.Empty, MeshSourcesOf(name) } };
			this.number = number;
			SetGridPosition(new Vector3(x, y, 0), fieldObjectSize);
			MoveToObjectTopPosition(fieldObjectSize);
			SetPriority(-60.0f);
		}

		public string SequenceName
		{
			get
			{
				// All seven places are always emitted, and zeros play frame 1. For example, 305
				// gives "num1@6|num10@1|num100@4|num1000@1|…". Digits above the millions are
				// dropped because the loop stops at seven.
				string sequence = string.Empty;
				uint rest = number;
				uint place = 1;
				for (int i = 0; i < MAX_DIGITS; i++) {
					if (i > 0) {
						sequence += "|";
					}
					sequence += "num" + place + "@" + (rest % 10 + 1);
					rest /= 10;
					place *= 10;
				}
				return sequence;
			}
		}

		public void Play()
		{
			updateAnimationFlag = true;
		}

		public override void Update()
		{
			if (initialized) {
				if (updateAnimationFlag) {
					updateAnimationFlag = false;
					PlaySequence(SequenceName, 0, null);
					endFrame = FrameCount(SequenceName) - 1;
				} else if (isPlayingSequence && PlaySequenceFrame >= endFrame) {
					gameObject.SetActive(false);
				}
			}
			base.Update();
		}
	}
}
