// Stand-in replacement for XNA's Microsoft.Xna.Framework.Net (System Link sessions
// carried over loopback TCP), written from its callers.
using System.Collections.Concurrent;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer
    {
        internal NetworkGamer(NetworkSession session, string gamertag, bool isLocal)
        {
            Session = session;
            Gamertag = gamertag;
            IsLocal = isLocal;
        }

        public NetworkSession Session { get; private set; }
        public string Gamertag { get; private set; }
        public bool IsLocal { get; private set; }
        public object Tag { get; set; }
    }

    // The one gamer playing on this machine; owns the incoming packet queue.
    public class LocalNetworkGamer : NetworkGamer
    {
        readonly ConcurrentQueue<byte[]> incoming = new ConcurrentQueue<byte[]>();

        internal LocalNetworkGamer(NetworkSession session) : base(session, "Local", true) { }

        public bool IsDataAvailable { get { return !incoming.IsEmpty; } }

        internal ConcurrentQueue<byte[]> Incoming { get { return incoming; } }

        // Sends the writer's bytes to the remote gamer (if any) and empties the writer.
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            Session.Send(data.TakeBytes());
        }

        // Loads the next packet into the reader; returns its length, or 0 when none is queued.
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            byte[] packet;
            if (!incoming.TryDequeue(out packet))
            {
                sender = null;
                return 0;
            }
            data.Load(packet);
            sender = Session.RemoteGamer;
            return packet.Length;
        }

        // Voice is not carried by this stand-in.
        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }
    }
}
