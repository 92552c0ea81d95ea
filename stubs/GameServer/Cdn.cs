// Stands in for the game's CDN: placeholder archives in the ARC0 container format.
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;

namespace GameServer
{
	/// <summary>
	/// Archive for "&lt;version&gt;/&lt;locale&gt;/&lt;type&gt;/&lt;path&gt;": "ARC0", uint32 count, then per entry
	/// uint32 name length, UTF-8 name, uint32 data length, data (little-endian). A path listed in
	/// archives.json (the map's mesh archives) holds those entries, each an empty mesh (frame rate
	/// 30, every table and the sequence list empty); any other path holds one empty entry
	/// "&lt;basename&gt;.lwf", which the LWF stand-in loads as a blank movie.
	/// </summary>
	public class Cdn
	{
		const int MeshFrameRate = 30, MeshTableCount = 14;

		readonly Dictionary<string, List<string>> entries = new Dictionary<string, List<string>>();

		public Cdn(string directory)
		{
			JsonData archives = JsonMapper.ToObject(File.ReadAllText(Path.Combine(directory, "archives.json")));
			foreach (string path in archives.Keys) {
				List<string> names = new List<string>();
				for (int i = 0; i < archives[path].Count; i++) {
					names.Add(archives[path][i].ToString());
				}
				entries[path] = names;
			}
		}

		public byte[] Archive(string cdnPath)
		{
			string[] parts = cdnPath.Split(new char[] { '/' }, 4);
			string path = parts.Length == 4 ? parts[3] : cdnPath;
			if (path.EndsWith(".arc")) {
				path = path.Substring(0, path.Length - ".arc".Length);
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
				byte[] mesh = EmptyMesh();
				writer.Write((uint)names.Count);
				foreach (string name in names) {
					Entry(writer, name, mesh);
				}
			} else {
				writer.Write((uint)1);
				Entry(writer, path.Substring(path.LastIndexOf('/') + 1) + ".lwf", new byte[0]);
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

		static byte[] EmptyMesh()
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(MeshFrameRate);
			for (int i = 0; i < MeshTableCount; i++) {
				writer.Write(0);
			}
			writer.Flush();
			return stream.ToArray();
		}
	}
}
