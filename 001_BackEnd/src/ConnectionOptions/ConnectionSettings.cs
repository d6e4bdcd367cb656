/*
 * Holds plain connection options. Each one starts at zero or false until a caller sets it.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Debug = UnityEngine.Debug;

namespace ConnectionOptions
{
    internal class ConnectionSettings
    {
        public int Port          = 0;
        public bool UseSsl            = false;
        public bool AutoReconnect = false;
        public bool KeepAlive        = false;
        public int BufferSize            = 0;
    }
}
