namespace NorreTo
{
    using System.Threading.Tasks;

    /// <summary>
    /// Runs queued jobs one at a time, in the order they were queued.
    /// </summary>
    public sealed class AsyncJobQueue
    {
        private readonly object _syncObject = new object();

        /// <summary>
        /// Completes when the last queued job has finished.
        /// </summary>
        private Task _tail = Task.CompletedTask;

        /// <summary>
        /// Starts the not yet started <paramref name="task"/> once every job queued before it has finished.
        /// </summary>
        /// <param name="task">A cold task, created but not started.</param>
        /// <returns>The task's result.</returns>
        public Task<T> RunTaskAsync<T>(Task<T> task)
        {
            lock (_syncObject)
            {
                // A failed job does not stop the jobs queued after it.
                _tail = _tail.ContinueWith(_ => { task.Start(TaskScheduler.Default); return task; }, TaskScheduler.Default)
                    .Unwrap()
                    .ContinueWith(_ => { }, TaskScheduler.Default);
            }

            return task;
        }
    }
}
