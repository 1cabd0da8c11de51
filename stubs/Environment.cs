// Stand-in for the host program's API (namespaces Aurora and Aurora.Api.Modules): the host's
// environment, its event stream and its device manager, with the members the panels call and the
// host entry points that feed them.
using Aurora.Api;
using Aurora.Api.Modules;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;

namespace Aurora
{
    public interface IAuroraEnvironment
    {
        EventObservable EventObservable { get; }
        DeviceManager DeviceManager { get; }
    }

    public static class ApplicationExt
    {
        /// <summary>
        /// The host's application is its environment.
        /// </summary>
        public static IAuroraEnvironment AuroraEnv(this Application application)
        {
            return application as IAuroraEnvironment;
        }
    }
}

namespace Aurora.Api.Modules
{
    public class EventMessage
    {
        public string EventId { get; set; }
        public object Param { get; set; }
    }

    public class EventObservable
    {
        private readonly Subject<EventMessage> _events = new Subject<EventMessage>();

        public IObservable<EventMessage> AsObservable(string eventId)
        {
            return _events.Where(msg => msg.EventId == eventId);
        }

        /// <summary>
        /// Host entry point: publishes an event to its subscribers.
        /// </summary>
        public void Publish(string eventId, object param)
        {
            _events.OnNext(new EventMessage { EventId = eventId, Param = param });
        }
    }

    public class DeviceManager
    {
        private readonly Dictionary<string, DeviceConfig> _configs = new Dictionary<string, DeviceConfig>();

        /// <summary>
        /// Host entry point: the host holds each device's config.
        /// </summary>
        public void SetDeviceConfig(string deviceId, DeviceConfig config)
        {
            _configs[deviceId] = config;
        }

        public DeviceConfig GetDeviceConfig(string deviceId)
        {
            return _configs.TryGetValue(deviceId, out DeviceConfig config) ? config : null;
        }
    }
}
