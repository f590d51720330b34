/*
 * Turns one request, reply or frame packet into bytes and back; Read checks the fixed header, then
 * takes the command byte, an int32 length and that many data bytes.
 */
using System.IO;
using Contracts;
using LSD102ALib.Sdk;

namespace LSD102ALib.Models
{
    /// <summary>
    /// Пакет обмена в обе стороны: заголовок (2 байта), команда (1 байт), длина данных (4 байта),
    /// данные; числа little-endian.
    /// </summary>
    public class BasePacketModel : BaseBinarized
    {
        public Command Command { get; set; }

        public byte[] Data { get; set; } = new byte[0];

        public BasePacketModel()
        {
        }

        public BasePacketModel(Command command, byte[] data = null)
        {
            Command = command;
            // Data stays non-null, so Write can always take its length.
            Data = data ?? new byte[0];
        }

        public override void Read(BinaryReader reader)
        {
            if (reader.ReadUInt16() != Sdk.Sdk.Header)
                throw new InvalidDataException("Неверный заголовок пакета");
            Command = (Command)reader.ReadByte();
            var length = reader.ReadInt32();
            Data = reader.ReadBytes(length);
            // ReadBytes returns fewer bytes at the end of the stream instead of throwing, so a
            // cut-off packet is caught here.
            if (Data.Length < length)
                throw new EndOfStreamException();
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(Sdk.Sdk.Header);
            writer.Write((byte)Command);
            writer.Write(Data.Length);
            writer.Write(Data);
        }
    }
}
