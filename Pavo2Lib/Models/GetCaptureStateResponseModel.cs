/*
 * Parses the reply to a capture-state request, accepted when its first four bytes equal the
 * capture data flag. Bytes 4–7 hold a big-endian 32-bit state.
 */
using System;
using System.Buffers.Binary;
using System.Linq;

using Pavo2Lib.Sdk;

namespace Pavo2Lib.Models;

/// <summary>
/// Модель ответа запроса состояния захвата
/// </summary>
public class GetCaptureStateResponseModel : BasePacketModel
{
    /// <summary>
    /// Векдлюченно ли состояние захвата
    /// </summary>
    public bool IsCaptured { get; set; }

    /// <inheritdoc/>
    public override bool IsValidData
    {
        get
        {
            if (Data == null || Data.Length < 4) return false;
            return Data.Take(4).SequenceEqual(Pavo2Lib.Sdk.Sdk.DataFlags[(int)Function.Capture]);
        }
    }

    /// <inheritdoc/>
    public override void ProcessData()
    {
        if (Data == null || Data.Any() == false || Data.Length < 8) return;
        // Any positive value means capturing, and zero or a negative value reads as off.
        IsCaptured = BinaryPrimitives.ReadInt32BigEndian(Data.Skip(4).Take(4).ToArray()) > 0;
    }
}
