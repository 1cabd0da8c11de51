/*
 * Backs a device panel for one power meter. It owns a line chart, a one-second DispatcherTimer and
 * the commands bound to the panel's buttons. While the panel is visible, the timer ticks on the UI
 * thread, refreshes the port number and state text, and adds a reading through PowerMeter to the
 * chart when ContinuesMeasure is set. Start, Stop and the toggle only change that flag, so
 * continuous readings happen only while the panel is visible. Results raised as
 * EVENT_ID_MEASURE_RESULT for the same device id are also charted, after being marshalled onto the
 * UI thread.
 */
using Aurora;
using Aurora.Api.Devices;
using Aurora.Api.Modules;
using Aurora.View;
using AuroraDeviceCommon.Views;
using AuroraUIComponent.Chart;
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace AuroraPowerMeter.Gentec
{
    public class UCGentecEoPowerMeterDeviceViewModel : BaseDeviceViewModel
    {
        private string _CurrentPowerName = null;
        private string _CurrentPortNumber = null;
        private string _CurrentState = null;
        private double _CurrentPower = 0.0;
        private bool _ContinuesMeasure = false;

        /// <summary>
        /// Created in the constructor but started only by VisibleChanged, so no tick runs until the
        /// panel first becomes visible.
        /// </summary>
        DispatcherTimer MonitorTimer = null;

        #region UI PROPERTY
        public UCLineChartViewModel PowerMeterChart { get; }

        public string CurrentPowerName
        {
            get { return this._CurrentPowerName; }
            set { SetProperty(ref this._CurrentPowerName, value); }
        }

        public string CurrentPortNumber
        {
            get { return this._CurrentPortNumber; }
            set { SetProperty(ref this._CurrentPortNumber, value); }
        }

        public string CurrentState
        {
            get { return this._CurrentState; }
            set { SetProperty(ref this._CurrentState, value); }
        }

        public double CurrentPower
        {
            get { return this._CurrentPower; }
            set { SetProperty(ref this._CurrentPower, value); }
        }
        public bool ContinuesMeasure
        {
            get { return this._ContinuesMeasure; }
            set { SetProperty(ref this._ContinuesMeasure, value); }
        }

        #endregion
        #region UI COMMAD
        public ICommand CMD_Connect { get; }
        public ICommand CMD_MeasureOneTime { get; }
        public ICommand CMD_StartMeasurement { get; }
        public ICommand CMD_StopMeasurement { get; }
        public ICommand CMD_SetZero { get; }
        public ICommand CMD_SetWaveLength { get; }
        public ICommand CMD_MeasurePower { get; }
        #endregion
        public UCGentecEoPowerMeterDeviceViewModel(IAuroraEnvironment aurora, Aurora.Api.Device powerMeter)
            : base(aurora, powerMeter)
        {
            //UI Command를 연결
            this.CMD_Connect = new DelegateCommand(Connect);
            this.CMD_MeasureOneTime = new DelegateCommand(MeasureOneTime);
            this.CMD_MeasurePower = new DelegateCommand(MeasurePower);
            this.CMD_StartMeasurement = new DelegateCommand(StartMeasurement);
            this.CMD_StopMeasurement = new DelegateCommand(StopMeasurement);
            this.CMD_SetZero = new DelegateCommand(SetZero);
            this.CMD_SetWaveLength = new DelegateCommand(SetWaveLength); ;

            this.PowerMeterChart = new UCLineChartViewModel(aurora);
            this.PowerMeterChart.SetChart("POWER", "", 8);
            this.PowerMeterChart.SetChartLine("Power", 6);
            this.PowerMeterChart.SetChartLineRange(true, 1, 0.0, 10.0);
            this.PowerMeterChart.InitChart();

            // Backing fields are set directly, so these initial values raise no change
            // notifications.
            this._CurrentState = string.Empty;
            this._CurrentPower = 0.0;
            this._CurrentPowerName = string.Empty;
            this._CurrentPortNumber = string.Empty;
            this._ContinuesMeasure = false;

            this.MonitorTimer = new DispatcherTimer();
            this.MonitorTimer.Tick += OnMonitoring;
            this.MonitorTimer.Interval = TimeSpan.FromMilliseconds(1000);

            // Set through the property setter, so the panel shows the device id as the name.
            this.CurrentPowerName = powerMeter.DeviceId;

            //적산계의 측정 결과 이벤트를 받아 처리 함 
            aurora.EventObservable
                .AsObservable(PowerMeterEvent.EVENT_ID_MEASURE_RESULT)
                .Select(msg => ((string, double))msg.Param)
                .Where(msg => msg.Item1 == powerMeter.DeviceId)
                .Subscribe(power =>
                {
                    // Param must be a (device id, power) tuple for the Select cast above. The
                    // Where filter drops events for other devices before they get here.
                    this.OnPowerMeasured(power.Item2);
                });
        }

        /// <summary>
        /// InvokeAsync queues the chart update on the UI thread without waiting, so the event may
        /// arrive on any thread.
        /// </summary>
        private void OnPowerMeasured(double _value)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                this.PowerMeterChart.AddPoint(_value);
            });
        }
        /// <summary>
        /// obj is the new visibility as a boolean. Hiding also clears ContinuesMeasure, so when the
        /// panel is shown again the timer restarts in the waiting state.
        /// </summary>
        protected override void VisibleChanged(object obj)
        {
            bool visible = (bool)obj;
            if (visible)
            {
                this.MonitorTimer.Start();
            }
            else
            {
                this.ContinuesMeasure = false;
                this.MonitorTimer.Stop();
            }
        }

        /// <summary>
        /// Runs on the UI thread every second, so the serial exchange inside Measure runs on that
        /// thread too.
        /// </summary>
        private void OnMonitoring(object sender, EventArgs e)
        {
            if (!this._Device.IsActivated)
            {
                this.CurrentState = "연결안됨";
                return;
            }

            var power_meter = this._Device as PowerMeter;
            // The device config's connection must be a SerialConnConfig; the port number is
            // refreshed on every tick.
            var conn = Application.Current.AuroraEnv().DeviceManager.GetDeviceConfig(this._Device.DeviceId).ConnConfig as Aurora.Api.Devices.SerialConnConfig;
            this.CurrentPortNumber = string.Format("{0}", conn.PortNum);

            if (this.ContinuesMeasure)
            {
                this.CurrentState = "측정중";
                // 0 means success, and PowerMeter.Measure has then stored the value in
                // MeasureResult, which is read back here. On any error code the power and the
                // chart stay unchanged.
                if (power_meter.Measure(out double _value) == 0)
                {
                    this.CurrentPower = power_meter.MeasureResult;
                    this.PowerMeterChart.AddPoint(this.CurrentPower);
                }

            }
            else
            {
                this.CurrentState = "대기중";
            }
        }
        /// <summary>
        /// PowerMeter.Reconnect does nothing and returns false unless a communication error has
        /// been flagged, so this only recovers a link that an earlier call found down. The result
        /// is ignored.
        /// </summary>
        private void Connect(object obj)
        {
            if (!this._Device.IsActivated)
                return;

            var power_meter = this._Device as PowerMeter;
            power_meter.Reconnect();
        }

        /// <summary>
        /// Takes a single reading; any non-zero code returns without updating the power or the
        /// chart.
        /// </summary>
        private void MeasureOneTime(object obj)
        {
            if (!this._Device.IsActivated)
                return;

            var power_meter = this._Device as PowerMeter;
            if (power_meter.Measure(out double _value) != 0)
                return;
            this.CurrentPower = power_meter.MeasureResult;
            this.PowerMeterChart.AddPoint(this.CurrentPower);
        }

        /// <summary>
        /// Toggles continuous measurement based on the current flag.
        /// </summary>
        private void MeasurePower(object obj)
        {
            if (this.ContinuesMeasure)
                StopMeasurement(obj);
            else
                StartMeasurement(obj);
        }

        /// <summary>
        /// Only sets the flag; the next timer tick takes the first reading.
        /// </summary>
        private void StartMeasurement(object obj)
        {
            if (!this._Device.IsActivated)
                return;

            this.ContinuesMeasure = true;
        }
        private void StopMeasurement(object obj)
        {
            if (!this._Device.IsActivated)
                return;
            this.ContinuesMeasure = false;
        }
        /// <summary>
        /// The returned code is ignored, so a failed zeroing shows nothing on the panel.
        /// </summary>
        private void SetZero(object obj)
        {
            if (!this._Device.IsActivated)
                return;

            var power_meter = this._Device as PowerMeter;
            power_meter.SetZero();
        }

        private void SetWaveLength(object obj)
        {
            if (!this._Device.IsActivated)
                return;
            var power_meter = this._Device as PowerMeter;
            // The wavelength is fixed at 355 here.
            power_meter.WaveLengthCorrection(355);
        }
    }
}
