/*
 * Decodes a byte buffer of pre-baked mesh animation into named sequences of linked frames, then
 * serves per-frame mesh data, event strings and labelled program objects by sequence name and
 * frame number. The constructor reads the shared pools first, then index tables into those pools,
 * then mesh records, and last the sequences that point into the meshes, so each section relies on
 * the ones before it and on this exact read order. Each Sequence chains its frames through next,
 * and the last frame links back to a loop frame. Query methods use the default sequence name when
 * given null.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace Jalsato.Ville
{
	public class OfflineRenderedMesh
	{
		/// <summary>
		/// Holds one named animation's frames as a list for random access and as a chain through
		/// next for playback.
		/// </summary>
		protected class Sequence
		{
			public int loopTo;
			public List<FrameInfo> frames;
			/// <summary>
			/// The meshes, events and pObjects lists are matched by position, so events and any
			/// non-empty pObjects need at least meshes.Count entries, or indexing throws.
			/// </summary>
			public Sequence(List<MeshInfo> meshes, List<string[]> events, List<Dictionary<string, MeshProgramObject>> pObjects, int loopTo)
			{
				frames = new List<FrameInfo>();

				FrameInfo prev = null;
				bool enablePeojectObjects = true;
				// An empty pObjects list marks the whole sequence as having no program objects,
				// and GetMeshProgramObject then reports an error for any frame.
				if( pObjects.Count <= 0)
				{
					enablePeojectObjects = false;
				}
				for (int i = 0; i < meshes.Count; i++)
				{
					FrameInfo fi = new FrameInfo();
					fi.meshInfo = meshes[i];
					fi.events = events[i];
					if( enablePeojectObjects )
					{
						fi.programObjects.enable = true;
						fi.programObjects.programObjects = pObjects[i];
					}
					else
					{
						fi.programObjects.enable = false;
					}
					fi.frameNumber = i;
					frames.Add(fi);

					if (prev != null)
						prev.next = fi;
					prev = fi;
				}

				// Closes the chain into a loop. With 5 meshes and loopTo 2 the order is
				// 0→1→2→3→4→2→3…. With no meshes prev is still null and this throws, and a loopTo
				// outside 0..Count-1 throws as well.
				prev.next = frames[loopTo];
				this.loopTo = loopTo;
			}

			/// <summary>
			/// frameNo is not clamped or wrapped; a value outside 0..Count-1 throws from the list
			/// indexer.
			/// </summary>
			public FrameInfo GetAt(int frameNo)
			{
				return frames[frameNo];
			}

			public int Count
			{
				get { return frames.Count; }
			}
		}

        /// <summary>
        /// Read from the first Int32 of the buffer and only passed back through FrameRate.
        /// </summary>
        private int frameRate;
        private Dictionary<string, Sequence> sequences;
        private List<MeshInfo> meshes;
        /// <summary>
        /// The first sequence read becomes the default unless SetDefaultSequenceName replaces it;
        /// it stays null if the buffer holds no sequences.
        /// </summary>
        private string defaultSequenceName;
        public OfflineRenderedMesh(byte[] src)
        {
            using (MemoryStream stream = new MemoryStream( src ) )
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // All values are little-endian as BinaryReader reads them, and a buffer that
                    // ends early throws EndOfStreamException.
                    frameRate = reader.ReadInt32();

                    List<Vector2> vec2 = ReadVector2Array(reader);
                    List<Vector3> vec3 = ReadVector3Array(reader);
                    List<string> strArray = ReadStringArray(reader);
                    List<MeshProgramObject> pObj = ReadMeshProgramObject(reader);
                    List<Color32> colors32 = ReadColor32Array(reader);
                    List<Bounds> bounds = ReadBoundsArray(reader, vec3);

                    // One MeshTable is shared by every MeshInfo, which holds only integer ids into
                    // these arrays.
                    MeshTable table = new MeshTable();
                    table.vec2Array = ReadIndexArray<Vector2>(reader, vec2);
                    table.vec3Array = ReadIndexArray<Vector3>(reader, vec3);
                    table.intArray = ReadIntArray(reader);
                    table.color32Array = ReadIndexArray<Color32>(reader, colors32);

                    // Each frame's events become a string array resolved from the shared string
                    // pool.
                    List<string[]> eventsArray = ReadIndexArray<string>(reader, strArray);
                    List<Dictionary<string, MeshProgramObject>> pObjArray = ReadMeshProgramObjectArray(reader, pObj);
                    meshes = ReadMeshArray(reader, table);

                    sequences = new Dictionary<string, Sequence>();

                    int seqCount = reader.ReadInt32();
                    for (int i = 0; i < seqCount; i++)
                    {
                        // Read only to advance the stream; the values are not kept.
                        List<string> seqSpecialFrames = ReadStringArray( reader );

                        List<MeshInfo> seqMeshInfo = ReadIndex<MeshInfo>(reader, meshes);
                        List<string[]> seqEvents = ReadIndex<string[]>(reader, eventsArray );
                        // A sequence's name is built from its string pairs, so lookups must use
                        // the same joined form.
                        string seqName = ReadStringPairs(reader);
                        List<Dictionary<string, MeshProgramObject>> seqPObjects = ReadMeshProgramObjectIndex(reader, pObjArray);

                        int loop = reader.ReadInt32();

                        // A later sequence with the same name replaces the earlier one in the
                        // dictionary.
                        sequences[seqName] = new Sequence( seqMeshInfo, seqEvents, seqPObjects, loop );

                        if (defaultSequenceName == null)
                            defaultSequenceName = seqName;
                    }
                }
            }
        }

		#region Load methods


		/// <summary>
		/// Reads an Int32 count followed by that many length-prefixed strings in BinaryReader's
		/// format.
		/// </summary>
		private List<string> ReadStringArray(BinaryReader reader)
		{
			List<string> array = new List<string>();
			int length = reader.ReadInt32();
			for (int i = 0; i < length; i++)
			{
				array.Add(reader.ReadString());
			}
			return array;
		}

		/// <summary>
		/// Joins each pair as first@second and separates the pairs with a bar; for pairs (a,b) and
		/// (c,d) the result is a@b|c@d.
		/// </summary>
		private string ReadStringPairs(BinaryReader reader)
		{
			string name = string.Empty;
			int length = reader.ReadInt32();
			for (int i = 0; i < length; i++)
			{
				if( i != 0 )
					name = name + "|";
				name = name + reader.ReadString() + "@" + reader.ReadString();
			}
			return name;
		}

		private List<Vector2> ReadVector2Array(BinaryReader reader)
		{
			List<Vector2> array = new List<Vector2>();
			int length = reader.ReadInt32();
			for (int i = 0; i < length; i++)
				array.Add(new Vector2( reader.ReadSingle(), reader.ReadSingle() ));
			return array;
		}

		private List<Vector3> ReadVector3Array(BinaryReader reader)
		{
			List<Vector3> array = new List<Vector3>();
			int length = reader.ReadInt32();
			for (int i = 0; i < length; i++)
				array.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
			return array;
		}

		/// <summary>
		/// Each channel is stored as a full Int32 and narrowed by a cast that keeps the low 8 bits,
		/// so 300 becomes 44.
		/// </summary>
		private List<Color32> ReadColor32Array(BinaryReader reader)
		{
			List<Color32> array = new List<Color32>();
			int length = reader.ReadInt32();
			for (int i = 0; i < length; i++)
			{
				int r = reader.ReadInt32();
				int g = reader.ReadInt32();
				int b = reader.ReadInt32();
				int a = reader.ReadInt32();
				array.Add(new Color32((byte)r, (byte)g, (byte)b, (byte)a));
			}
			return array;
		}

		/// <summary>
		/// Each entry holds two indices into the vec3 pool that are passed to the Bounds
		/// constructor; an index outside the pool throws.
		/// </summary>
		private List<Bounds> ReadBoundsArray(BinaryReader reader, List<Vector3> vec3)
		{
			List<Bounds> array = new List<Bounds>();
			int length = reader.ReadInt32();
			for (int i = 0; i < length; i++)
			{
				int mImin = reader.ReadInt32();
				int mImax = reader.ReadInt32();
				array.Add(new Bounds(vec3[mImin], vec3[mImax]));
			}
			return array;
		}

		/// <summary>
		/// Each record has five Int32 values: four ids into the shared table and a fifth that is
		/// read only so the stream stays aligned.
		/// </summary>
		private List<MeshInfo> ReadMeshArray(BinaryReader reader, MeshTable table)
		{
			List<MeshInfo> array = new List<MeshInfo>();
			int length = reader.ReadInt32();
			for (int i = 0; i < length; i++)
			{
				MeshInfo mi = new MeshInfo();
				array.Add(mi);
				mi.table = table;
				mi.verticesId = reader.ReadInt32();
				mi.uvId = reader.ReadInt32();
				mi.colors32Id = reader.ReadInt32();
				mi.trianglesId = reader.ReadInt32();
				reader.ReadInt32(); // Unknown
			}
			return array;
		}

		private List<int> ReadInts(BinaryReader reader)
		{
			List<int> array = new List<int>();
			int length = reader.ReadInt32();
			for (var i = 0; i < length; ++i)
			{
				array.Add(reader.ReadInt32());
			}
			return array;
		}

		/// <summary>
		/// Reads a count, then that many count-prefixed Int32 lists, each stored as an array.
		/// </summary>
		private List<int[]> ReadIntArray(BinaryReader reader)
		{
			List<int[]> array = new List<int[]>();
			int length = reader.ReadInt32();
			for (var i = 0; i < length; i++)
				array.Add(ReadInts(reader).ToArray());
			return array;
		}

		/// <summary>
		/// Turns stored indices into the elements they point to in src, so reference-type entries
		/// are shared rather than duplicated; an index outside src throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private List<T> ReadIndex<T>(BinaryReader reader, List<T> src )
		{
			List<T> array = new List<T>();
			int length = reader.ReadInt32();
			for (var i = 0; i < length; ++i)
			{
				int idx = reader.ReadInt32();
				array.Add( src[ idx ] );
			}
			return array;
		}

		/// <summary>
		/// Reads a count of groups; each group is an index list that ReadIndex resolves and stores
		/// as an array.
		/// </summary>
		private List<T[]> ReadIndexArray<T>(BinaryReader reader, List<T> src )
		{
			List<T[]> array = new List<T[]>();
			int length = reader.ReadInt32();
			for (var i = 0; i < length; i++)
				array.Add(ReadIndex<T>(reader, src).ToArray());
			return array;
		}
		/// <summary>
		/// Each record holds two Int32 values (type and parent ids) followed by eight floats:
		/// position, rotation and a two-axis scale, passed to the constructor in that order.
		/// </summary>
		private List<MeshProgramObject> ReadMeshProgramObject(BinaryReader reader)
		{
			List<MeshProgramObject> array = new List<MeshProgramObject>();
			int length = reader.ReadInt32();
			for (int i = 0; i < length; i++)
			{
				int typeId = reader.ReadInt32();
				int parentId = reader.ReadInt32();
				float offsetPosX = reader.ReadSingle();
				float offsetPosY = reader.ReadSingle();
				float offsetPosZ = reader.ReadSingle();
				float offsetRotX = reader.ReadSingle();
				float offsetRotY = reader.ReadSingle();
				float offsetRotZ = reader.ReadSingle();
				float scaleX = reader.ReadSingle();
				float scaleY = reader.ReadSingle();

				array.Add(new MeshProgramObject( typeId , parentId , offsetPosX , offsetPosY , offsetPosZ , offsetRotX , offsetRotY , offsetRotZ , scaleX , scaleY ) );
			}
			return array;
		}

		/// <summary>
		/// Builds one label-to-object map per frame, with each label pointing to a pool entry; a
		/// repeated label within a map keeps the last index read.
		/// </summary>
		private List<Dictionary<string,MeshProgramObject>> ReadMeshProgramObjectArray(BinaryReader reader, List<MeshProgramObject> pObj)
		{
			List<Dictionary<string,MeshProgramObject>> array = new List<Dictionary<string, MeshProgramObject>>();
			int length = reader.ReadInt32();
			for( int i = 0; i < length; i++ )
			{
				Dictionary < string , MeshProgramObject > inner = new Dictionary<string, MeshProgramObject>();
				int innerLength = reader.ReadInt32();
				for( int j = 0; j < innerLength; j++ )
				{
					string label = reader.ReadString();
					int index = reader.ReadInt32();
					inner[label] = pObj[index];
				}
				array.Add(inner);
			}
			return array;
		}


		/// <summary>
		/// Each sequence refers to frame maps by index, so several frames or sequences can share
		/// one map instance.
		/// </summary>
		private List<Dictionary<string,MeshProgramObject>> ReadMeshProgramObjectIndex(BinaryReader reader, List<Dictionary<string,MeshProgramObject>> pObjArray)
		{
			List<Dictionary<string,MeshProgramObject>> array = new List<Dictionary<string, MeshProgramObject>>();
			int length = reader.ReadInt32();
			for( int i = 0; i < length; i++ )
			{
				int index = reader.ReadInt32();
				array.Add( pObjArray[index] );
			}
			return array;
		}
		#endregion

		#region Public methods

		public int FrameRate
		{
			get
			{
				return frameRate;
			}
		}

        public virtual void Destroy()
        {
        }

        /// <summary>
        /// An unknown name is logged and returns null, but a null name with no default sequence
        /// makes the dictionary lookup throw ArgumentNullException; an out-of-range frameNo throws
        /// from GetAt.
        /// </summary>
        public FrameInfo GetFrame(string sequenceName = null, int frameNo = 0)
        {
            if (sequenceName == null)
                sequenceName = defaultSequenceName;
            Sequence seq;
            if (!sequences.TryGetValue(sequenceName, out seq))
            {
				ErrorEngine.LogError("GetFrame null " + sequenceName);
                return null;
            }
            return seq.GetAt(frameNo);
        }

        /// <summary>
        /// Unlike the other lookups, an unknown name returns 0 and logs nothing.
        /// </summary>
        public int GetFrameCount(string sequenceName = null)
        {
            if (sequenceName == null)
                sequenceName = defaultSequenceName;
			Sequence seq;
			if (!sequences.TryGetValue(sequenceName, out seq))
			{
				return 0;
			}
            return seq.Count;
        }
		
		/// <summary>
		/// Returns true with result set only when the sequence exists, its frames carry program
		/// objects, and the label is present; each failure logs a message and leaves result null.
		/// </summary>
		public bool GetMeshProgramObject(out MeshProgramObject result, string label , string sequenceName = null, int frameNo = 0)
		{
			result = null;
			if( sequenceName == null )
				sequenceName = defaultSequenceName;
			Sequence seq;
			if( !sequences.TryGetValue( sequenceName , out seq ) )
			{
				ErrorEngine.LogError("GetFrame null" + sequenceName);
				return false;
			}

			MeshProgramObjects programObjects = seq.GetAt( frameNo ).programObjects;
			if( !programObjects.enable )
			{
				ErrorEngine.LogError(sequenceName + " :: This sequence doesn't have ProgramObject.");
				return false;
			}
			if( !programObjects.programObjects.ContainsKey( label ) )
			{
				ErrorEngine.LogError(sequenceName + " :: This sequence doesn't have a program object for the label." + label );
				return false;
			}

			result = programObjects.programObjects[ label ];
			return true;
		}

		/// <summary>
		/// The returned array is the shared instance held by the frame, not a copy.
		/// </summary>
		public bool GetMeshEvent(out string[] result, string sequenceName = null, int frameNo = 0)
		{
			result = null;
			if( sequenceName == null )
				sequenceName = defaultSequenceName;
			Sequence seq;
			if( !sequences.TryGetValue( sequenceName , out seq ) )
			{
				ErrorEngine.LogError("GetFrame null" + sequenceName);
				return false;
			}

			result = seq.GetAt( frameNo ).events;
			return true;
		}


		/// <summary>
		/// The name is not checked against the loaded sequences, so an unknown name makes later
		/// default lookups fail.
		/// </summary>
		public void SetDefaultSequenceName(string name)
		{
			if (name == null)
				return;
			defaultSequenceName = name;
		}
		#endregion
	}
}
