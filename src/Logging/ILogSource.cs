/*
 * Contract for an object that publishes timestamped, leveled log entries through a single event.
 */
namespace BRARETEC.Logging
{
    public interface ILogSource
    {
        event LogDelegate Log;
    }
}
