namespace Pavo2Lib.Models;

using Pavo2Lib.Sdk;

/// <summary>
/// Запрос состояния состояния на улице или в помещении
/// </summary>
public class GetOutdoorStrengthenStateRequestModel : BasePacketModel
{
    /// <summary>
    /// Создание обьекта запроса
    /// </summary>
    public GetOutdoorStrengthenStateRequestModel()
    {
        // The outdoor-mode flag entry, with the get marker placed at the command index.
        Data = Pavo2Lib.Sdk.Sdk.DataFlags[(int)Function.OutdoorStrengthen];
        Data[Pavo2Lib.Sdk.Sdk.CmdSetGetIndex] = Pavo2Lib.Sdk.Sdk.CmdGet;
    }
}
