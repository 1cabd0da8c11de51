/*
 * Drives a second kind of power meter over the inherited serial link, behind the same IPowerMeter
 * calls as the other meter class. Each command is a short asterisk-prefixed text, some with a
 * number formatted into it. Commands are written through WriteAndReadLine with no terminator added
 * here. Most calls succeed only when the trimmed first reply line is exactly ACK. Measure then
 * reads a second line holding the value, while ResetDevice expects an empty line instead. Connect
 * stores the config that Reconnect reuses, so Connect must come first.
 */
using System;
using System.Globalization;

namespace AuroraPowerMeter.Gentec
{
    public class PowerMeterGT : Aurora.Api.Devices.SerialConn, IPowerMeter
    {
        #region COMMAND
        public const string CMD_ATTENUATOR_ON = "*ATT";
        public const string CMD_ATTENUATOR_OFF = "*ATF";
        public const string CMD_ENDCAUMODE = "*CSU";
        public const string CMD_RETURNSINGLEMEASUREMENT = "*CVU";
        public const string CMD_ANTICIPATION_ON = "*ANT";
        public const string CMD_ANTICIPATION_OFF = "*ANF";
        public const string CMD_POWERCORRECTION_ON = "*CFT";
        public const string CMD_POWERCORRECTION_OFF = "*CFF";
        public const string CMD_ENERGYMODE_ON = "*CMW";
        public const string CMD_ENERGYMODE_OFF = "*CMX";
        public const string CMD_SENDDATAPOINT = "*CAU";
        public const string CMD_RESETDEVICE = "*RST";
        public const string CMD_SETZEROOFFSET = "*SOU";
        public const string CMD_PHYSICALSCALEDOWN = "*SHI";
        public const string CMD_PHYSICALSCALEUP = "*SLO";
        public const string CMD_AUTOSCALEMODEON = "*FAS";
        /// <summary>
        /// D5 pads to five digits, so 355 becomes *PWC00355; a number with more digits is written
        /// in full.
        /// </summary>
        public const string CMD_WAVELENGTHCORRECTION = "*PWC{0:D5}";
        /// <summary>
        /// Scientific form with a two-digit exponent: 0.5 becomes *TLC5.00E-01.
        /// </summary>
        public const string CMD_MODIFYTRIGGERLEVEL = "*TLC{0:0.00E+00}";
        /// <summary>
        /// This pattern allows a one-digit exponent: 2.0 becomes *MUL2.00E+0.
        /// </summary>
        public const string CMD_MODIFYMULTIFACTOR = "*MUL{0:0.00E+0}";
        /// <summary>
        /// Scientific form with a two-digit exponent: an offset of 5 becomes *OFF5.00E+00.
        /// </summary>
        public const string CMD_MODIFYOFFSET = "*OFF{0:0.00E+00}";

        /// <summary>
        /// Exact text that acknowledging replies must equal after trimming; the comparison is
        /// case-sensitive.
        /// </summary>
        public const string REPLY_ACK = "ACK";


        #endregion

        public PowerMeterGT(string deviceId, bool isSimul) : base(deviceId, isSimul)
        {
        }
        /// <summary>
        /// Last config passed to Connect, which Reconnect reopens with; it is null until Connect
        /// has run.
        /// </summary>
        private Aurora.Api.Devices.SerialConnConfig _connConfig;
        /// <summary>
        /// Returns 0 without reopening when the port is already open, otherwise the result of Open.
        /// The config is stored in both cases.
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
        /// Closes first, so the port is normally reopened with the config from the last Connect.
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
        /// Two-step exchange: *CVU must be answered by ACK, and a second ReadLine then holds the
        /// value. That second line is not trimmed, but NumberStyles.Float allows leading and
        /// trailing whitespace, including CR and LF.
        /// </summary>
        public bool Measure( out double power )
        {
            power = 0.0;
            string msg = SendAndRepely(CMD_RETURNSINGLEMEASUREMENT);
            if (msg == null)
                return false;

            if( msg != REPLY_ACK )
                return false;

            msg = ReadLine();
            if (string.IsNullOrEmpty(msg))
                return false;

            try
            {
                // decimal.Parse with NumberStyles.Float accepts exponent notation such as
                // "1.23E-03". The meter writes a dot whatever the machine's locale.
                decimal value = decimal.Parse(msg, NumberStyles.Float, CultureInfo.InvariantCulture);
                // Parsing into a decimal and converting gives the double. A value beyond decimal's
                // range throws OverflowException, which is caught below with the other parse
                // failures.
                power = decimal.ToDouble(value);
                return true;
            }
            catch (Exception ex)
            {
                // Any parse exception is logged and turned into a false return, with power left at
                // 0.
                Log.FuncE(ex.Message, "Measure");
            }
            return false;
        }

        /// <summary>
        /// Success here needs the ACK reply, not just a written command.
        /// </summary>
        public bool SetZero()
        {
            string msg = SendAndRepely(CMD_SETZEROOFFSET);
            if (msg == null)
                return false;

            if (msg != REPLY_ACK)
                return false;

            return true;
        }

