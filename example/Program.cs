using Aurora.Api;
using Aurora.Api.Devices;
using System;

namespace AuroraPowerMeter.Example
{
    /// <summary>
    /// Does the host's part: creates the power meter, activates it and calls it.
    /// Usage: KIND PORTNUM, or KIND simul WATTS... with the host's simulation setting on.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            bool simul = args[1] == "simul";
            Device.Simulation = simul;
            var meter = new PowerMeter("PowerMeter1", Enum.Parse<ePowerMeter>(args[0]));
            var config = new PowerMeterConfig();
            if (!simul)
                config.ConnConfig = new SerialConnConfig { PortNum = int.Parse(args[1]) };

            Console.WriteLine($"Activate: {meter.Activate(config)}");
            for (int i = 0; i < 3; i++)
            {
                if (simul && i + 2 < args.Length)
                    meter.SimSetActualPowerWatt(double.Parse(args[i + 2]));
                meter.Update();
                Console.WriteLine($"MeasureResult: {meter.MeasureResult}");
            }
            Console.WriteLine($"SetZero: {meter.SetZero()}");
            Console.WriteLine($"Measure: {meter.Measure(out double power)}, {power}");
            Console.WriteLine($"WaveLengthCorrection(355): {meter.WaveLengthCorrection(355)}");
            Console.WriteLine($"Deactivate: {meter.Deactivate()}");
        }
    }
}
