// Stands in for the game's real-time (RTS) server: the TCP packet protocol, answering each command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Izanagi.Common;
using LitJson;

namespace GameServer
{
	/// <summary>
	/// Packets are the client's own (Izanagi.Common.IzanagiProtocol packs, unpacks and signs them,
	/// IzanagiPacket encrypts the payload of the encrypted types with the session token). A reply
	/// keeps the message id, command and serial of its request; JSON replies go out encrypted.
	/// Connections stay open until the client closes them.
	/// </summary>
	public class RtsServer
	{
		readonly GameState state;
		IzanagiProtocol protocol;
		TcpListener listener;
		readonly List<TcpClient> clients = new List<TcpClient>();
		/// <summary>Each player's connection: the last one a request of the player came on.</summary>
		readonly Dictionary<ulong, NetworkStream> players = new Dictionary<ulong, NetworkStream>();

		public RtsServer(GameState state)
		{
			this.state = state;
		}

		public int Port { get; private set; }

		public void Start()
		{
			byte[] seed = Encoding.UTF8.GetBytes(state.SessionToken);
			protocol = new IzanagiProtocol(seed, seed.Length);
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			state.Push = Push;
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

		void Serve(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			try {
				while (true) {
					byte[] head = ReadFully(stream, IzanagiProtocol.IzanagiTotallenSize);
					int length = IzanagiProtocol.GetProtocolDataLength(head);
					if (length < IzanagiProtocol.IzanagiOffsetPayloadVal) {
						throw new IOException("bad packet length " + length);
					}
					byte[] buffer = new byte[length];
					Buffer.BlockCopy(head, 0, buffer, 0, head.Length);
					Buffer.BlockCopy(ReadFully(stream, length - head.Length), 0, buffer, head.Length, length - head.Length);
					IzanagiPacket request = Unpack(buffer);
					if (request == null) {
						continue;
					}
					lock (players) {
						players[request.PlayerID] = stream;
					}
					List<IzanagiPacket> pushed = new List<IzanagiPacket>();
					IzanagiPacket reply = Answer(request, pushed);
					if (reply != null) {
						pushed.Insert(0, reply);
					}
					foreach (IzanagiPacket packet in pushed) {
						Write(stream, Pack(packet));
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
				lock (players) {
					foreach (ulong id in new List<ulong>(players.Keys)) {
						if (players[id] == stream) {
							players.Remove(id);
						}
					}
				}
				client.Close();
			}
		}

		static void Write(NetworkStream stream, byte[] bytes)
		{
			lock (stream) {
				stream.Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>A packet of the server's own (not a reply) to the player's connection, if it has one.</summary>
		void Push(ulong playerId, ushort group, uint code, JsonData json)
		{
			NetworkStream stream;
			lock (players) {
				if (!players.TryGetValue(playerId, out stream)) {
					return;
				}
			}
			IzanagiPacket p = new IzanagiPacket();
			p.Init();
			p.CommandType = 1;
			p.CommandGroup = group;
			p.CommandCode = code;
			p.PlayerID = playerId;
			p.DataType = IzanagiPacket.kDataTypeJsonEncrypted;
			p.Data = Encoding.UTF8.GetBytes(json.ToJson());
			try {
				Write(stream, Pack(p));
			} catch (Exception e) {
				if (!(e is IOException || e is ObjectDisposedException)) {
					throw;
				}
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

		/// <summary>Null (and a line on stderr) when the packet is bad or its hash does not match.</summary>
		IzanagiPacket Unpack(byte[] buffer)
		{
			IzanagiPacket p = new IzanagiPacket();
			p.Init();
			// The protocol's hash buffer is shared by the connections and the pushes.
			lock (protocol) {
				if (!protocol.UnPack(buffer, p, new byte[IzanagiProtocol.GetPayloadLength(buffer)])) {
					Console.Error.WriteLine("GameServer rts: bad packet or hash mismatch, packet " + p.CommandGroup + "/" + p.CommandCode + " dropped");
					return null;
				}
			}
			if (p.DataType == IzanagiPacket.kDataTypeRawEncrypted || p.DataType == IzanagiPacket.kDataTypeJsonEncrypted) {
				p.Data = IzanagiPacket.Decrypt(p.Data, state.SessionToken);
			}
			return p;
		}

		byte[] Pack(IzanagiPacket p)
		{
			if (p.DataType == IzanagiPacket.kDataTypeRawEncrypted || p.DataType == IzanagiPacket.kDataTypeJsonEncrypted) {
				p.Data = IzanagiPacket.Encrypt(p.Data, state.SessionToken);
			}
			p.DataLength = p.Data.Length;
			byte[] buffer = new byte[p.PacketLength];
			lock (protocol) {
				protocol.Pack(buffer, p);
			}
			return buffer;
		}

		IzanagiPacket Answer(IzanagiPacket request, List<IzanagiPacket> pushed)
		{
			IzanagiPacket reply = new IzanagiPacket();
			reply.MessageID = request.MessageID;
			reply.CommandType = request.CommandType;
			reply.CommandGroup = request.CommandGroup;
			reply.CommandCode = request.CommandCode;
			reply.PlayerID = request.PlayerID;
			reply.Serial = request.Serial;
			if (request.IsPing) {
				reply.DataType = IzanagiPacket.kDataTypeRaw;
				reply.Data = request.Data;
				return reply;
			}
			JsonData json = null;
			if (request.Data.Length > 0 && (request.DataType == IzanagiPacket.kDataTypeJson || request.DataType == IzanagiPacket.kDataTypeJsonEncrypted)) {
				json = JsonMapper.ToObject(Encoding.UTF8.GetString(request.Data).Trim('\0'));
			}
			JsonData answer = state.RtsCommand(request.CommandType, request.CommandGroup, request.CommandCode, request.PlayerID, json ?? Json.Object(), (group, code, push) => {
				IzanagiPacket p = new IzanagiPacket();
				p.CommandType = 1;
				p.CommandGroup = group;
				p.CommandCode = code;
				p.PlayerID = request.PlayerID;
				p.Serial = request.Serial;
				p.DataType = IzanagiPacket.kDataTypeJsonEncrypted;
				p.Data = Encoding.UTF8.GetBytes(push.ToJson());
				pushed.Add(p);
			});
			if (answer == null) {
				return null;
			}
			reply.DataType = IzanagiPacket.kDataTypeJsonEncrypted;
			reply.Data = Encoding.UTF8.GetBytes(answer.ToJson());
			return reply;
		}
	}
}
