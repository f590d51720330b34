/*
 * Delegate types for the error, network-data and bool sensor-status events that IClient, IServer
 * and ISensor declare.
 */
namespace Contracts
{
    public static class Events
    {
        #region Nested
        public delegate void ErrorRaisedEventHandler(object sender, ErrorRaisedEventArgs e);

        public delegate void DataReceivedEventHandler(object sender, NetworkDataReceivedEventArgs e);

        public delegate void SensorStatusChangedEventHandler(object sender, bool status);
        #endregion
    }
}
