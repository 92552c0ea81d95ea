/*
 * General ornament placed on a field object that plays one of its registered meshes under a
 * sequence name built from an object name, a grid-tile color or the digits of a level plate. The
 * Init overloads register one or several mesh sources keyed "0", "1" and so on, and InitCommon
 * places the ornament relative to the parent's size and sets its depth either as fixed Z or as
 * priority. Play only sets a flag; the next Update after initialization plays
 * animationSequenceName with animationMeshName and clears it. Move puts the depth back after every
 * repositioning.
 */
using UnityEngine;
using Jalsato.Ville;
using System;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.Map
{
	public class MeshSimpleOrnament : MeshOrnament
	{
		#region operates

		/// <summary>
		/// Parent size is the base for Top and Center placement and the default priority
		/// coefficient in Move.
		/// </summary>
		private float parentFieldObjectSize;

		// animation play
		private bool updateAnimationFlag = false;
		private string animationSequenceName;
		private string animationMeshName;
		// for faster speed
		private int registeredMeshNum;
		private float priority;
		private bool fixedZMode;

		#endregion

		#region init

		/// <summary>
		/// Sets for parameter.
		/// </summary>
        public void Init(string meshName, PlayPositionMode posMode, float priority, float parentSize, float offsetX=0.0f, float offsetY=0.0f, bool fixedZ=false)
		{
			// The single-mesh form registers its source under key "0" and selects it.
			animationMeshName = "0";
			registeredMeshNum = 1;
			
			string arcPath = MapEngine.meshSourcesPathTable[meshName]["arc"].ToString();
            string texPath = MapEngine.meshSourcesPathTable[meshName]["texture"].ToString();
            string meshPath = MapEngine.meshSourcesPathTable[meshName]["mesh"].ToString();

            meshSources = new Dictionary<string, List<LwfMesh.MeshSource>>
			{
				{"0", new List<LwfMesh.MeshSource>{new LwfMesh.MeshSource(arcPath, texPath, meshPath)}}
			};

			InitCommon(posMode, priority, parentSize, offsetX, offsetY, fixedZ);
		}

		public void Init(string[] meshNames, int useMeshIndex, PlayPositionMode posMode, float priority, float parentSize, float offsetX=0.0f, float offsetY=0.0f, bool fixedZ=false)
		{
			// Mesh keys are the array indexes as strings, so three names give "0", "1" and "2",
			// and useMeshIndex picks one of them.
			animationMeshName = useMeshIndex.ToString();
			registeredMeshNum = meshNames.Length;

			meshSources = new Dictionary<string, List<LwfMesh.MeshSource>>();		
			string arcPath;
			string texPath;
			string meshPath;
			for(int i=0; i < registeredMeshNum; i++)
			{
				arcPath = MapEngine.meshSourcesPathTable[meshNames[i]]["arc"].ToString();
	            texPath = MapEngine.meshSourcesPathTable[meshNames[i]]["texture"].ToString();
	            meshPath = MapEngine.meshSourcesPathTable[meshNames[i]]["mesh"].ToString();
		
				meshSources.Add(i.ToString(), new List<LwfMesh.MeshSource>{new LwfMesh.MeshSource(arcPath, texPath, meshPath)});
			}

			InitCommon(posMode, priority, parentSize, offsetX, offsetY, fixedZ);
		}

		private void InitCommon(PlayPositionMode posMode, float priority, float parentSize, float offsetX, float offsetY, bool fixedZ)
		{
			fixedZMode = fixedZ;
			this.priority = priority;
			parentFieldObjectSize = parentSize;

			// Bottom matches neither branch, so it leaves the placement unchanged.
			if(posMode == PlayPositionMode.Top)
				MoveToObjectTopPosition(parentFieldObjectSize);

			if(posMode == PlayPositionMode.Center)
				MoveToObjectCenterPosition(parentFieldObjectSize);

			if(fixedZMode)
				SetFixedZ(priority);
			else
				SetPriority(priority);

			MoveToObjectOffsetGridPositionXY(offsetX, offsetY);
			// The sequence name starts out null; a SetSequenceName call is needed before Play to
			// choose a named sequence.
			animationSequenceName = null;
		}

		#endregion

		#region change pos, rot, scale

		public void Move(Vector3 gridPos, float coefOfPriority = -1.0f)
		{
			// Any negative coefficient, including the default -1, falls back to the parent size.
			if(coefOfPriority < 0.0f)
				coefOfPriority = parentFieldObjectSize;
			SetGridPosition(gridPos, coefOfPriority);

			// SetGridPosition is followed by the depth setting so the chosen Z or priority mode
			// survives the move.
			if(fixedZMode)
				SetFixedZ(priority);
			else
				SetPriority(priority);
		}

		public void Scaling(float scale)
		{
			SetScale(scale);
		}

		public void SetNonAnimationUpdateMode()
		{
			SetFreeze();
		}

		#endregion

		#region Animation

		public void Play()
		{
			updateAnimationFlag = true;
		}

		public void Stop()
		{
			// correspond to do not update in updateAnimation
			updateAnimationFlag = false;
		}

		#endregion

		#region update

		public override void Update()
		{
			// A Play made before loading stays flagged until initialized becomes true.
			if(initialized)
				UpdateAnimation();
			base.Update();
		}

		private void UpdateAnimation()
		{
			if(updateAnimationFlag) {
				PlaySequence(animationSequenceName, 0, animationMeshName);
				updateAnimationFlag = false;
			}
		}

		#endregion Update

		#region Appear / Disappear

		public void Appear()
		{
			if(!gameObject.activeSelf)
				gameObject.SetActive(true);
		}

		public void Disappear()
		{
			if(gameObject.activeSelf)
				gameObject.SetActive(false);
		}

		#endregion

		#region SequenceName

		public void SetSequenceName(string fieldObjectName)
		{
			animationSequenceName = "_root@:" + fieldObjectName;
		}

		public void SetSequenceNameGridTile(string fieldObjectName, bool isPlacable)
		{
			// For "tree" on a placeable tile this gives "_root@:green|grid@:tree", and "red" in
			// place of "green" when the tile is not placeable.
			animationSequenceName = "_root@:" + GetSelectColorName(isPlacable) + "|grid@:" + fieldObjectName;
		}

		private string GetSelectColorName(bool isPlacable)
		{
			return isPlacable ? "green" : "red";
		}

		public void SetSequenceNamePlate(string fieldObjectName, int level)
		{
			string levelPlace10 = "1", levelPlace01 = "1";
			CalCulateLevel(level, out levelPlace10, out levelPlace01);
			// The ones label goes to num1 and the tens label to num10; level 37 gives
			// "|num1@8|num10@4", since each label is its digit plus one.
			animationSequenceName = "_root@:" + fieldObjectName + "|num1@" + levelPlace10 + "|num10@" + levelPlace01;
		}

		/// <summary>
		/// Frame labels are digit plus one: level 7 gives ones "8" and tens "1", and any level of
		/// 100 or more sets both to "10".
		/// </summary>
		private void CalCulateLevel(int level, out string levelPlace1, out string levelPlace2)
		{
			// check for level
			if(level >= 100)
			{
				// exceed level
				levelPlace2 = (10).ToString();
				levelPlace1 = (10).ToString();
			}
			else if (level < 10)
			{
				levelPlace2 = (1).ToString();
				levelPlace1 = (level + 1).ToString();
   			}
			else
			{
				// over 10 digits
				int levelTmp = 0;

				levelTmp = level/10;
				levelPlace2 = (levelTmp + 1).ToString();
				// Recovers the ones digit: for 37 the tens are 3, |30 - 37| is 7, and the label is
				// "8".
				levelTmp = Math.Abs(levelTmp * 10 - level);
				levelPlace1 = (levelTmp + 1).ToString();
			}
		}

		public void SetUseMesh(int index)
		{
			// An index not below registeredMeshNum leaves the current mesh in place.
			if(registeredMeshNum > index)
				animationMeshName = index.ToString();
		}

		#endregion

        /// <summary>
        /// Where InitCommon places the ornament on its parent; Bottom leaves it at the default
        /// position.
        /// </summary>
        public enum PlayPositionMode
        {
			Top,
			Center,
			Bottom,
		}
	}
}
