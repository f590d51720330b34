/*
 * Decodes a parameter report's payload, the bytes after its header, into typed settings, and
 * records in IsValid whether the decode succeeded.
 */
using System.Buffers.Binary;

namespace CX1S3Lib.Models;

public class CX1S3ScannerParametersModel
{
    public ushort RotateSpeed { get; set; }
    public string RemoteIP { get; set; }
    public string LocalIP { get; set; }
    public byte[] MacAddress { get; set; }

    /// <summary>
    /// Hyphen-separated hex, e.g. 00-00-00-00-00-00 when no MAC is set.
    /// </summary>
    public string MacAddressS => BitConverter.ToString(MacAddress ?? new byte[6]);
    
    public ushort PortMsop { get; set; }
    public ushort PortDifop { get; set; }

    public bool IsRotate { get; set; }
    public ushort EchoMode { get; set; }

    public bool IsValid { get; private set; }

    /// <summary>
    /// Any read past the end of data, or any other exception, sets IsValid to false; data needs at
    /// least 42 bytes.
    /// </summary>
    public void Parse(byte[] data)
    {
        try
        {
            var availableSpeeds = new ushort[]
            {
                30,
                60,
                90,
                120,
                150
            };
            
            var rotateSpeed = new byte[] {data[0], data[1]};
            // The raw speed is divided by 20 and rounded: 1200 gives 60, and 1205 gives 60.25,
            // rounded to 60. A value outside 30–150 in steps of 30 makes the report invalid and
            // leaves the other properties as they were.
            RotateSpeed = (ushort)Math.Round(BinaryPrimitives.ReadUInt16BigEndian(rotateSpeed) / 20.0f);
            if (!availableSpeeds.Contains(RotateSpeed))
            {
                IsValid = false;
                return;
            }
            
            RemoteIP = $"{data[2]}.{data[3]}.{data[4]}.{data[5]}";
            LocalIP = $"{data[6]}.{data[7]}.{data[8]}.{data[9]}";
            
            MacAddress = [data[10], data[11], data[12], data[13], data[14], data[15]];

            var portMsop = new byte[] { data[16], data[17]};
            PortMsop = BinaryPrimitives.ReadUInt16BigEndian(portMsop);
            
            var portDifop = new byte[] { data[18], data[19]};
            PortDifop = BinaryPrimitives.ReadUInt16BigEndian(portDifop);
            
            var angleView = new byte[] { data[40], data[41]};
            // IsRotate is true when the 16-bit value at bytes 40–41 is 0.
            IsRotate = BinaryPrimitives.ReadUInt16BigEndian(angleView) == 0;
            
            IsValid = true;
        }
        catch
        {
            IsValid = false;
        }
    }
}
