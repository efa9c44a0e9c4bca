// Stand-in for the event-log watcher of System.Diagnostics.Eventing.Reader, which Windows gives and Mono
// lacks: without these types the DeploymentManager class does not load under Mono. It is compiled into
// SupportAssistDeploymentManager.exe only where '$(OS)' != 'Windows_NT', with the members that it uses.
// Mono keeps no event log that can be watched, so this watcher never raises EventRecordWritten.
namespace System.Diagnostics.Eventing.Reader
{
    using System.Collections.Generic;

    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType, string query)
        {
        }
    }

    public class EventProperty
    {
        public object Value { get; set; }
    }

    public class EventRecord
    {
        public IList<EventProperty> Properties { get; set; }
    }

    public class EventRecordWrittenEventArgs : EventArgs
    {
        public EventRecord EventRecord { get; set; }
    }

    public class EventLogWatcher : IDisposable
    {
        public EventLogWatcher(EventLogQuery eventQuery)
        {
        }

        public event EventHandler<EventRecordWrittenEventArgs> EventRecordWritten;

        public bool Enabled { get; set; }

        public void Dispose()
        {
            Enabled = false;
        }
    }
}
