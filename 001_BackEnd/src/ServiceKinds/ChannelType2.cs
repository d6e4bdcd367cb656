/*
 * Channel kinds for the services, with None as 0 and therefore the default.
 */
namespace ServiceKinds
{
    internal enum ChannelType2
    {
        None,
        Chat,
        MatchMaking,
        MatchInGame,
    }
}
