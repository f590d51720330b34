/*
 * Parses the reply to an angle-resolution request. Bytes 0–3 must equal its data flag, and bytes
 * 4–7 hold a big-endian 32-bit value in hundredths of a degree.
 */
using System;
using System.Buffers.Binary;
using System.Linq;

using Pavo2Lib.Sdk;

namespace Pavo2Lib.Models;

/// <summary>
/// Модель ответа запроса разрешения сканирования
/// </summary>
public class GetAngleResolutionResponseModel : BasePacketModel
{
    /// <summary>
    /// Разрешение сканирования
    /// </summary>
    public double AngleResolution { get; set; }

    /// <inheritdoc/>
    public override Boolean IsValidData
    {
        get
        {
            if (Data == null || Data.Length < 4) return false;

            return Data.Take(4).SequenceEqual(Pavo2Lib.Sdk.Sdk.DataFlags[(int)Function.AngleResolution]);
        }
    }

    /// <inheritdoc/>
    public override void ProcessData()
    {
        if (Data == null || Data.Any() == false || Data.Length < 8) return;
        // A raw value of 8 gives 0.08. Data under 8 bytes leaves the property unchanged.
        AngleResolution = BinaryPrimitives.ReadInt32BigEndian(Data.Skip(4).Take(4).ToArray()) / 100.0;
    }
}
