// Stand-in for the host program's log trace source (the host program is not here).
#define TRACE
using System.Diagnostics;

namespace WAC.Applications.Global.Base
{
    /// <summary>Trace source that logs every level unless the configuration file sets its switch.</summary>
    public class WACLogTraceSource : TraceSource
    {
        public WACLogTraceSource(string name)
            : base(name, SourceLevels.All)
        {
        }

        // Both hide the base methods: those are conditional (no Action<string> from them) and log nothing on Mono.
        public new void TraceInformation(string message)
        {
            TraceEvent(TraceEventType.Information, 0, message);
        }

        public new void TraceInformation(string format, params object[] args)
        {
            TraceEvent(TraceEventType.Information, 0, format, args);
        }
    }
}
