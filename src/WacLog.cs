using WAC.Applications.Global.Base;

namespace Elrovia.Elster.Versendeliste
{
    /// <summary>
    /// Einstiegspunkt für das Logging im Projekt. 
    /// </summary>
    /// <remarks>
    /// Über die Eigenschaft 'Trace' kann der Logger angesprochen werden.
    /// 
    /// TraceEvent oder TraceInformation (EventType.Information) ist der Standard Aufruf.
    /// 
    /// Zur verbesserten Analyse der Protokolle sollten alle Ereignisse mit Parametern 
    /// folgendermaßen protokolliert werden:
    ///      WacLog.Trace.TraceEvent(TraceEventType.Warning, id, "Text mit Parameter: {0}, {1}, {2}", parameter1, parameter2, parameter3);
    /// </remarks>
    internal static class WacLog
    {
        /// <summary>
        /// Created lazily on first use and named after the running assembly; the lazy setup is not
        /// locked, so two threads starting at once may each create a source.
        /// </summary>
        private static WACLogTraceSource _trace;

        internal static WACLogTraceSource Trace
        {
            get { return _trace ?? (_trace = new WACLogTraceSource(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name)); }
        }
    }
    
}
