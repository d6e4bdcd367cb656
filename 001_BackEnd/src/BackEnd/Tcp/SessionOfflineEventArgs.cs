/*
 * Reports a session going offline: error value, channel type and session, preset to success and
 * none values.
 */
using BackEnd;

#nullable disable
namespace BackEnd.Tcp
{
  public class SessionOfflineEventArgs
  {
    public ErrorInfo ErrInfo;
    internal ChannelType Channel;
    public SessionInfo Session;

    public SessionOfflineEventArgs()
    {
      this.ErrInfo = ErrorInfo.Success;
      this.Channel = ChannelType.None;
      this.Session = SessionInfo.None;
    }
  }
}
