namespace XTL302Lib.Enums
{
    public enum Function : int
    {
        /// <summary>
        /// Members without a value count up from 0, so SetMeasurementParameter is 5.
        /// </summary>
        SendCommand, // 发送控制命令
        GetVersionOrHeartbeat, // 获取版本号信息
        GetIpOrMeasure1State, // 读取/设置IP地址
        SetIp, // 配置IP地址
        GetMeasurementParameterOrMeasure2State, // 读取/设置测量参数
        SetMeasurementParameter, // 设置测量参数
        Identification = 0x10, // 认证
        Authentication = 0x11, // 读写授权
        WriteBoot = 0x12, // 写应用程序
        /// <summary>
        /// By implicit increment, SetParameter is 0x21 and SetSN 0x27.
        /// </summary>
        ReadParameter = 0x20, // 读参数
        SetParameter, // 写参数
        GetCalculateData = 0x24, // 读校准参数
        SetCalculateData, // 写校准参数
        GetSN = 0x26, // 读产品序列号
        SetSN, // 写产品序列号
    }
}
