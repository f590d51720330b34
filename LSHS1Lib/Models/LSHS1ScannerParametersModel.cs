/*
 * Holds the scanner's settings as read from a control packet and as sent back in a write command.
 * Parse fills the fields from the packet body after the 8-byte read header, and IsValid shows
 * whether the last Parse finished.
 */
using System;
using System.Buffers.Binary;

namespace LSHS1Lib.Models
{
    /// <summary>
    /// Настроечные параметры датчика
    /// </summary>
    public class LSHS1ScannerParametersModel
    {
        public ushort RotateSpeed { get; set; }                 // 01B2 = 434 / 15 = 28.93 (27 - 30 об/сек)
        public string RemoteIP { get; set; }                    // 0xC0 A8 7B C9 192.168.123.201
        public string LocalIP { get; set; }                     // 0xC0 A8 7B FF 192.168.123.255
        public byte[] MacAddress { get; set; }                  // 0x80 70 00 54 00 ED
        public string MacAddressS => BitConverter.ToString(this.MacAddress ?? new byte[6]);
        public ushort PortMsop { get; set; }                    // 0x09 40
        public ushort PortDifop { get; set; }                   // 0x09 3F
        public bool IsRotate { get; set; }
        public bool IsDevicePacketSent { get; set; }
        public bool IsValid { get; private set; }


        /// <summary>
        /// Парсинг параметров. Выбор значений, присутствующих в пакете control data
        /// </summary>
        /// <param name="data"></param>
        public void Parse(byte[] data)
        {
            try
            {
                // The division by 15 is integer division, done before rounding to tens: 434 gives
                // 28, 2.8 rounds to 3, so 30. Midpoints round to even: 375 gives 25, 2.5 rounds to
                // 2, so 20.
                this.RotateSpeed = (ushort)(Math.Round(BinaryPrimitives.ReadUInt16BigEndian(new byte[] { data[0], data[1] }) / 15 / 10f) * 10.0);
                this.RemoteIP = $"{data[2]}.{data[3]}.{data[4]}.{data[5]}";
                this.LocalIP = $"{data[6]}.{data[7]}.{data[8]}.{data[9]}";
                this.MacAddress = new byte[] { data[10], data[11], data[12], data[13], data[14], data[15] };
                this.PortMsop = BinaryPrimitives.ReadUInt16BigEndian(new byte[] { data[16], data[17] });
                this.PortDifop = BinaryPrimitives.ReadUInt16BigEndian(new byte[] { data[18], data[19] });
                // A zero word reads as true and any other value as false.
                this.IsRotate = BinaryPrimitives.ReadUInt16BigEndian(new byte[] { data[46], data[47] }) == 0;
                this.IsDevicePacketSent = BinaryPrimitives.ReadUInt16BigEndian(new byte[] { data[50], data[51] }) == 0;
                IsValid = true;
            }
            catch
            {
                // Reached on any exception, such as null data or data shorter than 52 bytes;
                // fields set before the failure keep their new values.
                IsValid = false;
            }
        }
    }
}
