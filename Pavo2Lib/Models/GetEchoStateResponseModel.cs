using System;
using System.Buffers.Binary;
using System.Linq;

using Pavo2Lib.Sdk;

namespace Pavo2Lib.Models;

/// <summary>
/// Модель ответа запроса состояния дополнительнывх эхо
/// </summary>
public class GetEchoStateResponseModel : BasePacketModel
{
    /// <summary>
    /// Включено ли дополнительное эхо
    /// </summary>
    public bool EnabledEcho { get; set; }

    /// <inheritdoc/>
    public override Boolean IsValidData
    {
        get
        {
            if (Data == null || Data.Length < 4) return false;
            // The reply is matched on its four leading bytes only.
            return Data.Take(4).SequenceEqual(Pavo2Lib.Sdk.Sdk.DataFlags[(int)Function.Echo]);
        }
    }

    /// <inheritdoc/>
    public override void ProcessData()
    {
        // Replies shorter than eight bytes leave the state unchanged.
        if (Data == null || Data.Any() == false || Data.Length < 8) return;
        // Only a positive value counts as enabled.
        EnabledEcho = BinaryPrimitives.ReadInt32BigEndian(Data.Skip(4).Take(4).ToArray()) > 0;
    }
}
