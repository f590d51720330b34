/*
 * Carries a received payload to DataReceived subscribers: Data holds the object, DataType tells
 * how to read it and Tag holds any extra information. The parameterless constructor gives an empty
 * byte array typed dtBUFFER, and the clients and server shown here report byte arrays as dtBUFFER.
 */
namespace Contracts
{
    /// <summary>
    /// Параметры, передаваемые при генерации события NetworkDataReceivedEventArgs
    /// </summary>
    public class NetworkDataReceivedEventArgs
    {
        public enum DataTypeEnum
        {
            dtBUFFER,
            dtIMAGE,
            dtSTRING,
            dtANY
        }
        public DataTypeEnum DataType { get; set; }

        public NetworkDataReceivedEventArgs()
        {
            DataType = DataTypeEnum.dtBUFFER;
            Data = new byte[0];
        }
        public NetworkDataReceivedEventArgs(DataTypeEnum datatype, object data)
        {
            DataType = datatype;
            Data = data;
        }
        public object Data { get; set; }

        /// <summary>
        /// произвольная информация, связанная с данными
        /// </summary>
        public object Tag { get; set; }

    }
}
