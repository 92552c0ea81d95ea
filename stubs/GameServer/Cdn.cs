// Stands in for the game's CDN: placeholder archives in the ARC0 container format.
using System.IO;
using System.Text;

namespace GameServer
{
	/// <summary>
	/// Archive for "&lt;version&gt;/&lt;locale&gt;/&lt;type&gt;/&lt;path&gt;": "ARC0", uint32 count, then per entry
	/// uint32 name length, UTF-8 name, uint32 data length, data (little-endian). One empty entry
	/// "&lt;basename&gt;.lwf", which the LWF stand-in loads as a blank movie.
	/// </summary>
	public static class Cdn
	{
		public static byte[] Archive(string cdnPath)
		{
			string[] parts = cdnPath.Split(new char[] { '/' }, 4);
			string path = parts.Length == 4 ? parts[3] : cdnPath;
			if (path.EndsWith(".arc")) {
				path = path.Substring(0, path.Length - ".arc".Length);
			}
			return Placeholder(path);
		}

		public static byte[] Placeholder(string path)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1) + ".lwf";
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(Encoding.ASCII.GetBytes("ARC0"));
			writer.Write((uint)1);
			byte[] nameBytes = Encoding.UTF8.GetBytes(name);
			writer.Write((uint)nameBytes.Length);
			writer.Write(nameBytes);
			writer.Write((uint)0);
			writer.Flush();
			return stream.ToArray();
		}
	}
}
