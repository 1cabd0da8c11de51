/*
 * Holds the event id that the view model subscribes to for measurement results.
 */
namespace AuroraPowerMeter
{
    public class PowerMeterEvent
    {
        public const string EVENT_ID_MEASURE_RESULT = "EVENT_ID_MEASURE_RESULT";
    }
}
