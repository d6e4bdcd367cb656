// Socket.io client interfaces copied into the tree, moved out of BackEnd/GlobalSupport/Backend.cs:
// the build uses the SocketIoClientDotNet package's own, so this file stays out of the build.
namespace BackEnd.Quobject.EngineIoClientDotNet.ComponentEmitter
{
    /// <summary>
    /// Listeners are comparable, so they can be sorted or kept in ordered sets. Each implementation
    /// decides how CompareTo relates to GetId.
    /// </summary>
    public interface IListener : System.IComparable<IListener>
    {
        int GetId();
        void Call(params object[] args);
    }
}
namespace BackEnd.Quobject.EngineIoClientDotNet.Parser
{
    public interface IDecodePayloadCallback
    {
        /// <summary>
        /// The index and total let the callee tell which packet of the payload it is handling.
        /// </summary>
        bool Call(Packet packet, int index, int total);
    }
    public interface IEncodeCallback
    {
        void Call(object data);
    }
}
namespace BackEnd.Quobject.SocketIoClientDotNet.Client
{
    public interface IAck
    {
        void Call(params object[] args);
    }
}
