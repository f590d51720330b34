using System;

namespace Pavo2Lib.Sdk
{
    /// <summary>
    /// Библиотека для взаимодействия со сканером Pavo2
    /// </summary>
    public static class Sdk
    {
        /// <summary>
        /// Header - Заголовок кадра, 8 байт, фиксированное значение
        /// </summary>
        public static readonly byte[] Header = { 0xff, 0x53, 0x4d, 0x49, 0x4e, 0x49, 0x43, 0x53 };

        /// <summary>
        /// Protocol Version - Версия протокола, 4 байта, фиксированное значение
        /// </summary>
        public static readonly byte[] ProtocolVersion = { 0x01, 0x00, 0x00, 0x00 };

        /// <summary>
        /// dataFlag - Флаг данных, 4 байта
        /// </summary>
        public static readonly byte[][] DataFlags =
        {
            new byte[] { 0xeb, 0x90, 0x00, 0xa0 },
            new byte[] { 0xeb, 0x90, 0x00, 0xa1 },
            new byte[] { 0xeb, 0x90, 0x00, 0xa2 },
            new byte[] { 0xeb, 0x90, 0x00, 0xa3 },
            new byte[] { 0xeb, 0x90, 0x00, 0xa4 },
            new byte[] { 0xeb, 0x90, 0x00, 0xa5 },
            new byte[] { 0xeb, 0x90, 0x00, 0xa6 },
            new byte[] { 0xeb, 0x90, 0x00, 0xa7 },
            new byte[] { 0xeb, 0x90, 0x00, 0xa8 },
            new byte[] { 0xeb, 0x90, 0x00, 0xa9 },
            new byte[] { 0xeb, 0x90, 0x00, 0xaa },
            new byte[] { 0xeb, 0x90, 0x00, 0xab },
            new byte[] { 0xeb, 0x90, 0x00, 0xac },
            new byte[] { 0xeb, 0x90, 0x00, 0xae },
            new byte[] { 0xeb, 0x90, 0x00, 0xe0 },
            new byte[] { 0xeb, 0x90, 0x00, 0xe1 },
            new byte[] { 0xeb, 0x90, 0x00, 0xe2 },
            new byte[] { 0xeb, 0x90, 0x00, 0xe3 },
            new byte[] { 0xeb, 0x90, 0x00, 0xb0 },
            new byte[] { 0xeb, 0x90, 0x00, 0xaf },
            new byte[] { 0xeb, 0x90, 0x00, 0xb3 },
            new byte[] { 0xeb, 0x90, 0x00, 0xb2 },
            new byte[] { 0xeb, 0x90, 0x00, 0xb1 },
            new byte[] { 0xeb, 0x90, 0xc0, 0x00 },
        };

        /// <summary>
        /// message tail - Хвост, 4 байта, фиксированное значение
        /// </summary>
        public static readonly byte[] MessageTail = { 0xfe, 0xfe, 0xfe, 0xfe };

        /// <summary>
        /// sets flag in packet
        /// </summary>
        public static readonly byte CmdSet = 0xa0;

        /// <summary>
        /// gets flag in packet
        /// </summary>
        public static readonly byte CmdGet = 0xb0;

        /// <summary>
        /// index of Set or Get flag
        /// </summary>
        public static readonly Int32 CmdSetGetIndex = 2;
    }
}
