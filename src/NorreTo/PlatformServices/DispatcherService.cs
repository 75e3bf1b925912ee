namespace NorreTo.PlatformServices
{
    using System;

    /// <summary>
    /// Provides a mechanism to manage execution tasks for an application.
    /// </summary>
    /// <remarks>
    /// <para>This class is designed to facilitate simplified management of initialization on the Android platform.</para>
    /// </remarks>
    public sealed class DispatcherService : IDispatcherService 
    {
        /// <summary>
        /// Executes the provided action on the service thread.
        /// </summary>
        /// <param name="action">The code to execute.</param>
        public void ExecuteOnDispatcherThread(Action action)
        {
            // A null action is ignored. Otherwise the action runs synchronously on the calling
            // thread.
            if (action != null)
            {
                action();
            }
        }
    }
}