        /// <summary>
        /// Writes the command unchanged. Returns null when the reply is null or empty; otherwise
        /// CR, LF and spaces are trimmed from both ends, so ACK followed by a line ending compares
        /// equal to REPLY_ACK.
        /// </summary>
        private string SendAndRepely( string commnad )
        {
            var msg = WriteAndReadLine(commnad);
            if (string.IsNullOrEmpty(msg))
                return null;
            
            return msg.Trim("\r\n ".ToCharArray());
        }

        /// <summary>
        /// One method covers both states by choosing between two commands. The anticipation,
        /// power-correction and energy-mode methods use the same on/off pattern.
        /// </summary>
        public bool AttenuatorOn(bool bOn)
        {
            string cmd = bOn ? CMD_ATTENUATOR_ON : CMD_ATTENUATOR_OFF;
            string msg = SendAndRepely(cmd);
            if (msg == null)
                return false;

            if (msg != REPLY_ACK)
                return false;
            return true;
        }

        /// <summary>
        /// Returns true only on ACK; no further line is read after it.
        /// </summary>
        public bool SendDataPoint()
        {
            string msg = SendAndRepely(CMD_SENDDATAPOINT);
            if (msg == null)
                return false;

            if (msg != REPLY_ACK)
                return false;
            return true;
        }

        public bool EndCAUMode()
        {
            string msg = SendAndRepely(CMD_ENDCAUMODE);
            if (msg == null)
                return false;

            if (msg != REPLY_ACK)
                return false;
            return true;
        }
        public bool AnticipationOn(bool bOn )
        {
            string cmd = bOn ? CMD_ANTICIPATION_ON : CMD_ANTICIPATION_OFF;
            string msg = SendAndRepely(cmd);
            if (msg == null)
                return false;

            if (msg != REPLY_ACK)
                return false;
            return true;
        }

        public bool PowerCorrectionOn(bool bOn)
        {
            string cmd = bOn ? CMD_POWERCORRECTION_ON : CMD_POWERCORRECTION_OFF;

            string msg = SendAndRepely(cmd);
            if (msg == null)
                return false;

            if (msg != REPLY_ACK)
                return false;
            return true;
        }

        public bool ResetDevice()
        {
            // A reset answers with an empty line. SendAndRepely would turn it into null, so the
            // reply is read here, where null only means that no reply came.
            string msg = WriteAndReadLine(CMD_RESETDEVICE)?.Trim("\r\n ".ToCharArray());
            if (msg == null)
                return false;

            // Any non-empty trimmed reply, ACK included, counts as failure.
            if (msg != "")
                return false;
            return true;
        }

        /// <summary>
        /// Uses Write rather than the reply path, so no reply is read. The result only says whether
        /// the write went through; 355 is written as *PWC00355.
        /// </summary>
        public bool WaveLengthCorrection(int nLength)
        {
            string cmd = string.Format(CMD_WAVELENGTHCORRECTION, nLength);
            if (!this.Write(cmd))
                return false;
            return true;
        }

        public bool ModifyTriggerLevel(double fLevel)
        {
            // Invariant culture keeps the decimal mark a dot whatever the machine's locale.
            string cmd = string.Format(CultureInfo.InvariantCulture, CMD_MODIFYTRIGGERLEVEL, fLevel);
            string msg = SendAndRepely(cmd);
            if (msg == null)
                return false;

            if (msg != REPLY_ACK)
                return false;
            return true;
        }

        public bool ModifyMultiFactor( double fFactor)
        {
            string cmd = string.Format(CultureInfo.InvariantCulture, CMD_MODIFYMULTIFACTOR, fFactor);
            string msg = SendAndRepely(cmd);
            if (msg == null)
                return false;

            if (msg != REPLY_ACK)
                return false;
            return true;
        }

        public bool ModifyOffset( int nOffset )
        {
            // The int goes through the same exponent pattern, so 12345 becomes *OFF1.23E+04.
            string cmd = string.Format(CultureInfo.InvariantCulture, CMD_MODIFYOFFSET, nOffset);
            string msg = SendAndRepely(cmd);
            if (msg == null)
                return false;

            if (msg != REPLY_ACK)
                return false;
            return true;
        }

        public bool EnergyModeOn( bool bOn)
        {
            string cmd = bOn ? CMD_ENERGYMODE_ON : CMD_ENERGYMODE_OFF;

            string msg = SendAndRepely(cmd);
            if (msg == null)
                return false;

            if (msg != REPLY_ACK)
                return false;
            return true;
        }

        public bool PhysicalScaleDown()
        {
            string msg = SendAndRepely(CMD_PHYSICALSCALEDOWN);
            if (msg == null)
                return false;

            if (msg != REPLY_ACK)
                return false;
            return true;
        }


        public bool PhysicalScaleUp()
        {
            string msg = SendAndRepely(CMD_PHYSICALSCALEUP);
            if (msg == null)
                return false;

            if (msg != REPLY_ACK)
                return false;
            return true;
        }

        public bool AutoScaleModeOn()
        {
            string msg = SendAndRepely(CMD_AUTOSCALEMODEON);
            if (msg == null)
                return false;

            if (msg != REPLY_ACK)
                return false;
            return true;
        }

        /// <summary>
        /// Forwards to the inherited IsConnected, which PowerMeter checks before each real call.
        /// </summary>
        bool IPowerMeter.IsConnected()
        {
            return IsConnected();
        }
    }
}
