/*
 * Exception subclass that carries a message and, optionally, the exception that caused it.
 */
using System;

namespace MissionEditor
{
    public class InternalError : Exception
    {
        public InternalError(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public InternalError(string message)
            : base(message)
        {
        }
    }
}
