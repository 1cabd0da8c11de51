/*
 * Drives one kind of power meter over the serial link inherited from SerialConn, as one of the
 * IPowerMeter implementations. Commands are text lines. Send appends CR LF and writes without
 * reading a reply. SendAndRepely writes, reads one line and trims it, returning null when nothing
 * came back. Connect stores the config so that Reconnect can reopen the same port, so Connect must
 * run before Reconnect. PowerMeter reaches this class through Connect, Disconnect, Reconnect,
 * IsConnected, Measure, SetZero and WaveLengthCorrection.
 */
using System;
using System.Globalization;
using System.Text;

namespace AuroraPowerMeter.Coherent
{
    public class PowerMeterPowerMax : Aurora.Api.Devices.SerialConn, IPowerMeter
    {
        /// <summary>
        /// Last config passed to Connect, which Reconnect reopens with; it is null until Connect
        /// has run.
        /// </summary>
        private Aurora.Api.Devices.SerialConnConfig _connConfig;

        /// <summary>
        /// Passes the device id and simulation flag to the serial base; Open is called from
        /// Connect, not here.
        /// </summary>
        public PowerMeterPowerMax(string deviceId, bool isSimul = false) : base(deviceId, isSimul)
        {
        }

        #region System

        public const string CMD_RESET = "*RST";
        public const string CMD_IDENTIFICATION = "*IDN?";
        public const string CMD_CHECK_SYS_STATUS = "SYSTem:STATus?";
        public const string CMD_CHECK_SYS_TEMP = "SYSTem:INFormation:TEMPerature?";
        public const string CMD_RESET_SYS_SYNC = "SYSTem:SYNC";
        public const string CMD_CHECK_SYS_SYNC = "SYSTem:SYNC?";
        public const string CMD_RESTORE_SYS_FACTORY_SETTING = "SYSTem:RESTore";

        public const string CMD_SELECT_SYS_HANDSHAKING = "SYSTem:COMMunicate:HANDshaking";
        public const string CMD_CHECK_SYS_HANDSHAKING = "SYSTem:COMMunicate:HANDshaking?";

        public const string CMD_CHECK_NUM_ERROR = "SYSTem:ERRor:COUNt?";
        public const string CMD_CHECK_NEXT_ERROR = "SYSTem:ERRor:NEXT?";
        public const string CMD_CHECK_ALL_ERROR = "SYSTem:ERRor:ALL?";
        public const string CMD_CLEAR_ERROR = "SYSTem:ERRor:CLEar";


        /// <summary>
        /// Numeric codes from the meter's error queue, each enum value equal to the code itself;
        /// the trailing comments hold the matching message text.
        /// </summary>
        public enum ErrorCode
        {
            QueueOverflow = -350,   // <> -350, "Queue overflow"
            SystemError = -310,     // <> -310, "System error"
            NoError = 0,            // <>    0, "No error"
            UnrecognizedCommandQuery = 100,   // <>  100, "Unrecognized command/query"
            InvalidParameter = 101,   // <>  101, "Invalid parameter"
            DataError = 102,   // <>  102, "Data error"
        }

        #endregion

        #region Configure PowerMax Measurement Settings
        public const string CMD_SELECT_MEASUREMENT_MODE = "CONFigure:MEASure";
        public const string CMD_CHECK_MEASUREMENT_MODE = "CONFigure:MEASure?";

        public const string CMD_SET_SPEEDUP_STATE = "CONFigure:SPEedup";
        public const string CMD_CHECK_SPEEDUP_STATE = "CONFigure:SPEedup?";

        public const string CMD_SET_WAVELENGTH = "CONFigure:WAVElength";
        public const string CMD_CHECK_WAVELENGTH = "CONFigure:WAVElength?";

        public const string CMD_SET_GAIN_COMPENSATION = "CONFigure:GAIN:COMPensation";
        public const string CMD_CHECK_GAIN_COMPENSATION = "CONFigure:GAIN:COMPensation?";

        public const string CMD_SET_FACTOR = "CONFigure:GAIN:FACTor";
        public const string CMD_CHECK_FACTOR = "CONFigure:GAIN:FACTor?";

        public const string CMD_SET_ZERO = "CONFigure:ZERO";

        public const string CMD_SELECT_ACCURACY_MODE = "CONFigure:AMODe";

        public const string CMD_SELECT_PTJ_MODE = "TRIGger:PTJ:LEVel";
        public const string CMD_CHECK_PTJ_MODE = "TRIGger:PTJ:LEVel?";

        public const string CMD_SELECT_ITEM = "CONFigure:ITEMselect";

        public const string CMD_READ = "READ?";

        #endregion

        #region Device Get Info.

