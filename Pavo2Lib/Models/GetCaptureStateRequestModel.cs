namespace Pavo2Lib.Models;

using Pavo2Lib.Sdk;

/// <summary>
/// Запрос состояния захвата
/// </summary>
public class GetCaptureStateRequestModel : BasePacketModel
{
    /// <summary>
    /// Создание обьекта запроса состояния захвата
    /// </summary>
    public GetCaptureStateRequestModel()
    {
        // The capture-state flag entry, with the get marker placed at the command index.
        Data = Pavo2Lib.Sdk.Sdk.DataFlags[(int)Function.Capture];
        Data[Pavo2Lib.Sdk.Sdk.CmdSetGetIndex] = Pavo2Lib.Sdk.Sdk.CmdGet; //Get
    }
}
