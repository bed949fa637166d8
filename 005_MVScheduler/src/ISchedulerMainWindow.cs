using System;

namespace MVScheduler
{
    /// <summary>
    /// The main window as Global holds it and WCFClient reaches it (connection banner). Global keeps the
    /// window by this interface rather than by the window class, so Global also loads where WPF is absent
    /// (Mono: a field typed with a WPF class stops its class from loading).
    /// </summary>
    public interface ISchedulerMainWindow
    {
        void UpdateServiceComunicationStatus(Boolean Status);
    }
}
