namespace MelbeTo.Core
{
    /// <summary>
    /// Callback invoked by the timer on each tick
    /// </summary>
    /// <param name="state">State object.</param>
    public delegate void TimerCallback(object state);
}
