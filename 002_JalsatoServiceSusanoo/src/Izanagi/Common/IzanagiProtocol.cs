/*
 * Converts IzanagiPacket objects to and from a fixed big-endian byte layout, protects each message
 * with a SHA-1 digest, and lends out reusable packet objects from a pool. Pack writes the 64-byte
 * header, the 6-byte payload prefix and the data into a caller's buffer, then SetCryptoDigest
 * fills the 20-byte hash field. UnPack checks the lengths against the buffer, decodes the fields
 * into a packet and ends with VerifyCryptoDigest. Both paths get the digest from GetCryptoDigest,
 * which hashes header fields, payload and the constructor's seed on one shared SHA1Managed, so
 * every digest call holds hashLock. AllocatePacket and FreePacket share the pool under listLock.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net;

namespace Izanagi.Common
{
    public class IzanagiProtocol
    {
        /// <summary>
        /// Byte widths of each wire field in order; the offsets below are running sums of these, so
        /// changing one width moves every later field.
        /// </summary>
        public const int IzanagiTotallenSize = 4;
        public const int IzanagiMessageIDSize = 4;
        public const int IzanagiCommandTypeSize = 2;
        public const int IzanagiCommandGroupSize = 2;
        public const int IzanagiCommandCodeSize = 4;
        public const int IzanagiPlayerIDSize = 8;
        public const int IzanagiReservedSize = 8;
        public const int IzanagiSerialSize = 12;
        public const int IzanagiHashSize = 20;
        public const int IzanagiPayloadLenSize = 4;
        public const int IzanagiPayloadTypeSize = 2;

        public const int IzanagiOffsetSize = 0;
        /// <summary>
        /// Resulting offsets: MessageID 4, CommandType 8, CommandGroup 10, CommandCode 12, PlayerID
        /// 16, Reserved 24, Serial 32, Hash 44, PayloadLen 64, PayloadType 68, PayloadVal 70.
        /// </summary>
        public const int IzanagiOffsetMessageID = IzanagiOffsetSize + IzanagiTotallenSize;
        public const int IzanagiOffsetCommandType = IzanagiOffsetMessageID + IzanagiMessageIDSize;
        public const int IzanagiOffsetCommandGroup = IzanagiOffsetCommandType + IzanagiCommandTypeSize;
        public const int IzanagiOffsetCommandCode = IzanagiOffsetCommandGroup + IzanagiCommandGroupSize;
        public const int IzanagiOffsetPlayerID = IzanagiOffsetCommandCode + IzanagiCommandCodeSize;
        public const int IzanagiOffsetReserved = IzanagiOffsetPlayerID + IzanagiPlayerIDSize;
        public const int IzanagiOffsetSerial = IzanagiOffsetReserved + IzanagiReservedSize;
        public const int IzanagiOffsetHash = IzanagiOffsetSerial + IzanagiSerialSize;
        public const int IzanagiOffsetPayloadLen = IzanagiOffsetHash + IzanagiHashSize;
        public const int IzanagiOffsetPayloadType = IzanagiOffsetPayloadLen + IzanagiPayloadLenSize;
        public const int IzanagiOffsetPayloadVal = IzanagiOffsetPayloadType + IzanagiPayloadTypeSize;

        /// <summary>
        /// The header ends with the hash field (44 + 20 = 64 bytes); the payload length and type
        /// follow, so the first data byte sits at 70.
        /// </summary>
        public const int IzanagiHeaderSize = IzanagiOffsetHash + IzanagiHashSize;

        public const int SendTimeStampOffset = 0;
        public const int RecvTimeStampOffset = 8;

        /// <summary>
        /// Number of packets created up front in the constructor.
        /// </summary>
        private const int PacketPoolSize = 512;

        /// <summary>
        /// Idle packets; AllocatePacket takes from the front and FreePacket appends at the end,
        /// always under listLock.
        /// </summary>
        private List<IzanagiPacket> pktList;
        /// <summary>
        /// One hasher reused by every digest computation, which is why its use is serialised with
        /// hashLock.
        /// </summary>
        private SHA1Managed sha1Managed;
        /// <summary>
        /// Own copy of the seed, fed into every digest after the header and payload.
        /// </summary>
        private byte[] sha1Seed;
        private int sha1SeedLen;
        private byte[] hashBuffer;

        private readonly object listLock = new System.Object();
        private readonly object hashLock = new System.Object();

        /// <summary>
        /// The caller's seed is copied, so later changes to that array do not alter digests;
        /// seedLen sets both the copy's size and how many seed bytes are hashed.
        /// </summary>
        public IzanagiProtocol(byte[] seed, int seedLen)
        {
            IzanagiLog.PrintMessage("Construct IzanagiProtocol");
            pktList = new List<IzanagiPacket>();
            for (int i = 0; i < PacketPoolSize; i++) {
                IzanagiPacket pkt = new IzanagiPacket();
                pktList.Add(pkt);
            }

            sha1Managed = new System.Security.Cryptography.SHA1Managed();
            sha1Seed = new byte[seedLen];
            seed.CopyTo(sha1Seed, 0);
            sha1SeedLen = seedLen;
            hashBuffer = new byte[IzanagiHashSize];
        }

        /// <summary>
        /// Only drops references and logs; it releases nothing else.
        /// </summary>
        ~IzanagiProtocol()
        {
            this.sha1Managed = null;
            this.sha1Seed = null;
            this.pktList = null;
            this.hashBuffer = null;
            IzanagiLog.PrintMessage("Dispose IzanagiProtocol");
        }

        /// <summary>
        /// マネージャーに1つパケットを確保させる
        /// </summary>
        public IzanagiPacket AllocatePacket()
        {
            IzanagiPacket pkt = null;

            lock (listLock) {
                // An empty pool does not fail: a new packet is made outside the pool, and because
                // FreePacket accepts any packet it joins the pool when released, so the pool can
                // grow past 512.
                if (pktList.Count == 0) {
                    IzanagiLog.PrintMessage("No available packet left.");
                    pkt = new IzanagiPacket();
                    pkt.Init();
                    return pkt;
                }
                // Init runs after the lock is released, so listLock covers only the list change.
                pkt = pktList[0];
                pktList.Remove(pkt);
            }

            pkt.Init();

            return pkt;
        }

        /// <summary>
        /// 今まで使用していたパケットを開放
        /// </summary>
        public void FreePacket(IzanagiPacket pkt)
        {
            // パケットをクリアして戻す
            pkt.Clear();

            // The packet is cleared before it goes back; once added, the next AllocatePacket may
            // hand it to another caller, so the releasing caller must stop using it.
            lock (listLock) {
                pktList.Add(pkt);
            }
        }

        /// <summary>
        /// Rebuilds the first 44 header bytes (everything before the hash field) from packet
        /// properties rather than from a buffer, with reserved bytes always zero, so a packed
        /// buffer and its decoded packet agree only if these properties round-trip. The hash field
        /// itself is never part of the input.
        /// </summary>
        private byte[] GetCryptoDigest(IzanagiPacket pkt)
        {
            // Header
            byte[] header = new byte[IzanagiOffsetHash];
            // Total length comes from PacketLength unmasked; every value is converted to
            // big-endian before its bytes are taken, matching Pack.
            byte[] payloadLen = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int32)pkt.PacketLength));
            byte[] messageId = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int32)pkt.MessageID));
            byte[] commandType = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)pkt.CommandType));
            byte[] commandGroup = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)pkt.CommandGroup));
            byte[] commandCode = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int32)pkt.CommandCode));
            byte[] playerId = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int64)pkt.PlayerID));
            byte[] reserved = new byte[IzanagiReservedSize];
            byte[] serial = pkt.Serial;

            Buffer.BlockCopy(payloadLen, 0, header, 0, IzanagiTotallenSize);
            Buffer.BlockCopy(messageId, 0, header, IzanagiOffsetMessageID, IzanagiMessageIDSize);
            Buffer.BlockCopy(commandType, 0, header, IzanagiOffsetCommandType, IzanagiCommandTypeSize);
            Buffer.BlockCopy(commandGroup, 0, header, IzanagiOffsetCommandGroup, IzanagiCommandGroupSize);
            Buffer.BlockCopy(commandCode, 0, header, IzanagiOffsetCommandCode, IzanagiCommandCodeSize);
            Buffer.BlockCopy(playerId, 0, header, IzanagiOffsetPlayerID, IzanagiPlayerIDSize);
            Buffer.BlockCopy(reserved, 0, header, IzanagiOffsetReserved, IzanagiReservedSize);
            Buffer.BlockCopy(serial, 0, header, IzanagiOffsetSerial, IzanagiSerialSize);

            // Payload
            byte[] payload = null;
            // The payload part is hashed only when data exists: 4-byte length, 2-byte type, then
            // DataLength data bytes; the array of PayloadLength bytes must hold 6 + DataLength.
            if (pkt.DataLength != 0 && pkt.Data != null) {
                payload = new byte[pkt.PayloadLength];
                int pos = 0;

                byte[] len = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int32)pkt.PayloadLength));
                byte[] type = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)pkt.DataType));
                byte[] data = pkt.Data;

                Buffer.BlockCopy(len, 0, payload, pos, IzanagiPayloadLenSize);
                pos += IzanagiPayloadLenSize;

                Buffer.BlockCopy(type, 0, payload, pos, IzanagiPayloadTypeSize);
                pos += IzanagiPayloadTypeSize;

                Buffer.BlockCopy(data, 0, payload, pos, pkt.DataLength);
            }

            // Initialize resets the shared hasher; an exception while hashing is logged and not
            // rethrown, and the digest is still finalised below.
            try {
                sha1Managed.Initialize();
                sha1Managed.TransformBlock(header, 0, IzanagiOffsetHash, header, 0);
                if(payload != null) {
                    sha1Managed.TransformBlock(payload, 0, pkt.PayloadLength, payload, 0);
                }
            } catch (Exception ex) {
                IzanagiLog.PrintMessage("Error : " + ex.Message);
            }

            // のこりはノンストップにシードを流す
            sha1Managed.TransformFinalBlock(sha1Seed, 0, sha1SeedLen);
            // Result is SHA-1 over header bytes, then payload, then the seed passed to
            // TransformFinalBlock above.
            return sha1Managed.Hash;
        }

        /// <summary>
        /// パケットからハッシュ値を計算しだす
        /// </summary>
        private bool SetCryptoDigest(byte[] buffer, IzanagiPacket pkt)
        {
            // Writes the digest at bytes 44 to 63 of buffer, assuming the message starts at index
            // 0; it always returns true.
            lock(hashLock) {
                byte[] digest = GetCryptoDigest(pkt);

                Buffer.BlockCopy(digest, 0, buffer, IzanagiOffsetHash, IzanagiHashSize);

                IzanagiLog.PrintMessage("    Set Digest : " + IzanagiLog.BytesToStr(digest));
            }

            return true;
        }

        private bool VerifyCryptoDigest(byte[] buffer, IzanagiPacket pkt)
        {
            // Compares the 20 stored bytes at offset 44 one by one and stops at the first
            // difference; returning inside the lock still releases it.
            lock (hashLock) {
                byte[] digest = GetCryptoDigest(pkt);

                IzanagiLog.PrintMessage("    Verify Digest : " + IzanagiLog.BytesToStr(digest));

                for (int i = 0; i < IzanagiHashSize; i++) {
                    if (digest[i] != buffer[IzanagiOffsetHash + i]) {
                        IzanagiLog.PrintMessage("Hash Verification Failure!!");
                        return false;
                    }
                }
            }

            return true;
        }

        private bool VerifyCryptoDigest(byte[] buffer, int offset, IzanagiPacket pkt)
        {
            // Same check for a message starting at offset within buffer, reading the hash at
            // offset + 44.
            lock (hashLock) {
                byte[] digest = GetCryptoDigest(pkt);

                int i;

                IzanagiLog.PrintMessage("    Verify Digest : " + IzanagiLog.BytesToStr(digest));

                for (i = 0; i < IzanagiHashSize; i++) {
                    if (digest[i] != buffer[offset + IzanagiOffsetHash + i]) {
                        IzanagiLog.PrintMessage("Hash Verification Failure!!");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes a message at index 0 of buffer, which must hold at least 70 + DataLength bytes.
        /// Serial and data are skipped when null, leaving those buffer bytes untouched, while the
        /// payload length and type are always written; the digest, computed from pkt, fills bytes
        /// 44 to 63 last.
        /// </summary>
        public void Pack(byte[] buffer, IzanagiPacket pkt)
        {
            byte[] payloadLen = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int32)pkt.PacketLength));
            byte[] messageId = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int32)pkt.MessageID));
            byte[] commandType = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)pkt.CommandType));
            byte[] commandGroup = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)pkt.CommandGroup));
            byte[] commandCode = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int32)pkt.CommandCode));
            byte[] playerId = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int64)pkt.PlayerID));
            byte[] reserved = new byte[IzanagiReservedSize];
            byte[] serial = pkt.Serial;

            byte[] payloadlen = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int32)pkt.PayloadLength));
            byte[] type = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)pkt.DataType));
            byte[] data = pkt.Data;

            Buffer.BlockCopy(payloadLen, 0, buffer, IzanagiOffsetSize, IzanagiTotallenSize);
            Buffer.BlockCopy(messageId, 0, buffer, IzanagiOffsetMessageID, IzanagiMessageIDSize);
            Buffer.BlockCopy(commandType, 0, buffer, IzanagiOffsetCommandType, IzanagiCommandTypeSize);
            Buffer.BlockCopy(commandGroup, 0, buffer, IzanagiOffsetCommandGroup, IzanagiCommandGroupSize);
            Buffer.BlockCopy(commandCode, 0, buffer, IzanagiOffsetCommandCode, IzanagiCommandCodeSize);
            Buffer.BlockCopy(playerId, 0, buffer, IzanagiOffsetPlayerID, IzanagiPlayerIDSize);
            Buffer.BlockCopy(reserved, 0, buffer, IzanagiOffsetReserved, IzanagiReservedSize);
            if (pkt.Serial != null) {
                Buffer.BlockCopy(serial, 0, buffer, IzanagiOffsetSerial, IzanagiSerialSize);
            }
            Buffer.BlockCopy(payloadlen, 0, buffer, IzanagiOffsetPayloadLen, IzanagiPayloadLenSize);
            Buffer.BlockCopy(type, 0, buffer, IzanagiOffsetPayloadType, IzanagiPayloadTypeSize);
            if(pkt.Data != null) {
                Buffer.BlockCopy(data, 0, buffer, IzanagiOffsetPayloadVal, pkt.DataLength);
            }

            SetCryptoDigest(buffer, pkt);
        }

        public bool UnPack(byte[] buffer, IzanagiPacket pkt, byte[] dataBuffer)
        {
            int offset = 0;
            // Reads a message starting at index 0.
            return UnPack(buffer, offset, pkt, dataBuffer);
        }

        public bool UnPack(byte[] buffer, int offset, IzanagiPacket pkt, byte[] dataBuffer)
        {
            // At least 70 bytes must remain from offset: the full header plus the payload length
            // and type.
            if (buffer == null || offset < 0 || buffer.Length - offset < IzanagiOffsetPayloadVal) {
                IzanagiLog.PrintMessage("Invalid packet header length.");
                return false;
            }

            // Data size is taken from the total-length field: a total of 80 gives 80 - 70 = 10
            // bytes, and it must be non-negative and fit in the bytes remaining after offset.
            int datalen = GetPayloadLength(buffer, offset);
            if (datalen < 0 || datalen > buffer.Length - offset - IzanagiOffsetPayloadVal) {
                IzanagiLog.PrintMessage("Invalid payload length : " + datalen);
                return false;
            }
            // With no data or no dataBuffer nothing is copied, yet pkt.Data is still set to
            // dataBuffer further down.
            if (datalen != 0 && dataBuffer != null) {
                if (datalen > dataBuffer.Length) {
                    IzanagiLog.PrintMessage("Payload exceeds data buffer : " + datalen);
                    return false;
                }
                Buffer.BlockCopy(buffer, offset + IzanagiOffsetPayloadVal, dataBuffer, 0, datalen);
            }

            // Each field is read at offset plus its fixed position and turned from network to host
            // order.
            pkt.MessageID = (uint)IPAddress.NetworkToHostOrder((Int32)BitConverter.ToUInt32(buffer, offset + IzanagiOffsetMessageID));
            pkt.CommandType = (ushort)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(buffer, offset + IzanagiOffsetCommandType));
            pkt.CommandGroup = (ushort)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(buffer, offset + IzanagiOffsetCommandGroup));
            pkt.CommandCode = (uint)IPAddress.NetworkToHostOrder((Int32)BitConverter.ToUInt32(buffer, offset + IzanagiOffsetCommandCode));
            pkt.PlayerID = (ulong)IPAddress.NetworkToHostOrder((Int64)BitConverter.ToUInt64(buffer, offset + IzanagiOffsetPlayerID));
            // The payload length field counts its own 4 bytes and the 2 type bytes, so a field of
            // 16 gives DataLength 10; this value is derived separately from datalen above.
            pkt.DataLength = IPAddress.NetworkToHostOrder((Int32)BitConverter.ToUInt32(buffer, offset + IzanagiOffsetPayloadLen));
            pkt.DataLength -= IzanagiPayloadLenSize; // Remove the length of datalen and its own length!
            pkt.DataLength -= IzanagiPayloadTypeSize; // Remove the length of datatype and its own length!
            pkt.DataType = (ushort)IPAddress.NetworkToHostOrder((Int16)BitConverter.ToUInt16(buffer, offset + IzanagiOffsetPayloadType));
            // pkt.Data refers to the caller's dataBuffer itself, so reusing that buffer changes
            // the packet's data.
            pkt.Data = dataBuffer;

            // The serial is copied into the packet's existing Serial array, which must already
            // hold 12 bytes.
            Buffer.BlockCopy(buffer, offset + IzanagiOffsetSerial, pkt.Serial, 0, IzanagiSerialSize);

            // Fields are already written to pkt before this check, so they stay set even when
            // UnPack returns false.
            return VerifyCryptoDigest(buffer, offset, pkt);
        }

        public static int GetPayloadLength(byte[] buffer)
        {
            return GetPayloadLength(buffer, 0);
        }

        /// <summary>
        /// Data byte count is the total length minus the 4-byte payload length, the 2-byte type and
        /// the 64-byte header, i.e. total - 70; a total below 70 gives a negative value.
        /// </summary>
        public static int GetPayloadLength(byte[] buffer, int offset)
        {
            int size;

            size = GetProtocolDataLength(buffer, offset);

            size -= IzanagiPayloadLenSize;
            size -= IzanagiPayloadTypeSize;
            size -= IzanagiHeaderSize;

            return size;
        }

        public static int GetProtocolDataLength(byte[] buffer)
        {
            return GetProtocolDataLength(buffer, 0);
        }

        /// <summary>
        /// Reads the 4-byte total length at offset but ignores its first byte, so only the low 24
        /// bits count: bytes 01 00 00 50 give 80.
        /// </summary>
        public static int GetProtocolDataLength(byte[] buffer, int offset)
        {
            uint len = BitConverter.ToUInt32(buffer, offset);

            // リトルエンディアンなら上位1バイトをマスク
            // ビッグエンディアンなら下位1バイトをマスク
            if (BitConverter.IsLittleEndian) {
                // On little-endian hosts the first buffer byte lands in the low byte of len;
                // clearing it there makes it the zero top byte after the swap below.
                len = len & 0xFFFFFF00;
            } else {
                // On big-endian hosts the first buffer byte is already the high byte, so the
                // opposite mask drops it.
                len = len & 0x00FFFFFF;
            }

            return IPAddress.NetworkToHostOrder((Int32)len);
        }

    }
}
