// Stands in for the game's CDN: placeholder archives in the ARC0 container format.
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;

namespace GameServer
{
	/// <summary>
	/// Archive for "&lt;version&gt;/&lt;locale&gt;/&lt;type&gt;/&lt;path&gt;": "ARC0", uint32 count, then per entry
	/// uint32 name length, UTF-8 name, uint32 data length, data (little-endian). The map's mesh
	/// archives are those the client's own tables name (MapEngine/mesh_sources_info.json and
	/// effect_mesh_sources_info.json, arc "Susanoo/&lt;path&gt;.arc"): each of their mesh entries is a
	/// blank mesh (frame rate 30, every table and the sequence list empty), except the ground
	/// meshes "sheet" and "shadow", which MeshGround reads directly: they hold one empty frame in
	/// a sequence "_root@:&lt;name_lwf&gt;" per field object. Any other path holds one entry
	/// "&lt;basename&gt;.lwf": the placeholder art Data/art/&lt;basename&gt;.txt, else that of the basename's
	/// part before its first dot (the tips "tutorial.*" share tutorial.txt; the LWF stand-in's Data reads
	/// it), or empty, a blank movie.
	/// </summary>
	public class Cdn
	{
		const int MeshFrameRate = 30, MeshPoolCount = 6;
		const string ArchiveRoot = "Susanoo/", ArchiveExtension = ".arc";
		static readonly string[] GroundMeshes = { "sheet", "shadow" };

		readonly Dictionary<string, List<string>> entries = new Dictionary<string, List<string>>();
		readonly List<string> fieldObjectNames;
		readonly string artDirectory;

		/// <summary>fieldObjectNames: name_lwf of every master field object.</summary>
		public Cdn(string directory, List<string> fieldObjectNames)
		{
			this.fieldObjectNames = fieldObjectNames;
			artDirectory = Path.Combine(directory, "art");
			ReadMeshTable(Path.Combine(directory, "MapEngine/mesh_sources_info.json"), "arc", "mesh");
			ReadMeshTable(Path.Combine(directory, "MapEngine/effect_mesh_sources_info.json"), "arc", "mesh");
			ReadMeshTable(Path.Combine(directory, "MapEngine/effect_mesh_sources_info.json"), "add_arc", "add_mesh");
		}

		/// <summary>Paths of the mesh archives, as master_asset rows name them.</summary>
		public IEnumerable<string> MeshArchives { get { return entries.Keys; } }

		void ReadMeshTable(string file, string arcKey, string meshKey)
		{
			JsonData table = JsonMapper.ToObject(File.ReadAllText(file));
			foreach (string name in table.Keys) {
				string arc = Json.Str(table[name], arcKey);
				string mesh = Json.Str(table[name], meshKey);
				if (arc == null || mesh == null) {
					continue;
				}
				if (arc.StartsWith(ArchiveRoot)) {
					arc = arc.Substring(ArchiveRoot.Length);
				}
				if (arc.EndsWith(ArchiveExtension)) {
					arc = arc.Substring(0, arc.Length - ArchiveExtension.Length);
				}
				List<string> names;
				if (!entries.TryGetValue(arc, out names)) {
					entries[arc] = names = new List<string>();
				}
				if (!names.Contains(mesh)) {
					names.Add(mesh);
				}
			}
		}

		public byte[] Archive(string cdnPath)
		{
			string[] parts = cdnPath.Split(new char[] { '/' }, 4);
			string path = parts.Length == 4 ? parts[3] : cdnPath;
			if (path.EndsWith(ArchiveExtension)) {
				path = path.Substring(0, path.Length - ArchiveExtension.Length);
			}
			return Placeholder(path);
		}

		public byte[] Placeholder(string path)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			List<string> names;
			writer.Write(Encoding.ASCII.GetBytes("ARC0"));
			if (entries.TryGetValue(path, out names)) {
				byte[] blank = Mesh(new List<string>());
				byte[] ground = Mesh(fieldObjectNames);
				writer.Write((uint)names.Count);
				foreach (string name in names) {
					Entry(writer, name, System.Array.IndexOf(GroundMeshes, name) >= 0 ? ground : blank);
				}
			} else {
				string name = path.Substring(path.LastIndexOf('/') + 1);
				string art = Path.Combine(artDirectory, name + ".txt");
				if (!File.Exists(art)) {
					art = Path.Combine(artDirectory, name.Split('.')[0] + ".txt");
				}
				writer.Write((uint)1);
				Entry(writer, name + ".lwf", File.Exists(art) ? File.ReadAllBytes(art) : new byte[0]);
			}
			writer.Flush();
			return stream.ToArray();
		}

		static void Entry(BinaryWriter writer, string name, byte[] data)
		{
			byte[] nameBytes = Encoding.UTF8.GetBytes(name);
			writer.Write((uint)nameBytes.Length);
			writer.Write(nameBytes);
			writer.Write((uint)data.Length);
			writer.Write(data);
		}

		/// <summary>
		/// A mesh in the layout OfflineRenderedMesh reads: frame rate, six empty pools, then (when
		/// there are sequences) one empty vertex, uv, triangle and colour list, one empty event
		/// list, no program objects, one mesh of those lists, and per name a sequence
		/// "_root@:&lt;name&gt;" of that one frame looping to itself. No names: every table empty.
		/// </summary>
		static byte[] Mesh(List<string> sequenceNames)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(MeshFrameRate);
			for (int i = 0; i < MeshPoolCount; i++) {
				writer.Write(0);
			}
			int lists = sequenceNames.Count > 0 ? 1 : 0;
			for (int i = 0; i < 5; i++) {
				// vec2, vec3, int, colour and event lists: each one empty list
				writer.Write(lists);
				if (lists == 1) {
					writer.Write(0);
				}
			}
			writer.Write(0);
			writer.Write(lists);
			if (lists == 1) {
				// vertices, uv, colours, triangles, and the unnamed fifth field
				for (int i = 0; i < 5; i++) {
					writer.Write(0);
				}
			}
			writer.Write(sequenceNames.Count);
			foreach (string name in sequenceNames) {
				writer.Write(0);
				writer.Write(1);
				writer.Write(0);
				writer.Write(1);
				writer.Write(0);
				writer.Write(1);
				writer.Write("_root");
				writer.Write(":" + name);
				writer.Write(0);
				writer.Write(0);
			}
			writer.Flush();
			return stream.ToArray();
		}
	}
}
