using Aurora.Api;

namespace AuroraPowerMeter
{
    /// <summary>
    /// Device config of a power meter; its ConnConfig holds the SerialConnConfig of the meter's port.
    /// </summary>
    public class PowerMeterConfig : DeviceConfig
    {
    }
}
