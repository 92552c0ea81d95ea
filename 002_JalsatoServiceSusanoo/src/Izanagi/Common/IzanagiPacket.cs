using System;
using System.Security.Cryptography;
using System.Text;

namespace Izanagi.Common
{
	/// <summary>
	/// One packet of the real-time protocol; IzanagiProtocol packs and unpacks it. PacketLength is
	/// the whole packet on the wire, PayloadLength the payload with its length and type fields.
	/// </summary>
	public class IzanagiPacket
	{
		public const ushort kDataTypeRaw = 0;
		public const ushort kDataTypeJson = 1;
		public const ushort kDataTypeRawEncrypted = 2;
		public const ushort kDataTypeJsonEncrypted = 3;

		public uint MessageID;
		public ushort CommandType;
		public ushort CommandGroup;
		public uint CommandCode;
		public ulong PlayerID;
		public byte[] Serial;
		public ushort DataType;
		public byte[] Data;
		public int DataLength;

		public int PayloadLength {
			get { return DataLength + IzanagiProtocol.IzanagiPayloadLenSize + IzanagiProtocol.IzanagiPayloadTypeSize; }
		}

		public int PacketLength {
			get { return IzanagiProtocol.IzanagiHeaderSize + PayloadLength; }
		}

		public bool IsPing {
			get { return CommandType == 0 && CommandGroup == 0 && CommandCode == 1; }
		}

		/// <summary>
		/// Serial gets its own array: senders replace it by reference, UnPack copies into it.
		/// </summary>
		public void Init()
		{
			Clear();
			Serial = new byte[IzanagiProtocol.IzanagiSerialSize];
		}

		public void Clear()
		{
			MessageID = 0;
			CommandType = 0;
			CommandGroup = 0;
			CommandCode = 0;
			PlayerID = 0;
			Serial = null;
			DataType = kDataTypeRaw;
			Data = null;
			DataLength = 0;
		}

		/// <summary>
		/// Payload encoding of the encrypted data types: XOR with a keystream of SHA-1 blocks of
		/// (token bytes, big-endian block counter). The same call decrypts.
		/// </summary>
		public static byte[] Encrypt(byte[] data, string token)
		{
			byte[] key = Encoding.UTF8.GetBytes(token);
			byte[] input = new byte[key.Length + 4];
			Buffer.BlockCopy(key, 0, input, 0, key.Length);
			byte[] result = new byte[data.Length];
			using (SHA1 sha1 = SHA1.Create()) {
				byte[] block = null;
				for (int i = 0; i < data.Length; i++) {
					int n = i % IzanagiProtocol.IzanagiHashSize;
					if (n == 0) {
						int counter = i / IzanagiProtocol.IzanagiHashSize;
						input[key.Length] = (byte)(counter >> 24);
						input[key.Length + 1] = (byte)(counter >> 16);
						input[key.Length + 2] = (byte)(counter >> 8);
						input[key.Length + 3] = (byte)counter;
						block = sha1.ComputeHash(input);
					}
					result[i] = (byte)(data[i] ^ block[n]);
				}
			}
			return result;
		}

		public static byte[] Decrypt(byte[] data, string token)
		{
			return Encrypt(data, token);
		}
	}
}
