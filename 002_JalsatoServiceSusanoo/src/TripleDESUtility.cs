using System.IO;
using System.Security.Cryptography;
using System.Text;
using Jalsato.Ville;

namespace Jalsato.Service.Susanoo
{
	/// <summary>
	/// Strings kept on disk encrypted with TripleDES (CBC, PKCS7) under a key of the client's own.
	/// The file is a 4-byte tag followed by the cipher text of the UTF-8 string, so only files
	/// written here are read back.
	/// </summary>
	public static class TripleDESUtility
	{
		static readonly byte[] TAG = { 0x53, 0x55, 0x44, 0x31 };
		static readonly byte[] KEY = {
			0x08, 0xaa, 0x5d, 0xa5, 0x1c, 0xd0, 0x79, 0x75, 0x3e, 0xf0, 0xc2, 0x1b,
			0x6c, 0xbe, 0xbd, 0x80, 0xce, 0xf1, 0xef, 0xd4, 0xbc, 0xb2, 0xfb, 0xb2
		};
		static readonly byte[] IV = { 0xa0, 0x3e, 0x0e, 0x38, 0x62, 0x2c, 0x4d, 0x17 };

		public static void WriteEncryptedString(string pUri, string pText)
		{
			byte[] plain = Encoding.UTF8.GetBytes(pText ?? string.Empty);
			byte[] cipher;
			using (TripleDES des = create())
			using (ICryptoTransform t = des.CreateEncryptor()) {
				cipher = t.TransformFinalBlock(plain, 0, plain.Length);
			}
			string path = FileUtility.GetTrueFilePath(pUri);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write)) {
				fs.Write(TAG, 0, TAG.Length);
				fs.Write(cipher, 0, cipher.Length);
			}
		}

		/// <summary>
		/// Null when the file does not exist; a file not written here throws.
		/// </summary>
		public static string ReadEncryptedString(string pUri)
		{
			string path = FileUtility.GetTrueFilePath(pUri);
			if (!File.Exists(path)) {
				return null;
			}
			byte[] bytes = File.ReadAllBytes(path);
			if (bytes.Length < TAG.Length || bytes[0] != TAG[0] || bytes[1] != TAG[1] || bytes[2] != TAG[2] || bytes[3] != TAG[3]) {
				throw new IOException("not an encrypted file: " + pUri);
			}
			using (TripleDES des = create())
			using (ICryptoTransform t = des.CreateDecryptor()) {
				byte[] plain = t.TransformFinalBlock(bytes, TAG.Length, bytes.Length - TAG.Length);
				return Encoding.UTF8.GetString(plain);
			}
		}

		static TripleDES create()
		{
			TripleDES des = TripleDES.Create();
			des.Mode = CipherMode.CBC;
			des.Padding = PaddingMode.PKCS7;
			des.Key = KEY;
			des.IV = IV;
			return des;
		}
	}
}
