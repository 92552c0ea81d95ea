using System.IO;
using UnityEngine;

namespace Jalsato.Ville
{
	/// <summary>
	/// Text files by URI: "res://X" is the TextAsset X of Resources (read only, extension dropped),
	/// "ext://X" is the file X under persistentDataPath; any other string is a plain file path.
	/// </summary>
	public static class FileUtility
	{
		const string RESOURCE_SCHEME = "res://";
		const string EXTERNAL_SCHEME = "ext://";

		public static string persistentDataPath;

		/// <summary>
		/// Null when the file or resource does not exist.
		/// </summary>
		public static string ReadText(string pUri)
		{
			if (pUri.StartsWith(RESOURCE_SCHEME)) {
				string path = pUri.Substring(RESOURCE_SCHEME.Length);
				if (Path.HasExtension(path)) {
					path = Path.ChangeExtension(path, null);
				}
				TextAsset asset = Resources.Load(path) as TextAsset;
				return asset == null ? null : asset.text;
			}
			string file = GetTrueFilePath(pUri);
			return File.Exists(file) ? File.ReadAllText(file) : null;
		}

		public static void WriteText(string pUri, string pText)
		{
			string file = GetTrueFilePath(pUri);
			string dir = Path.GetDirectoryName(file);
			if (!string.IsNullOrEmpty(dir)) {
				System.IO.Directory.CreateDirectory(dir);
			}
			File.WriteAllText(file, pText);
		}

		public static bool DirectoryExists(string pUri)
		{
			return System.IO.Directory.Exists(GetTrueFilePath(pUri));
		}

		public static void CreateDirectory(string pUri)
		{
			System.IO.Directory.CreateDirectory(GetTrueFilePath(pUri));
		}

		/// <summary>
		/// The file-system path of an "ext://" URI; resources have none and throw.
		/// </summary>
		public static string GetTrueFilePath(string pUri)
		{
			if (pUri.StartsWith(EXTERNAL_SCHEME)) {
				return Path.Combine(persistentDataPath ?? Application.persistentDataPath, pUri.Substring(EXTERNAL_SCHEME.Length));
			}
			if (pUri.StartsWith(RESOURCE_SCHEME)) {
				throw new IOException("no file path for " + pUri);
			}
			return pUri;
		}
	}
}
