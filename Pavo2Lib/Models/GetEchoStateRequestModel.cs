namespace Pavo2Lib.Models;

using Pavo2Lib.Sdk;

/// <summary>
/// Запрос состояния дополнительных эхо
/// </summary>
public class GetEchoStateRequestModel : BasePacketModel
{
    /// <summary>
    /// Создание обьекта запроса
    /// </summary>
    public GetEchoStateRequestModel()
    {
        // The echo flag entry, with the get marker placed at the command index.
        Data = Pavo2Lib.Sdk.Sdk.DataFlags[(int)Function.Echo];
        Data[Pavo2Lib.Sdk.Sdk.CmdSetGetIndex] = Pavo2Lib.Sdk.Sdk.CmdGet;
    }
}
