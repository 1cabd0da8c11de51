/*
 * Lists the power meter kinds and the operations a meter driver exposes: serial connection
 * control, zeroing, wavelength correction and power readings.
 */
using Aurora.Api.Devices;

namespace AuroraPowerMeter
{
    public enum ePowerMeter
    {
        PowerMax,
        Gentec
    }

    public interface IPowerMeter
    {
        bool Measure(out double power);
        bool SetZero();
        int Connect(SerialConnConfig config);
        int Disconnect();
        bool IsConnected();
        int Reconnect();
        bool WaveLengthCorrection(int nLength);
    }
}
