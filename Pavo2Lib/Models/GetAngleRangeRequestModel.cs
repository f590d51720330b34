namespace Pavo2Lib.Models;

using Pavo2Lib.Sdk;

/// <summary>
/// Запрос диапазона обзора
/// </summary>
public class GetAngleRangeRequestModel : BasePacketModel
{
    /// <summary>
    /// Создание обьекта запроса
    /// </summary>
    public GetAngleRangeRequestModel()
    {
        // The request starts from the flag-table entry for angle range. The reply is recognised by
        // the same four leading bytes.
        Data = Pavo2Lib.Sdk.Sdk.DataFlags[(int)Function.AngleRange];
        // This sets the get marker at the command index.
        Data[Pavo2Lib.Sdk.Sdk.CmdSetGetIndex] = Pavo2Lib.Sdk.Sdk.CmdGet;
    }
}
