// Stand-in for the game's LitJson fork (Jalsato.Ville.LitJson.JsonWriter): the LitJson package's writer.
using System.Text;
using Lit = LitJson;

namespace Jalsato.Ville.LitJson
{
	public class JsonWriter
	{
		readonly Lit.JsonWriter writer;

		public JsonWriter(StringBuilder sb) { writer = new Lit.JsonWriter(sb); }

		public void WriteObjectStart() { writer.WriteObjectStart(); }
		public void WriteObjectEnd() { writer.WriteObjectEnd(); }
		public void WriteArrayStart() { writer.WriteArrayStart(); }
		public void WriteArrayEnd() { writer.WriteArrayEnd(); }
		public void WritePropertyName(string name) { writer.WritePropertyName(name); }
		public void Write(int value) { writer.Write(value); }
		public void Write(uint value) { writer.Write((ulong)value); }
		public void Write(ulong value) { writer.Write(value); }
		public void Write(float value) { writer.Write(value); }
		public void Write(string value) { writer.Write(value); }
	}
}
