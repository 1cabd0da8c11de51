// Stand-in for the host program's API (namespace Aurora.Api): only the members the power meter
// module calls, and the host entry points that reach them. The host itself is not here.
using System;
using System.Collections.Generic;

namespace Aurora.Api
{
    public enum CommunicationType
    {
        SERIAL
    }

    public enum DeviceType
    {
        OTHER
    }

    public interface IDeviceConfig
    {
    }

    public class DeviceConfig : IDeviceConfig
    {
        public object ConnConfig { get; set; }
    }

    public class Logger
    {
        private readonly string _name;

        public Logger(string name)
        {
            _name = name;
        }

        public void E(string msg, string func)
        {
            Console.WriteLine($"[E] {_name}.{func}: {msg}");
        }

        public void FuncE(string msg, string func)
        {
            E(msg, func);
        }
    }

    public abstract class Device
    {
        /// <summary>
        /// The host's simulation setting; each device takes it when it is created.
        /// </summary>
        public static bool Simulation { get; set; }

        private readonly List<int> _alarms = new List<int>();

        public string DeviceId { get; protected set; }
        public CommunicationType CommType { get; protected set; }
        public DeviceType Type { get; protected set; }
        public bool IsSimul { get; } = Simulation;
        public bool IsActivated { get; private set; }
        public bool IsCommError { get; protected set; }

        protected abstract int DoActivate(IDeviceConfig config);
        protected abstract int DoDeactivate();

        /// <summary>
        /// Host entry point: the device is activated when DoActivate returns 0.
        /// </summary>
        public int Activate(IDeviceConfig config)
        {
            int status = DoActivate(config);
            IsActivated = status == 0;
            return status;
        }

        public int Deactivate()
        {
            int status = DoDeactivate();
            IsActivated = false;
            return status;
        }

        /// <summary>
        /// Host entry point through which the host raises an alarm code.
        /// </summary>
        public void SetAlarm(int code)
        {
            lock (_alarms)
            {
                if (!_alarms.Contains(code))
                    _alarms.Add(code);
            }
        }

        public void ClearAlarm(int code)
        {
            lock (_alarms)
                _alarms.Remove(code);
        }

        public virtual void ClearAlarms()
        {
            lock (_alarms)
                _alarms.Clear();
        }

        public IReadOnlyList<int> GetAlarmList()
        {
            lock (_alarms)
                return _alarms.ToArray();
        }
    }
}
