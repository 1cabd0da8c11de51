/*
 * Drives the screen for one power meter device. A one-second DispatcherTimer runs only while the
 * view is visible. Each tick it refreshes the device id, serial port and state text, and while
 * continuous measurement is on it polls the device and plots the reading. The measure command only
 * toggles the continuous flag, so readings come from the timer ticks rather than from the command.
 * Results published on the event bus for this device id are also plotted, marshalled to the UI
 * dispatcher.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Devices;
using Aurora.View;
using AuroraDeviceCommon.Views;
using AuroraUIComponent.Chart;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace AuroraPowerMeter.Coherent
{
    public class UCCoherentPowerMeterDeviceViewModel : BaseDeviceViewModel
    {
        private readonly DispatcherTimer MonitorTimer;
        private string _CurrentPowerName;
        private string _CurrentPortNumber; 
        private string _CurrentState;
        private double _CurrentPower;
        private bool _ContinuesMeasure;

        public ICommand CMD_MeasurePower { get; }
        public string CurrentPowerName { get => _CurrentPowerName; set => SetProperty(ref _CurrentPowerName, value); }
        public string CurrentPortNumber { get => _CurrentPortNumber; set => SetProperty(ref _CurrentPortNumber, value); }
        public string CurrentState { get => _CurrentState; set => SetProperty(ref _CurrentState, value); }
        public double CurrentPower { get => _CurrentPower; set => SetProperty(ref _CurrentPower, value); }
        public UCLineChartViewModel PowerMeterChart { get; }
        public bool ContinuesMeasure { get => _ContinuesMeasure; set => SetProperty(ref _ContinuesMeasure, value); }

        public UCCoherentPowerMeterDeviceViewModel(IAuroraEnvironment aurora, Device powerMeter) : base(aurora, powerMeter)
        {
            CMD_MeasurePower = new DelegateCommand(MeasurePW);
            PowerMeterChart = new UCLineChartViewModel(aurora);
            PowerMeterChart.SetChart("POWER", "", 8, 0);
            PowerMeterChart.SetChartLine("Power", 6);
            PowerMeterChart.SetChartLineRange(true, 1, 0, 10);
            PowerMeterChart.InitChart();
            CurrentPowerName = "";
            CurrentPortNumber = "";
            _CurrentState = string.Empty;
            _CurrentPower = 0.0;
            _ContinuesMeasure = false;
            MonitorTimer = new DispatcherTimer();
            MonitorTimer.Tick += OnMonitoring;
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(1000);
            // Each event parameter is cast to a (device id, power) tuple, and only results whose
            // id matches this device reach the chart.
            aurora.EventObservable.AsObservable(PowerMeterEvent.EVENT_ID_MEASURE_RESULT).Select(msg => ((string, double))msg.Param).Where(msg => msg.Item1 == powerMeter.DeviceId).Subscribe(power =>
            {
                OnPowerMeasured(power.Item2);
            });
        }

        /// <summary>
        /// Hiding the view clears ContinuesMeasure as well as stopping the timer. When the view is
        /// shown again, polling stays off until the command is used.
        /// </summary>
        protected override void VisibleChanged(object obj)
        {
            bool isVisible = (bool)obj;
            if (isVisible)
            {
                MonitorTimer.Start();
            }
            else
            {
                ContinuesMeasure = false;
                MonitorTimer.Stop();
            }
        }

        private void OnMonitoring(object sender, EventArgs e)
        {
            // When the device is not activated, only the state text changes to the not-connected
            // label, and the name and port keep their last values.
            if (_Device.IsActivated)
            {
                CurrentPowerName = _Device.DeviceId;
                var deviceConfig = Application.Current.AuroraEnv().DeviceManager.GetDeviceConfig(_Device.DeviceId) as PowerMeterConfig;
                var connConfig = deviceConfig.ConnConfig as SerialConnConfig;

                CurrentPortNumber = $"{(connConfig.PortNum)}";
                if (ContinuesMeasure)
                    CurrentState = "측정중";
                else
                    CurrentState = "대기중";
                // The timer is a DispatcherTimer, so this measurement runs on the UI thread inside
                // the tick.
                if (ContinuesMeasure)
                {
                    GetMeasurePower(null);
                }
            }
            else
            {
                CurrentState = "연결안됨";
            }
        }

        private void OnPowerMeasured(double _value)
        {
            // The point is queued onto the application dispatcher, so the chart is changed on the
            // UI thread whichever thread raised the event.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                PowerMeterChart.AddPoint(_value);
            });
        }

        /// <summary>
        /// Toggles continuous measurement. If the device is not activated, the flag is forced off
        /// instead, so the timer never polls an inactive device.
        /// </summary>
        private void MeasurePW(object obj)
        {
            if (!_Device.IsActivated)
            {
                ContinuesMeasure = false;
                return;
            }
            if (ContinuesMeasure)
            { 
                ContinuesMeasure = false;
            }
            else
            { 
                ContinuesMeasure = true;
            }
        }

        private void GetMeasurePower(object obj)
        {
            if (!_Device.IsActivated)
            {
                ContinuesMeasure = false;
                return;
            }
            var device = _Device as PowerMeter;
            double dblPower = 0.0;
            // A zero return counts as success. On any other value, CurrentPower and the chart are
            // left unchanged.
            if (device.Measure(out dblPower)==0)
            {
                CurrentPower = dblPower;
                PowerMeterChart.AddPoint(dblPower);
            }
        }
    }
}
