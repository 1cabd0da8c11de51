// Stand-in for the host program's view API (namespaces Aurora.View, AuroraDeviceCommon.Views and
// AuroraUIComponent.Chart). The chart keeps its points; the host's renderer is not rebuilt.
using Aurora;
using Aurora.Api;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Aurora.View
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;

        public DelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}

namespace AuroraDeviceCommon.Views
{
    public class BaseDeviceViewModel : INotifyPropertyChanged
    {
        protected Device _Device;

        public BaseDeviceViewModel(IAuroraEnvironment aurora, Device device)
        {
            _Device = device;
            CMD_VisibleChanged = new Aurora.View.DelegateCommand(VisibleChanged);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The view binds its visibility changes (a bool parameter) to this command.
        /// </summary>
        public ICommand CMD_VisibleChanged { get; }

        protected virtual void VisibleChanged(object obj)
        {
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}

namespace AuroraUIComponent.Chart
{
    public class UCLineChartViewModel
    {
        public UCLineChartViewModel(IAuroraEnvironment aurora)
        {
        }

        public List<double> Points { get; } = new List<double>();

        public void SetChart(string title, string unit, int count, int option = 0)
        {
        }

        public void SetChartLine(string name, int width)
        {
        }

        public void SetChartLineRange(bool enable, int line, double min, double max)
        {
        }

        public void InitChart()
        {
            Points.Clear();
        }

        public void AddPoint(double value)
        {
            Points.Add(value);
        }
    }
}
