/*
 * Parses the reply to an angle-range request. The first four bytes must equal the range data flag.
 * The next four hold the start and end angles as big-endian signed 16-bit values in hundredths of
 * a degree.
 */
using System;
using System.Buffers.Binary;
using System.Linq;

using Pavo2Lib.Sdk;

namespace Pavo2Lib.Models;

/// <summary>
/// Модель ответа на запрос диапазона обзора
/// </summary>
public class GetAngleRangeResponseModel : BasePacketModel
{
    /// <summary>
    /// Начальный угол
    /// </summary>
    public double StartAngle { get; set; }

    /// <summary>
    /// Конечный угол
    /// </summary>
    public double EndAngle { get; set; }

    /// <inheritdoc/>
    public override Boolean IsValidData
    {
        get
        {
            if (Data == null || Data.Length < 4) return false;
            return Data.Take(4).SequenceEqual(Pavo2Lib.Sdk.Sdk.DataFlags[(int)Function.AngleRange]);
        }
    }

    /// <inheritdoc/>
    public override void ProcessData()
    {
        // Data shorter than 8 bytes leaves both angles unchanged. Example: bytes 0x0F 0xA0 give
        // 4000, which is 40.0 degrees.
        if (Data == null || Data.Any() == false || Data.Length < 8) return;
        StartAngle = BinaryPrimitives.ReadInt16BigEndian(Data.Skip(4).Take(2).ToArray()) / 100.0;
        EndAngle = BinaryPrimitives.ReadInt16BigEndian(Data.Skip(6).Take(2).ToArray()) / 100.0;
    }
}