        public const string CMD_CHECK_SERIAL_NUM = "SYSTem:INFormation:SNUMber?";
        public const string CMD_CHECK_PART_NUM = "SYSTem:INFormation:PNUMber?";
        public const string CMD_CHECK_MODEL = "SYSTem:INFormation:MODel?";
        public const string CMD_CHECK_CAL_DATE = "SYSTem:INFormation:CDATe?";
        public const string CMD_CHECK_MANUFACTURING_DATE = "SYSTem:INFormation:MDATe?";
        public const string CMD_CHECK_TYPE = "SYSTem:INFormation:TYPE?";
        public const string CMD_CHECK_DIAMETER = "SYSTem:INFormation:DIAMeter?";
        public const string CMD_CHECK_DEFAULT_WAVELENGTH = "SYSTem:INFormation:WAVElength?";
        public const string CMD_LIST_COMMAND = "h";
        public const string CMD_CHECK_HW_DESCRIPTION = "*ind";
        public const string CMD_CHECK_FW_VERSION = "v?";
        public const string CMD_CHECK_PROTOCOL_VERSION = "vp?";
        public const string CMD_CHECK_SENSOR_FAMILY = "df?";
        public const string CMD_CHECK_MIN_RANGE = "rmi";
        public const string CMD_CHECK_MAX_RANGE = "rmx";
        public const string CMD_CHECK_BEAM_POSITION = "pos";
        public const string CMD_CHECK_THERMISTOR_ADC_VAL = "tmp";

        #endregion

        #region Streaming
        public const string CMD_ENABLE_STREAMING = "INITiate";
        public const string CMD_DISABLE_STREAMING = "ABORt";

        #endregion
        /// <summary>
        /// Returns 0 without reopening when the port is already open, otherwise the result of Open.
        /// The config is stored in both cases, so a later Reconnect uses the newest one.
        /// </summary>
        public int Connect(Aurora.Api.Devices.SerialConnConfig config)
        {
            _connConfig = config;
            if (this.IsPortOpen())
                return 0;
            else
                return Open(config);
            
        }

   
        public int Disconnect()
        {
            return Close();
        }

        /// <summary>
        /// Closes first, so the IsPortOpen check normally fails and the port is reopened with the
        /// config from the last Connect. It returns 0 without opening only when the port still
        /// counts as open after the close.
        /// </summary>
        public int Reconnect()
        {
            Disconnect();
            if (this.IsPortOpen())
                return 0;
            else
                return Open(_connConfig);
        }

        /// <summary>
        /// Sends READ? and reads one reply. Returns false when no reply came or the first field
        /// does not parse, and power is then 0.
        /// </summary>
        public bool Measure(out double power)
        {
            power = 0.0;

            string query = SendAndRepely(CMD_READ);

            if (string.IsNullOrEmpty(query))
                return false;

            // For example, a reply of 0.512,1 splits into two fields and gives power 0.512.
            var data = query.Split(',');
            if( data == null || data.Length == 0 )
                return false;
                
            // The reply is comma-separated and the power is its first field, written with a dot
            // whatever the machine's locale.
            return double.TryParse(data[0], NumberStyles.Float, CultureInfo.InvariantCulture, out power);
        }
        

        /// <summary>
        /// Only writes the zero command and reads no reply, so true means the write succeeded, not
        /// that the meter zeroed.
        /// </summary>
        public bool SetZero()
        {
            return Send(CMD_SET_ZERO);
        }

        /// <summary>
        /// Appends CR LF as the line terminator and passes Write's result straight back.
        /// </summary>
        private bool Send( string command )
        {
            string cmd = command + "\r\n";
            return this.Write(cmd);
        }

        /// <summary>
        /// The ASCII round trip turns any non-ASCII character into a question mark before the
        /// command is written. Null comes back when the read gives null or an empty string;
        /// otherwise CR, LF and spaces are trimmed from both ends.
        /// </summary>
        private string SendAndRepely(string commnad)
        {
            byte[] cmd_bytes = Encoding.ASCII.GetBytes(commnad + "\r\n");
            string newCmd = System.Text.Encoding.ASCII.GetString(cmd_bytes);
            var msg = WriteAndReadLine(newCmd);
            if (string.IsNullOrEmpty(msg))
                return null;

            return msg.Trim("\r\n ".ToCharArray());
        }

      
        /// <summary>
        /// Reset and RestoreFactorySetting only write their command; any reply is not read here.
        /// </summary>
        public bool Reset()
        {
            return Send(CMD_RESET);
        }

        public bool RestoreFactorySetting()
        {
            return Send(CMD_RESTORE_SYS_FACTORY_SETTING);
        }

        /// <summary>
        /// Returns false only when no reply came. isOk starts true and becomes false only for the
        /// exact reply T; any other text, such as F, leaves it true.
        /// </summary>
        public bool CheckSystemStatus(out bool isOk)
        {
            isOk = true;
            string msg = SendAndRepely(CMD_CHECK_SYS_STATUS);
            if (string.IsNullOrEmpty(msg))
                return false;

            if (msg.Equals("T"))
                isOk = false;

            return true;
        }

        /// <summary>
        /// int.TryParse also returns false for the null that SendAndRepely gives when no reply
        /// comes, so count is 0 in both failure cases.
        /// </summary>
        public bool CheckErrorCount( out int count )
        {
            count = 0;
            return int.TryParse(SendAndRepely(CMD_CHECK_NUM_ERROR), out count);
        }

        public bool ClearError()
        {
            return Send(CMD_CLEAR_ERROR);
        }

        /// <summary>
        /// Sends, for example, CONFigure:WAVElength 355 with a space before the number. Like Send,
        /// it reads no reply.
        /// </summary>
        public bool WaveLengthCorrection(int nLength)
        {
            return Send($"{CMD_SET_WAVELENGTH} {nLength}");
        }

        /// <summary>
        /// Explicit interface member that forwards to the inherited IsConnected; PowerMeter uses
        /// the result to set its communication-error flag.
        /// </summary>
        bool IPowerMeter.IsConnected()
        {
            return IsConnected();
        }
    }
}
