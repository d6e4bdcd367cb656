/*
 * Holds one chat event's error status, channel, sender and message text, and the constructor
 * starts each field at a success or empty value.
 */
namespace BackEnd.Tcp
{
    public class ChatEventArgs
    {
        public ErrorInfo ErrInfo;

        /// <summary>
        /// Unlike the other fields, this one is internal, so only code in the same assembly can
        /// read or set it.
        /// </summary>
        internal ChannelType Channel;
        public SessionInfo From;

        public string Message;

        public ChatEventArgs()
        {
            ErrInfo = ErrorInfo.Success;
            Channel = ChannelType.None;
            From = SessionInfo.None;
            Message = string.Empty;
        }
    }
}
