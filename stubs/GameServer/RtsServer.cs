// Stands in for the game's real-time (RTS) server: the TCP packet protocol, answering each command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using LitJson;

namespace GameServer
{
	/// <summary>
	/// Packets (big-endian): uint32 total length (top byte masked), uint32 message id, uint16 type,
	/// uint16 group, uint32 code, uint64 player id, 8 reserved, 12 serial, 20 SHA-1 hash (header
	/// bytes 0..43, then payload length, payload type and data when there is data, then the
	/// session token), uint32 payload length (data + 6), uint16 payload type, data. Payload types:
	/// 0 raw, 1 JSON, 2 raw encrypted, 3 JSON encrypted (XOR with SHA-1(token ‖ block counter)).
	/// A reply keeps the message id, command and serial of its request; JSON replies go out
	/// encrypted. Connections stay open until the client closes them.
	/// </summary>
	public class RtsServer
	{
		public const ushort TypeRaw = 0, TypeJson = 1, TypeRawEncrypted = 2, TypeJsonEncrypted = 3;
		const int HashOffset = 44, HeaderSize = 64, PayloadOffset = 70;

		readonly GameState state;
		TcpListener listener;
		readonly List<TcpClient> clients = new List<TcpClient>();

		public RtsServer(GameState state)
		{
			this.state = state;
		}

		public int Port { get; private set; }

		public void Start()
		{
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			Thread thread = new Thread(Accept);
			thread.IsBackground = true;
			thread.Name = "GameServer rts";
			thread.Start();
		}

		public void Stop()
		{
			listener.Stop();
			lock (clients) {
				foreach (TcpClient client in clients) {
					client.Close();
				}
				clients.Clear();
			}
		}

