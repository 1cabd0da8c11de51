/*
 * Starts a python3 process that runs meter.py from the test output folder, passing it the meter
 * kind, a link path and the readings, and stops it on Dispose. The static constructor points
 * AURORA_SERIAL_PORT_FORMAT at a shared temporary folder. As a result, SerialConn.Open with
 * PortNum 11 opens port11 in that folder, the same path given to the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace AuroraPowerMeter.Tests
{
    /// <summary>
    /// Runs stubs/meter.py with its link in a temporary folder that the serial port name setting
    /// points at.
    /// </summary>
    public sealed class MeterStandIn : IDisposable
    {
        /// <summary>
        /// The folder is created once, by the field initializer, which runs before the static
        /// constructor uses it.
        /// </summary>
        private static readonly string Folder = Directory.CreateTempSubdirectory("meter").FullName;
        private readonly Process _process;

        static MeterStandIn()
        {
            // This is a process-wide setting; SerialConn.Open fills "port{0}" with PortNum through
            // string.Format.
            Environment.SetEnvironmentVariable("AURORA_SERIAL_PORT_FORMAT", Path.Combine(Folder, "port{0}"));
        }

        public MeterStandIn(string kind, int portNum, params string[] watts)
        {
            string link = Path.Combine(Folder, $"port{portNum}");
            var start = new ProcessStartInfo("python3") { ArgumentList = { Path.Combine(AppContext.BaseDirectory, "meter.py"), kind, link } };
            foreach (string watt in watts)
                start.ArgumentList.Add(watt);
            _process = Process.Start(start);
            // Waits up to 100 × 50 ms, about 5 s, for the process to create the link. If the link
            // never appears, the constructor still returns, and the test's Connect or Activate
            // then fails.
            for (int i = 0; i < 100 && !File.Exists(link); i++)
                Thread.Sleep(50);
        }

        [DllImport("libc", EntryPoint = "kill")]
        private static extern int Kill(int pid, int signal);

        public void Dispose()
        {
            Kill(_process.Id, 15);
            _process.WaitForExit();
        }
    }
}
