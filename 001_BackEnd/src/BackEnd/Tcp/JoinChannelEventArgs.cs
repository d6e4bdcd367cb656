/*
 * Holds a channel join result: error value, channel type and session, with a one-line text form
 * for output.
 */
using BackEnd;

#nullable disable
namespace BackEnd.Tcp
{
  public class JoinChannelEventArgs
  {
    public ErrorInfo ErrInfo;
    internal ChannelType Channel;
    public SessionInfo Session;

    public override string ToString()
    {
      return $"ErrInfo : {(object) this.ErrInfo}, channelType : {(object) this.Channel}, Session : {(object) this.Session}";
    }

    /// <summary>
    /// Fields start at success and none values rather than null.
    /// </summary>
    public JoinChannelEventArgs()
    {
      this.ErrInfo = ErrorInfo.Success;
      this.Channel = ChannelType.None;
      this.Session = SessionInfo.None;
    }
  }
}
