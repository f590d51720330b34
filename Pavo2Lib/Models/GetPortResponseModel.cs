/*
 * Parses the reply to a port request. After the four-byte port data flag comes a big-endian 32-bit
 * value.
 */
using System;
using System.Buffers.Binary;
using System.Linq;

using Pavo2Lib.Sdk;

namespace Pavo2Lib.Models;

/// <summary>
/// Модель ответа запроса порта сканера
/// </summary>
public class GetPortResponseModel : BasePacketModel
{
    /// <summary>
    /// Порт
    /// </summary>
    public UInt16 Port { get; set; }

    /// <inheritdoc/>
    public override bool IsValidData
    {
        get
        {
            if (Data == null || Data.Length < 4) return false;
            return Data.Take(4).SequenceEqual(Pavo2Lib.Sdk.Sdk.DataFlags[(int)Function.Port]);
        }
    }

    /// <inheritdoc/>
    public override void ProcessData()
    {
        if (Data == null || Data.Any() == false || Data.Length < 8) return;
        // The cast keeps only the low 16 bits, so 2368 stays 2368, while 70000 would become 4464.
        Port = (UInt16)BinaryPrimitives.ReadInt32BigEndian(Data.Skip(4).Take(4).ToArray());
    }
}
