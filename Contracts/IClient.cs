/*
 * Named client contract: connect, set or read action parameters, start and stop the action, then
 * disconnect. Each step reports success as a bool, and errors and received data come through
 * events.
 */
namespace Contracts
{
    public interface IClient
    {
        string Name { get; set; }

        bool IsConnected { get; }

        bool IsStarted { get; }

        event Events.ErrorRaisedEventHandler ErrorRaised;

        event Events.DataReceivedEventHandler DataReceived;

        bool Connect();

        bool SetActionParameters(params object[] args);

        bool GetActionParameters(ref object[] args);

        bool StartAction();

        bool StopAction();

        bool Disconnect();

    }
}
