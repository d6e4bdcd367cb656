/*
 * Holds a channel leave result: error value, channel type and session, with a one-line text form
 * for output.
 */
using BackEnd;

#nullable disable
namespace BackEnd.Tcp
{
  public class LeaveChannelEventArgs
  {
    public ErrorInfo ErrInfo;
    internal ChannelType Channel;
    public SessionInfo Session;

    public override string ToString()
    {
      return $"ErrInfo : {(object) this.ErrInfo}, channelType : {(object) this.Channel}, Session : {(object) this.Session}";
    }

    /// <summary>
    /// Starting values match the join arguments: success, no channel, no session.
    /// </summary>
    public LeaveChannelEventArgs()
    {
      this.ErrInfo = ErrorInfo.Success;
      this.Channel = ChannelType.None;
      this.Session = SessionInfo.None;
    }
  }
}
