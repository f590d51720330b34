/*
 * Frames a packet as header, protocol version, a 4-byte big-endian payload length, the payload,
 * then a tail. Read parses that layout into Data, and Write emits the same layout in one call.
 * Request subclasses fill Data in their constructors. Response subclasses override IsValidData and
 * ProcessData to check and decode Data after Read.
 */
using Pavo2Lib.Sdk;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Contracts;

namespace Pavo2Lib.Models
{
    public class BasePacketModel : BaseBinarized
    {
        public virtual bool IsValidData { get; protected set; }
        public virtual bool IsValidHeader { get; protected set; }

        public byte[] Data { get; set; }

        public override void Read(BinaryReader reader)
        {

            var header = reader.ReadBytes(Sdk.Sdk.Header.Length);
            IsValidHeader = header.SequenceEqual(Sdk.Sdk.Header);
            // On a header mismatch nothing more is consumed, and Data keeps whatever value it had
            // before.
            if (!IsValidHeader) return;

            var version = reader.ReadBytes(Sdk.Sdk.ProtocolVersion.Length);
            // A version mismatch also stops here, leaving IsValidHeader true but Data not read.
            if (!version.SequenceEqual(Sdk.Sdk.ProtocolVersion)) return;

            var lengthNum = BinaryPrimitives.ReadInt32BigEndian(reader.ReadBytes(4));
            if (lengthNum > 0)
            {
                Data = ReadPayload(reader, lengthNum);
            }

            // The tail bytes are read only to advance the stream; their contents are not compared.
            reader.ReadBytes(Sdk.Sdk.MessageTail.Length);
        }

        private static byte[] ReadPayload(BinaryReader reader, int count)
        {
            using (var buffer = new MemoryStream())
            {
                var remaining = count;
                // Reads in pieces of at most 81920 bytes. If the stream ends early, ReadBytes
                // returns nothing and the loop stops, so the result can be shorter than count.
                while (remaining > 0)
                {
                    var chunk = reader.ReadBytes(Math.Min(remaining, 81920));
                    if (chunk.Length == 0) break;
                    buffer.Write(chunk, 0, chunk.Length);
                    remaining -= chunk.Length;
                }
                return buffer.ToArray();
            }
        }

        public override void Write(BinaryWriter writer)
        {
            var data = new List<byte>();
            data.AddRange(Sdk.Sdk.Header);
            data.AddRange(Sdk.Sdk.ProtocolVersion);

            // A null Data is written as a zero length with no payload bytes, followed directly by
            // the tail.
            var count = Data?.Length ?? 0;
            var l = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(l, count);
            data.AddRange(l);
            if (count > 0)
            {
                var d = Data ?? new byte[count];
                data.AddRange(d);
            }
            data.AddRange(Sdk.Sdk.MessageTail);

            writer.Write(data.ToArray());
        }

        public virtual void ProcessData() { }
    }
}
