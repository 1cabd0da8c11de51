// Stand-in for the host program's serial connection (namespace Aurora.Api.Devices). It hands on
// to System.IO.Ports; the port name is the PortNum put into the format held by the environment
// variable AURORA_SERIAL_PORT_FORMAT (COM{0} when unset).
using System;
using System.IO;
using System.IO.Ports;

namespace Aurora.Api.Devices
{
    public class SerialConnConfig
    {
        public int PortNum { get; set; }
    }

    public class SerialConn
    {
        private SerialPort _port;
        private bool _ioError;

        protected Logger Log { get; }

        public SerialConn(string deviceId, bool isSimul)
        {
            Log = new Logger(deviceId);
        }

        public int Open(SerialConnConfig config)
        {
            string format = Environment.GetEnvironmentVariable("AURORA_SERIAL_PORT_FORMAT") ?? "COM{0}";
            try
            {
                _port = new SerialPort(string.Format(format, config.PortNum)) { NewLine = "\r\n", ReadTimeout = 1000, WriteTimeout = 1000 };
                _port.Open();
                _ioError = false;
                return 0;
            }
            catch (Exception ex)
            {
                Log.FuncE(ex.Message, "Open");
                return -1;
            }
        }

        public int Close()
        {
            try
            {
                _port?.Close();
                return 0;
            }
            catch (Exception ex)
            {
                Log.FuncE(ex.Message, "Close");
                return -1;
            }
        }

        public bool IsPortOpen()
        {
            return _port != null && _port.IsOpen;
        }

        public bool IsConnected()
        {
            return IsPortOpen() && !_ioError;
        }

        public bool Write(string text)
        {
            return Run(() => { _port.Write(text); return text; }, "Write") != null;
        }

        public string WriteAndReadLine(string text)
        {
            return Run(() => { _port.Write(text); return _port.ReadLine(); }, "WriteAndReadLine");
        }

        public string ReadLine()
        {
            return Run(() => _port.ReadLine(), "ReadLine");
        }

        private string Run(Func<string> io, string func)
        {
            if (!IsPortOpen())
                return null;
            try
            {
                return io();
            }
            catch (TimeoutException ex)
            {
                Log.FuncE(ex.Message, func);
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
            {
                _ioError = true;
                Log.FuncE(ex.Message, func);
            }
            return null;
        }
    }
}
