/*
 * Exposes an event that carries a bool status when a sensor's status changes.
 */
namespace Contracts
{
    public interface ISensor
    {
        event Events.SensorStatusChangedEventHandler SensorStatusChanged;
    }
}
