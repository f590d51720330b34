namespace Pavo2Lib.Models;

using Pavo2Lib.Sdk;

/// <summary>
/// Запрос состояния расчета интенсивности
/// </summary>
public class GetIntensityStateRequestModel : BasePacketModel
{
    /// <summary>
    /// Создание обьекта запроса состояния расчета интенсивности
    /// </summary>
    public GetIntensityStateRequestModel()
    {
        // The intensity flag entry, with the get marker placed at the command index.
        Data = Pavo2Lib.Sdk.Sdk.DataFlags[(int)Function.Intensity];
        Data[Pavo2Lib.Sdk.Sdk.CmdSetGetIndex] = Pavo2Lib.Sdk.Sdk.CmdGet;
    }
}
