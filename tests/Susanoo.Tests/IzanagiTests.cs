/*
 * Checks the real-time packet codec against bytes worked out by hand. Packet gives every header
 * field a distinct value, so each one lands at a recognisable offset. Pack writes into a buffer
 * sized by PacketLength, and UnPack reads the packet back from an offset inside a larger buffer.
 * The hash test builds the SHA-1 input itself, and the unpack test shows that a short or altered
 * buffer is refused. A third test round-trips the payload cipher with a token.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Izanagi.Common;
using Xunit;

namespace Susanoo.Tests
{
    // The real-time packet (big-endian header, SHA-1 over header, payload and seed).
    [Collection("Rules")]
    public class IzanagiTests
    {
        static readonly byte[] Seed = Encoding.ASCII.GetBytes("seed");

        static IzanagiPacket Packet(IzanagiProtocol protocol, byte[] data)
        {
            var pkt = protocol.AllocatePacket();
            // Each field gets distinct bytes so that a misplaced or little-endian write fails the
            // byte comparison; for example, MessageID 0x01020304 must appear as 1, 2, 3, 4.
            pkt.MessageID = 0x01020304;
            pkt.CommandType = 2;
            pkt.CommandGroup = 3;
            pkt.CommandCode = 0x0A0B0C0D;
            pkt.PlayerID = 0x1122334455667788;
            pkt.Serial = Enumerable.Range(1, 12).Select(i => (byte)i).ToArray();
            pkt.DataType = IzanagiPacket.kDataTypeJson;
            pkt.Data = data;
            // DataLength is set alongside Data; PacketLength in the tests follows it as 70 plus
            // this length.
            pkt.DataLength = data.Length;
            return pkt;
        }

        [Fact]
        public void PackWritesTheBigEndianLayoutAndTheSeededHash()
        {
            var protocol = new IzanagiProtocol(Seed, Seed.Length);
            byte[] data = Encoding.UTF8.GetBytes("{\"a\":1}");
            var pkt = Packet(protocol, data);
            byte[] buffer = new byte[pkt.PacketLength];
            protocol.Pack(buffer, pkt);

            // With the 7-byte payload {"a":1} this is 77: 70 bytes come before the payload.
            Assert.Equal(70 + data.Length, pkt.PacketLength);
            // The first 24 bytes are the total length, message id, type, group, code and player
            // id, each big-endian.
            Assert.Equal(new byte[] { 0, 0, 0, (byte)(70 + data.Length), 1, 2, 3, 4, 0, 2, 0, 3, 10, 11, 12, 13, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 }, buffer.Take(24));
            Assert.Equal(pkt.Serial, buffer.Skip(32).Take(12));
            // Bytes 64-69 hold the payload length plus 6 and two further bytes, all of them inside
            // the hash.
            Assert.Equal(new byte[] { 0, 0, 0, (byte)(6 + data.Length), 0, 1 }, buffer.Skip(64).Take(6));
            Assert.Equal(data, buffer.Skip(70));
            // The hash covers bytes 0-43 and everything from 64 on, skipping its own 20 bytes at
            // 44-63, followed by the seed.
            byte[] hashed = buffer.Take(44).Concat(buffer.Skip(64)).Concat(Seed).ToArray();
            Assert.Equal(SHA1.Create().ComputeHash(hashed), buffer.Skip(44).Take(20));
            Assert.Equal(data.Length, IzanagiProtocol.GetPayloadLength(buffer));
        }

        [Fact]
        public void UnPackRestoresThePacket()
        {
            var protocol = new IzanagiProtocol(Seed, Seed.Length);
            byte[] data = Encoding.UTF8.GetBytes("payload");
            var sent = Packet(protocol, data);
            // Five filler bytes before the packet check that UnPack honours its start offset.
            byte[] buffer = new byte[sent.PacketLength + 5];
            Array.Copy(new byte[] { 9, 9, 9, 9, 9 }, buffer, 5);
            byte[] packed = new byte[sent.PacketLength];
            protocol.Pack(packed, sent);
            packed.CopyTo(buffer, 5);

            var got = protocol.AllocatePacket();
            byte[] dataBuffer = new byte[64];
            Assert.True(protocol.UnPack(buffer, 5, got, dataBuffer));
            Assert.Equal(new object[] { sent.MessageID, sent.CommandType, sent.CommandGroup, sent.CommandCode, sent.PlayerID, sent.DataType, sent.DataLength },
                new object[] { got.MessageID, got.CommandType, got.CommandGroup, got.CommandCode, got.PlayerID, got.DataType, got.DataLength });
            Assert.Equal(sent.Serial, got.Serial);
            Assert.Equal(data, dataBuffer.Take(got.DataLength));
            // Dropping the last byte leaves the buffer one short of the declared length, so UnPack
            // refuses it.
            Assert.False(protocol.UnPack(buffer.Take(buffer.Length - 1).ToArray(), 5, protocol.AllocatePacket(), dataBuffer));
            // One flipped payload bit keeps the lengths intact, so only the hash check can reject
            // this buffer.
            buffer[buffer.Length - 1] ^= 1;
            Assert.False(protocol.UnPack(buffer, 5, protocol.AllocatePacket(), dataBuffer));
        }

        [Fact]
        public void EncryptedPayloadDecryptsWithTheSameToken()
        {
            byte[] data = Encoding.UTF8.GetBytes(new string('x', 45));
            byte[] cipher = IzanagiPacket.Encrypt(data, "token");
            Assert.NotEqual(data, cipher);
            Assert.Equal(data, IzanagiPacket.Decrypt(cipher, "token"));
            // A different token must not give back the plaintext.
            Assert.NotEqual(data, IzanagiPacket.Decrypt(cipher, "other"));
        }
    }
}