		void Accept()
		{
			while (true) {
				TcpClient client;
				try {
					client = listener.AcceptTcpClient();
				} catch (Exception) {
					return;
				}
				lock (clients) {
					clients.Add(client);
				}
				Thread thread = new Thread(() => Serve(client));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		class Packet
		{
			public uint MessageId;
			public ushort Type, Group;
			public uint Code;
			public ulong PlayerId;
			public byte[] Serial = new byte[12];
			public ushort DataType;
			public byte[] Data = new byte[0];
		}

		void Serve(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			try {
				while (true) {
					byte[] head = ReadFully(stream, 4);
					int length = ((head[1] << 16) | (head[2] << 8) | head[3]);
					if (length < PayloadOffset) {
						throw new IOException("bad packet length " + length);
					}
					byte[] buffer = new byte[length];
					Buffer.BlockCopy(head, 0, buffer, 0, 4);
					Buffer.BlockCopy(ReadFully(stream, length - 4), 0, buffer, 4, length - 4);
					Packet request = Unpack(buffer);
					if (request == null) {
						continue;
					}
					List<Packet> pushed = new List<Packet>();
					Packet reply = Answer(request, pushed);
					if (reply != null) {
						pushed.Insert(0, reply);
					}
					foreach (Packet packet in pushed) {
						byte[] bytes = Pack(packet);
						stream.Write(bytes, 0, bytes.Length);
					}
				}
			} catch (Exception e) {
				if (!(e is IOException || e is ObjectDisposedException)) {
					Console.Error.WriteLine("GameServer rts: " + e);
				}
			} finally {
				lock (clients) {
					clients.Remove(client);
				}
				client.Close();
			}
		}

		static byte[] ReadFully(Stream stream, int count)
		{
			byte[] buffer = new byte[count];
			int offset = 0;
			while (offset < count) {
				int n = stream.Read(buffer, offset, count - offset);
				if (n <= 0) {
					throw new IOException("closed");
				}
				offset += n;
			}
			return buffer;
		}

		Packet Unpack(byte[] buffer)
		{
			Packet p = new Packet();
			p.MessageId = ReadUInt(buffer, 4, 4);
			p.Type = (ushort)ReadUInt(buffer, 8, 2);
			p.Group = (ushort)ReadUInt(buffer, 10, 2);
			p.Code = ReadUInt(buffer, 12, 4);
			p.PlayerId = ((ulong)ReadUInt(buffer, 16, 4) << 32) | ReadUInt(buffer, 20, 4);
			Buffer.BlockCopy(buffer, 32, p.Serial, 0, 12);
			p.DataType = (ushort)ReadUInt(buffer, 68, 2);
			p.Data = new byte[buffer.Length - PayloadOffset];
			Buffer.BlockCopy(buffer, PayloadOffset, p.Data, 0, p.Data.Length);
			byte[] hash = Digest(buffer);
			for (int i = 0; i < 20; i++) {
				if (hash[i] != buffer[HashOffset + i]) {
					Console.Error.WriteLine("GameServer rts: hash mismatch, packet " + p.Group + "/" + p.Code + " dropped");
					return null;
				}
			}
			if (p.DataType == TypeRawEncrypted || p.DataType == TypeJsonEncrypted) {
				p.Data = Cipher(p.Data, state.SessionToken);
			}
			return p;
		}

		byte[] Pack(Packet p)
		{
			byte[] data = p.Data;
			if (p.DataType == TypeRawEncrypted || p.DataType == TypeJsonEncrypted) {
				data = Cipher(data, state.SessionToken);
			}
			byte[] buffer = new byte[PayloadOffset + data.Length];
			WriteUInt(buffer, 0, 4, (uint)buffer.Length);
			WriteUInt(buffer, 4, 4, p.MessageId);
			WriteUInt(buffer, 8, 2, p.Type);
			WriteUInt(buffer, 10, 2, p.Group);
			WriteUInt(buffer, 12, 4, p.Code);
			WriteUInt(buffer, 16, 4, (uint)(p.PlayerId >> 32));
			WriteUInt(buffer, 20, 4, (uint)p.PlayerId);
			Buffer.BlockCopy(p.Serial, 0, buffer, 32, 12);
			WriteUInt(buffer, 64, 4, (uint)(data.Length + 6));
			WriteUInt(buffer, 68, 2, p.DataType);
			Buffer.BlockCopy(data, 0, buffer, PayloadOffset, data.Length);
			Buffer.BlockCopy(Digest(buffer), 0, buffer, HashOffset, 20);
			return buffer;
		}

		byte[] Digest(byte[] buffer)
		{
			using (SHA1 sha1 = SHA1.Create()) {
				MemoryStream input = new MemoryStream();
				input.Write(buffer, 0, HashOffset);
				if (buffer.Length > PayloadOffset) {
					input.Write(buffer, HeaderSize, buffer.Length - HeaderSize);
				}
				byte[] token = Encoding.UTF8.GetBytes(state.SessionToken);
				input.Write(token, 0, token.Length);
				return sha1.ComputeHash(input.ToArray());
			}
		}

		/// <summary>The payload encoding of the encrypted types; the same call decodes.</summary>
		public static byte[] Cipher(byte[] data, string token)
		{
			byte[] key = Encoding.UTF8.GetBytes(token);
			byte[] input = new byte[key.Length + 4];
			Buffer.BlockCopy(key, 0, input, 0, key.Length);
			byte[] result = new byte[data.Length];
			using (SHA1 sha1 = SHA1.Create()) {
				byte[] block = null;
				for (int i = 0; i < data.Length; i++) {
					if (i % 20 == 0) {
						WriteUInt(input, key.Length, 4, (uint)(i / 20));
						block = sha1.ComputeHash(input);
					}
					result[i] = (byte)(data[i] ^ block[i % 20]);
				}
			}
			return result;
		}

		static uint ReadUInt(byte[] b, int offset, int size)
		{
			uint v = 0;
			for (int i = 0; i < size; i++) {
				v = (v << 8) | b[offset + i];
			}
			return v;
		}

		static void WriteUInt(byte[] b, int offset, int size, uint v)
		{
			for (int i = size - 1; i >= 0; i--) {
				b[offset + i] = (byte)v;
				v >>= 8;
			}
		}

		Packet Answer(Packet request, List<Packet> pushed)
		{
			Packet reply = new Packet();
			reply.MessageId = request.MessageId;
			reply.Type = request.Type;
			reply.Group = request.Group;
			reply.Code = request.Code;
			reply.PlayerId = request.PlayerId;
			reply.Serial = request.Serial;
			if (request.Type == 0 && request.Group == 0 && request.Code == 1) {
				reply.DataType = TypeRaw;
				reply.Data = request.Data;
				return reply;
			}
			JsonData json = null;
			if (request.Data.Length > 0 && (request.DataType == TypeJson || request.DataType == TypeJsonEncrypted)) {
				json = JsonMapper.ToObject(Encoding.UTF8.GetString(request.Data).Trim('\0'));
			}
			JsonData answer = state.RtsCommand(request.Type, request.Group, request.Code, request.PlayerId, json ?? Json.Object(), (group, code, push) => {
				Packet p = new Packet();
				p.Type = 1;
				p.Group = group;
				p.Code = code;
				p.PlayerId = request.PlayerId;
				p.Serial = request.Serial;
				p.DataType = TypeJsonEncrypted;
				p.Data = Encoding.UTF8.GetBytes(push.ToJson());
				pushed.Add(p);
			});
			if (answer == null) {
				return null;
			}
			reply.DataType = TypeJsonEncrypted;
			reply.Data = Encoding.UTF8.GetBytes(answer.ToJson());
			return reply;
		}
	}
}
