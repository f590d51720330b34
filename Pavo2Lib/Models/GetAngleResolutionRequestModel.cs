namespace Pavo2Lib.Models;

using Pavo2Lib.Sdk;

/// <summary>
/// Запрос о разрешении сканирования
/// </summary>
public class GetAngleResolutionRequestModel : BasePacketModel
{
    /// <summary>
    /// Создание обьекта запроса
    /// </summary>
    public GetAngleResolutionRequestModel()
    {
        // The request starts from the flag-table entry for angle resolution, with the get marker
        // written at the command index.
        Data = Pavo2Lib.Sdk.Sdk.DataFlags[(int)Function.AngleResolution];
        Data[Pavo2Lib.Sdk.Sdk.CmdSetGetIndex] = Pavo2Lib.Sdk.Sdk.CmdGet;
    }
}
