/*
 * Periodic timer service returning an IDisposable handle, with its parameterless callback
 * delegate.
 */
using System;

namespace NorreTo.PlatformServices
{
    public interface ITimerService
    {
        IDisposable CreatePeriodicTimer(TimeSpan period, TimerServiceCallback callback);
    }

    public delegate void TimerServiceCallback();
}
