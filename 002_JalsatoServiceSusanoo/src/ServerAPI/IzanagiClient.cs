/*
 * Send and LinkLost share sendLock, so a write never overlaps the switch of connected to false.
 * Whichever of the send path or the receive thread notices a failure first is the only one that
 * closes the socket and raises Disconnect. Ping round trips are measured by storing a send time
 * per MessageID and removing it when the reply is examined. Packet allocation, packing and
 * unpacking all go through the IzanagiProtocol built from the seed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Izanagi;
using Izanagi.Common;

namespace Jalsato.Service.Susanoo.ServerAPI
{
	/// <summary>
	/// TCP transport of the real-time protocol. ConnectServer reports ConnectSuccess (or
	/// ConnectFailure) before it returns; then a receive thread cuts the stream into packets by
	/// their length prefix and hands each to the OnReceive callback, which frees it. A link lost
	/// while connected is reported once as Disconnect; DisconnectServer reports nothing.
	/// </summary>
	public class IzanagiClient
	{
		const int ConnectTimeoutMilliseconds = 10000;
		/// <summary>
		/// 16,777,215 bytes. A length prefix above this, or below the payload offset, is taken as a
		/// corrupt stream and ends the connection.
		/// </summary>
		const int MaxPacketLength = 0xFFFFFF;

		static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		IzanagiProtocol protocol;
		OnEvent onEvent;
		OnReceive onReceive;
		OnSend onSend;

		TcpClient tcp;
		NetworkStream stream;
		Thread receiveThread;
		volatile bool connected;
		/// <summary>
		/// Counts successful writes. It is incremented under sendLock and passed to onSend.
		/// </summary>
		int sendId;

		readonly object sendLock = new object();
		readonly Dictionary<uint, long> pingSendTimes = new Dictionary<uint, long>();

		public IzanagiClient(byte[] seed, int seedLen)
		{
			protocol = new IzanagiProtocol(seed, seedLen);
		}

		/// <summary>Milliseconds since the Unix epoch.</summary>
		public static long GetTime()
		{
			return (long)(DateTime.UtcNow - Epoch).TotalMilliseconds;
		}

		public void SetCallbacks(OnEvent onEvent, OnReceive onReceive, OnSend onSend)
		{
			this.onEvent = onEvent;
			this.onReceive = onReceive;
			this.onSend = onSend;
		}

		public bool ConnectServer(string host, int port)
		{
			try {
				tcp = new TcpClient();
				tcp.NoDelay = true;
				IAsyncResult result = tcp.BeginConnect(host, port, null, null);
				// A connect not finished within 10 seconds throws into the same catch, which
				// closes the socket and raises ConnectFailure.
				if (!result.AsyncWaitHandle.WaitOne(ConnectTimeoutMilliseconds)) {
					throw new TimeoutException("connect " + host + ":" + port);
				}
				tcp.EndConnect(result);
				stream = tcp.GetStream();
			} catch (Exception e) {
				IzanagiLog.PrintMessage("Connect failure : " + e.Message);
				Close();
				RaiseEvent(ClientEvent.ConnectFailure);
				return false;
			}
			// Set before the receive thread starts, because ReceiveLoop runs only while connected
			// is true. ConnectSuccess is raised before any packet can be delivered.
			connected = true;
			RaiseEvent(ClientEvent.ConnectSuccess);
			receiveThread = new Thread(ReceiveLoop);
			receiveThread.IsBackground = true;
			receiveThread.Name = "Izanagi receive";
			receiveThread.Start();
			return true;
		}

		public void DisconnectServer()
		{
			// Cleared before closing. The receive thread's blocked Read then fails, and its
			// LinkLost call sees false and returns without raising Disconnect.
			connected = false;
			Close();
		}

		public bool IsConnected()
		{
			return connected;
		}

		public IzanagiPacket AllocatePacket()
		{
			return protocol.AllocatePacket();
		}

		public void Free(IzanagiPacket pkt)
		{
			protocol.FreePacket(pkt);
		}

		public void Send(IzanagiPacket pkt)
		{
			// Packets sent while disconnected are dropped without error.
			if (!connected) {
				return;
			}
			byte[] buffer = new byte[pkt.PacketLength];
			protocol.Pack(buffer, pkt);
			int id;
			try {
				lock (sendLock) {
					// The send time is stored before writing, so the entry already exists when the
					// reply is handled on the receive thread.
					if (pkt.IsPing) {
						lock (pingSendTimes) {
							pingSendTimes[pkt.MessageID] = GetTime();
						}
					}
					stream.Write(buffer, 0, buffer.Length);
					id = ++sendId;
				}
			} catch (Exception e) {
				IzanagiLog.PrintMessage("Send failure : " + e.Message);
				// A failed write ends the link the same way a failed read does.
				LinkLost();
				return;
			}
			if (onSend != null) {
				onSend(new SendInfo(buffer.Length, id));
			}
		}

		/// <summary>
		/// Round trip of a ping: the reply carries the MessageID of the ping it answers.
		/// -1 when no such ping was sent.
		/// </summary>
		public int CalcPingLatency(IzanagiPacket pkt)
		{
			long sent;
			lock (pingSendTimes) {
				if (!pingSendTimes.TryGetValue(pkt.MessageID, out sent)) {
					return -1;
				}
				// Each entry is removed on first use, so a second reply with the same MessageID
				// returns -1.
				pingSendTimes.Remove(pkt.MessageID);
			}
			return (int)(GetTime() - sent);
		}

		void ReceiveLoop()
		{
			byte[] lengthBuffer = new byte[IzanagiProtocol.IzanagiTotallenSize];
			try {
				while (connected) {
					ReadFully(lengthBuffer, 0, lengthBuffer.Length);
					int length = IzanagiProtocol.GetProtocolDataLength(lengthBuffer);
					if (length < IzanagiProtocol.IzanagiOffsetPayloadVal || length > MaxPacketLength) {
						throw new IOException("bad packet length " + length);
					}
					byte[] buffer = new byte[length];
					// The prefix bytes already read are copied to the front, so UnPack sees the
					// whole packet and only the remainder is read from the stream.
					Buffer.BlockCopy(lengthBuffer, 0, buffer, 0, lengthBuffer.Length);
					ReadFully(buffer, lengthBuffer.Length, length - lengthBuffer.Length);

					IzanagiPacket pkt = protocol.AllocatePacket();
					byte[] data = new byte[IzanagiProtocol.GetPayloadLength(buffer)];
					if (!protocol.UnPack(buffer, pkt, data)) {
						protocol.FreePacket(pkt);
						throw new IOException("bad packet");
					}
					// With no handler the packet is freed here; otherwise the handler owns it.
					if (onReceive == null) {
						protocol.FreePacket(pkt);
						continue;
					}
					try {
						onReceive(new RecvInfo(pkt));
					} catch (Exception e) {
						// A handler exception is logged and the loop keeps reading, so it does not
						// drop the connection.
						UnityEngine.Debug.LogError("Izanagi receive callback: " + e);
					}
				}
			} catch (Exception e) {
				IzanagiLog.PrintMessage("Receive end : " + e.Message);
			}
			LinkLost();
		}

		/// <summary>
		/// Read can return fewer bytes than asked, so this loops until count is filled; a return of
		/// 0 means the peer closed the stream.
		/// </summary>
		void ReadFully(byte[] buffer, int offset, int count)
		{
			while (count > 0) {
				int n = stream.Read(buffer, offset, count);
				if (n <= 0) {
					throw new EndOfStreamException();
				}
				offset += n;
				count -= n;
			}
		}

		void LinkLost()
		{
			// Checking and clearing connected under the lock makes repeated calls do nothing, so
			// Disconnect is raised at most once per connection.
			lock (sendLock) {
				if (!connected) {
					return;
				}
				connected = false;
			}
			Close();
			RaiseEvent(ClientEvent.Disconnect);
		}

		/// <summary>
		/// Exceptions from closing are ignored, so this can run on every failure path.
		/// </summary>
		void Close()
		{
			try {
				if (stream != null) {
					stream.Close();
				}
				if (tcp != null) {
					tcp.Close();
				}
			} catch (Exception) {
			}
		}

		void RaiseEvent(ClientEvent ev)
		{
			if (onEvent == null) {
				return;
			}
			// Handler exceptions are logged here so they cannot escape into ConnectServer or end
			// the receive thread.
			try {
				onEvent(new Izanagi.EventInfo(ev));
			} catch (Exception e) {
				UnityEngine.Debug.LogError("Izanagi event callback: " + e);
			}
		}
	}
}
