// Stand-in replacement for XNA's Microsoft.Xna.Framework.Net (System Link sessions
// carried over loopback TCP), written from its callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType { Local, SystemLink, PlayerMatch, Ranked }

    public enum NetworkSessionState { Lobby, Playing, Ended }

    [Flags]
    public enum SendDataOptions { None = 0, Reliable = 1, InOrder = 2, ReliableInOrder = 3, Chat = 4 }

    // Search filter; this stand-in ignores it.
    public class NetworkSessionProperties
    {
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }

        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
    }

    // Read-only list of gamers, as exposed by NetworkSession.
    public class GamerCollection<T> : ReadOnlyCollection<T> where T : NetworkGamer
    {
        public GamerCollection(IList<T> list) : base(list) { }
    }

    // A host that answered a find; Join connects to it.
    public class AvailableNetworkSession
    {
        internal AvailableNetworkSession(IPEndPoint endPoint) { EndPoint = endPoint; }

        internal IPEndPoint EndPoint { get; private set; }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list) : base(list) { }

        /// <summary>
        /// The found sessions hold nothing open here: a session is joined by its address alone.
        /// </summary>
        public void Dispose() { }
    }
}
