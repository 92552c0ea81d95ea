using System.Text;

namespace Jalsato.Service.Susanoo.ServerAPI
{
	public static class TextUtility
	{
		/// <summary>
		/// Splits a CamelCase name before each capital and lower-cases the words:
		/// ("PlayerFieldAll", "/") gives "player/field/all".
		/// </summary>
		public static string CamelCaseToSeparated(string name, string separator)
		{
			StringBuilder sb = new StringBuilder(name.Length + 8);
			for (int i = 0; i < name.Length; i++) {
				char c = name[i];
				if (char.IsUpper(c)) {
					if (i > 0) {
						sb.Append(separator);
					}
					sb.Append(char.ToLowerInvariant(c));
				} else {
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}
}
