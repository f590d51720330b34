/*
 * Named server contract with a started flag and events for errors and received data.
 */
namespace Contracts
{
    public interface IServer
    {
        string Name { get; set; }

        bool IsStarted { get; }

        event Events.ErrorRaisedEventHandler ErrorRaised;

        event Events.DataReceivedEventHandler DataReceived;
    }
}
