/*
 * Holds the sessions listed for a channel, along with an error value and the channel type.
 */
using BackEnd;
using System.Collections.Generic;

#nullable disable
namespace BackEnd.Tcp
{
  public class SessionListInChannelEventArgs
  {
    public ErrorInfo ErrInfo;
    internal ChannelType Channel;
    public List<SessionInfo> SessionList;

    public SessionListInChannelEventArgs()
    {
      this.ErrInfo = ErrorInfo.Success;
      this.Channel = ChannelType.None;
      // Starts empty rather than null, so iteration needs no check.
      this.SessionList = new List<SessionInfo>();
    }
  }
}
