using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Aurora.Api
{
    /// <summary>
    /// The program's environment: its settings and the events published on it.
    /// </summary>
    public class AuroraEnvironment
    {
        public const string SettingChangedEvent = "AURORA_SYS_SETTING_CHANGED";

        public EventObservable EventObservable { get; } = new EventObservable();
        public SettingEntry SettingEntry { get; }

        public AuroraEnvironment()
        {
            SettingEntry = new SettingEntry(EventObservable);
        }
    }

    public class AuroraMessage
    {
        public string Name { get; set; }
        public object Param { get; set; }
    }

    public class EventObservable
    {
        private readonly Subject<AuroraMessage> _Messages = new Subject<AuroraMessage>();

        public IObservable<AuroraMessage> AsObservable(string name)
        {
            return _Messages.Where(msg => msg.Name == name);
        }

        public void Publish(string name, object param)
        {
            _Messages.OnNext(new AuroraMessage { Name = name, Param = param });
        }
    }

    /// <summary>
    /// Setting objects by key. Setting one publishes AURORA_SYS_SETTING_CHANGED with the key as Param;
    /// reading a missing key gives null.
    /// </summary>
    public class SettingEntry
    {
        private readonly ConcurrentDictionary<string, object> _Settings = new ConcurrentDictionary<string, object>();
        private readonly EventObservable _EventObservable;

        public SettingEntry(EventObservable eventObservable)
        {
            _EventObservable = eventObservable;
        }

        public object this[string key]
        {
            get
            {
                return _Settings.TryGetValue(key, out object setting) ? setting : null;
            }
            set
            {
                _Settings[key] = value;
                _EventObservable.Publish(AuroraEnvironment.SettingChangedEvent, key);
            }
        }
    }
}
