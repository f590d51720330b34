namespace ILSF13Lib.Sdk
{
    /// <summary>
    /// Frame markers and two-byte command codes. Responses reuse a code with 0x10 added to the
    /// first byte. readonly fixes only the array reference, so callers must never write into these
    /// arrays; every packet reads them directly.
    /// </summary>
    public static class Sdk
    {
        /// <summary>
        /// Header
        /// </summary>
        public static readonly byte[] Header = { 0xAA, 0x88, 0x88, 0xAA };

        /// <summary>
        /// Tail
        /// </summary>
        public static readonly byte[] Tail = { 0x88, 0xAA, 0xAA, 0x88 };

        /// <summary>
        /// SetProtocolTypeCommand
        /// </summary>
        public static readonly byte[] SetProtocolTypeCommand = { 0xA1, 0x01 };

        /// <summary>
        /// ExchangeModeCommand
        /// </summary>
        public static readonly byte[] SetExchangeModeCommand = { 0xA1, 0x02 };

        /// <summary>
        /// SetRotateSpeedCommand
        /// </summary>
        public static readonly byte[] SetRotateSpeedCommand = { 0xA1, 0x03 };

        /// <summary>
        /// SetAngleRangeCommand
        /// </summary>
        public static readonly byte[] SetAngleRangeCommand = { 0xA1, 0x04 };

        /// <summary>
        /// SetIPCommand
        /// </summary>
        public static readonly byte[] SetIPCommand = { 0xA3, 0x01 };

        /// <summary>
        /// SetPortCommand
        /// </summary>
        public static readonly byte[] SetPortCommand = { 0xA3, 0x02 };

        /// <summary>
        /// GetScannerConfigCommand
        /// </summary>
        public static readonly byte[] GetScannerConfigCommand = { 0xA2, 0x00 };

        /// <summary>
        /// GetNetworkConfigCommand
        /// </summary>
        public static readonly byte[] GetNetworkConfigCommand = { 0xA4, 0x00 };

        /// <summary>
        /// GetFrameCommand
        /// </summary>
        public static readonly byte[] GetFrameCommand = { 0xC5, 0x01 };
    }
}
