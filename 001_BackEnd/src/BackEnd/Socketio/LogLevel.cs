namespace BackEnd.Socketio
{
    /// <summary>
    /// Kind of a notification-socket console entry: EVENT entries are sent at once, the others
    /// are batched.
    /// </summary>
    internal enum LogLevel
    {
        RUN,
        EVENT,
        ERROR,
    }
}
