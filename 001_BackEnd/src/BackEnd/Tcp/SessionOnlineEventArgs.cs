/*
 * Reports a session coming online: error value, channel type and session, preset to success and
 * none values.
 */
using BackEnd;

#nullable disable
namespace BackEnd.Tcp
{
  public class SessionOnlineEventArgs
  {
    public ErrorInfo ErrInfo;
    internal ChannelType Channel;
    public SessionInfo Session;

    public SessionOnlineEventArgs()
    {
      this.ErrInfo = ErrorInfo.Success;
      this.Channel = ChannelType.None;
      this.Session = SessionInfo.None;
    }
  }
}
