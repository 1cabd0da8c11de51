/*
 * Wraps one serial power meter as a framework Device. It picks the model-specific IPowerMeter
 * implementation at construction and routes activation, measurement, zeroing and wavelength calls
 * to it. Each operation first requires the device to be activated. In simulation mode no port is
 * touched and readings come from the static MeasuredPower. Before a real call the link is checked
 * and IsCommError is updated, which later gates Reconnect. Alarm codes are 35000 plus an id, and
 * ClearAlarms clears ids 98 and 99 only through a successful reconnect.
 */
using Aurora.Api;
using System;
using System.Linq;
using System.Threading;

namespace AuroraPowerMeter
{
    /// <summary>
    /// 적산계 장치
    /// Gentec, Coherent PowerMax 적산계를 시리얼 통신으로 모니터링 하는 장치
    /// </summary>
    public class PowerMeter : Device
    {
        private Logger Log = new Logger("PowerMeter");

        /// <summary>
        /// Held for the whole of each ClearAlarms pass over the alarm list.
        /// </summary>
        private object _alarmObject = new object();
        /// <summary>
        /// Taken with TryEnter in Reconnect, so a second concurrent call returns false at once
        /// instead of waiting.
        /// </summary>
        private readonly object _alarmLockReconnectObj = new object();
        private IPowerMeter _PowerMeter = null;

        /// <summary>
        /// Last successful reading; a failed measurement leaves the previous value in place.
        /// </summary>
        public double MeasureResult { get; private set; }

        /// <summary>
        /// Static, so every simulated PowerMeter shares one value. SimSetActualPowerWatt sets it,
        /// and SetZero in simulation resets it to 0.
        /// </summary>
        public static double MeasuredPower = 0.0;

        /// <summary>
        /// Thousands part of alarm codes: CreateAlarmCode(99) gives 35 * 1000 + 99 = 35099.
        /// </summary>
        private const int _alarmPrefix = 35;

        public PowerMeter(string deviceId, ePowerMeter powerMeter)
        {
            this.DeviceId = deviceId;
            this.CommType = CommunicationType.SERIAL;
            this.Type = DeviceType.OTHER;


            // For any enum value other than these two, the implementation stays null. IsSimul is
            // read as it stands when this constructor runs.
            switch( powerMeter )
            {
                case ePowerMeter.PowerMax:
                    _PowerMeter = new Coherent.PowerMeterPowerMax(deviceId, IsSimul);
                    break;
                case ePowerMeter.Gentec:
                    _PowerMeter = new Gentec.PowerMeterGT(deviceId, IsSimul);
                    break;
            }
        }

        /// <summary>
        /// config must be a PowerMeterConfig whose connection is a SerialConnConfig. Only a real
        /// device opens the port, and the connect result becomes the activation result.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            var conn_cfg = config as PowerMeterConfig;
            var conn = conn_cfg.ConnConfig as Aurora.Api.Devices.SerialConnConfig;

            if (!this.IsSimul)
            {
                return this._PowerMeter.Connect(conn);
            }

            return 0;
        }

        protected override int DoDeactivate()
        {
            if (!this.IsSimul)
            {
                return this._PowerMeter.Disconnect();
            }
            return 0;
        }
        public void Update()
        {
            if (!this.IsActivated)
                return;

            if (this.Measure(out double power) != 0)
                return;
            this.MeasureResult = power;
        }

        /// <summary>
        /// Returns 0 on success and -17000 when the device is not activated or the link is down.
        /// Returns -9000 when the meter gives no usable reading. In each failure case shown, power
        /// ends up 0.
        /// </summary>
        public int Measure(out double power)
        {
            power = 0.0;
            if (!this.IsActivated)
                return -17000;

            if (this.IsSimul)
            {
                power = MeasuredPower;
                this.MeasureResult = power;

                return 0;
            }

            this.IsCommError = !this._PowerMeter.IsConnected();
            if (this.IsCommError)
                return -17000;

            if (!this._PowerMeter.Measure(out power))
            {
                return -9000;
            }

            MeasureResult = power;
            return 0;
        }

        /// <summary>
        /// Uses the same return codes as Measure. In simulation it zeroes the shared MeasuredPower.
        /// </summary>
        public int SetZero()
        {
            if (!this.IsActivated)
                return -17000;

            if (this.IsSimul)
            {
                MeasuredPower = 0.0;

                return 0;
            }

            this.IsCommError = !this._PowerMeter.IsConnected();
            if (this.IsCommError)
                return -17000;

            if (!this._PowerMeter.SetZero())
            {
                return -9000;
            }
            return 0;
        }


        /// <summary>
        /// Returns true in simulation without any call. Otherwise it returns false when the device
        /// is not activated or the link is down, and else the meter's own result.
        /// </summary>
        public bool WaveLengthCorrection(int length)
        {
            if (!IsActivated)
                return false;

            if (IsSimul)
                return true;

            this.IsCommError = !this._PowerMeter.IsConnected();
            if (this.IsCommError)
                return false;

            return _PowerMeter.WaveLengthCorrection(length);
        }

        /// <summary>
        /// Acts only when IsCommError is set and the implementation reconnects with 0, and then
        /// clears alarms 35099 and 35098. IsCommError is not reset here; the next Measure, SetZero
        /// or WaveLengthCorrection sets it again from IsConnected.
        /// </summary>
        public bool Reconnect()
        {
            if (!Monitor.TryEnter(_alarmLockReconnectObj))
                return false;
            try
            {
                if ((this.IsCommError == true) && (this._PowerMeter.Reconnect() == 0))
                {
                    this.ClearAlarm(CreateAlarmCode(99)); //connect된 경우를 error 코드를 지움
                    this.ClearAlarm(CreateAlarmCode(98)); //inner catch된 경우를 error 코드를 지움
                    return true;
                }
                return false;
            }
            finally
            {
                Monitor.Exit(_alarmLockReconnectObj);
            }
        }

        /// <summary>
        /// Iterates a snapshot array, so alarms cleared during the loop do not disturb the
        /// enumeration. Any code whose last two digits are 98 or 99, such as 35099 % 100 = 99, goes
        /// through Reconnect instead of being cleared directly. A skipped or failed reconnect
        /// leaves that alarm in place.
        /// </summary>
        public override void ClearAlarms()
        {
            if (this.IsActivated)
            {
                lock (this._alarmObject)
                {
                    int[] alarmCodes = this.GetAlarmList().ToArray();
                    foreach (int alarm in alarmCodes)
                    {
                        int errId = alarm % 100;
                        if (errId == 98 || errId == 99)
                            Reconnect();
                        else
                            this.ClearAlarm(alarm);
                    }
                }
            }
            else
            {
                base.ClearAlarms();
            }
        }

        private int CreateAlarmCode(int alarmCode)
        {
            return _alarmPrefix * 1000 + alarmCode;
        }

        /// <summary>
        /// Has effect only in simulation; on a real device it logs an error and returns.
        /// </summary>
        public void SimSetActualPowerWatt(double laserPowerWatt)
        {
            if( IsSimul == false)
            {
                Log.E("Error: Only simulation mode is available", "SimSetActualPowerWatt");
                return;
            }

            MeasuredPower = laserPowerWatt;
        }


    }
}
