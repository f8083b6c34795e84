using System;

/// <summary>
/// A piece of work, such as packing a save, written as ThreadFunction. Run builds the job, lets
/// the caller set it up, runs it and hands it to the completion callback. The work runs on the
/// calling thread, so the callback sees the finished job before Run returns.
/// </summary>
public abstract class ThreadedJob
{
    [ThreadStatic] static ThreadedJob current;

    /// <summary>
    /// The job whose ThreadFunction is running on this thread, or null outside one.
    /// </summary>
    public static ThreadedJob Current => current;

    /// <summary>
    /// Set by the job once its result is ready.
    /// </summary>
    public bool finished;

    protected abstract void ThreadFunction();

    public static void Run<T>(Action<T> setup, Action<T> onFinished) where T : ThreadedJob, new()
    {
        var job = new T();
        setup?.Invoke(job);

        ThreadedJob previous = current;
        current = job;
        try
        {
            job.ThreadFunction();
        }
        finally
        {
            current = previous;
        }

        job.finished = true;
        onFinished?.Invoke(job);
    }
}
