namespace Pavo2Lib.Models;

using Pavo2Lib.Sdk;

/// <summary>
/// Запрос получения порта устройства
/// </summary>
public class GetPortRequestModel : BasePacketModel
{
    /// <summary>
    /// Создание обьекта запроса
    /// </summary>
    public GetPortRequestModel()
    {
        // The port flag entry, with the get marker placed at the command index.
        Data = Pavo2Lib.Sdk.Sdk.DataFlags[(int)Function.Port];
        Data[Pavo2Lib.Sdk.Sdk.CmdSetGetIndex] = Pavo2Lib.Sdk.Sdk.CmdGet;
    }
}
