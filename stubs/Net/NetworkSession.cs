// Stand-in replacement for XNA's Microsoft.Xna.Framework.Net (System Link sessions
// carried over loopback TCP), written from its callers.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Microsoft.Xna.Framework.Net
{
    // A two-gamer session: the host listens on GUNSLOADED_NET_HOST:GUNSLOADED_NET_PORT
    // (default 127.0.0.1:31337) and accepts one joining peer. Each packet travels as a
    // 4-byte little-endian length followed by its bytes. A connecting client first sends one
    // request byte (Probe from a find, Join from a join) and the host answers Accepted or Refused.
    public sealed class NetworkSession : IDisposable
    {
        const byte Probe = (byte)'F', JoinRequest = (byte)'J', Accepted = (byte)'Y', Refused = (byte)'N';
        const int ConnectTimeoutMs = 500;
        const int CallbackDelayMs = 50;
        const int MaxPacketBytes = 1 << 20;
        const long EndGraceMs = 2000;

        readonly object gate = new object();
        readonly LocalNetworkGamer localGamer;
        readonly NetworkGamer remoteGamer;
        readonly List<NetworkGamer> remoteList = new List<NetworkGamer>();
        Socket listener;
        volatile Socket peer;
        volatile bool peerClosed;
        bool disposed, joinRaised;
        long closedSeenAt = -1;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        NetworkSession()
        {
            // The gamertags are these fixed strings, not the names of the signed-in profiles that
            // XNA reports for session gamers.
            localGamer = new LocalNetworkGamer(this);
            remoteGamer = new NetworkGamer(this, "Remote", false);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(new[] { localGamer });
            RemoteGamers = new GamerCollection<NetworkGamer>(remoteList);
            SessionState = NetworkSessionState.Lobby;
        }

        public NetworkSessionState SessionState { get; private set; }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

        internal NetworkGamer RemoteGamer { get { return remoteGamer; } }

        // Settings, read from the environment.
        static IPEndPoint SessionEndPoint()
        {
            string host = Environment.GetEnvironmentVariable("GUNSLOADED_NET_HOST");
            if (string.IsNullOrWhiteSpace(host))
                host = "127.0.0.1";
            int port;
            if (!int.TryParse(Environment.GetEnvironmentVariable("GUNSLOADED_NET_PORT"), out port))
                port = 31337;
            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
                address = Dns.GetHostAddresses(host)[0];
            return new IPEndPoint(address, port);
        }

        /// <summary>
        /// Every argument except the callback and state is ignored, and the session always holds
        /// one local gamer and at most one remote gamer, unlike XNA, where the session type and
        /// gamer limits shape the session.
        /// </summary>
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            AsyncCallback callback, object asyncState)
        {
            return AsyncOperation.Start(Host, callback, asyncState);
        }

        // Throws if the port cannot be bound (for example, another copy is already hosting).
        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)((AsyncOperation)result).End();
        }

        /// <summary>
        /// Ignores the session type, gamer count and search properties and probes only the one
        /// configured endpoint, so the collection holds zero or one session. A host that refuses,
        /// cannot be reached or times out gives an empty collection, unlike XNA, which can list
        /// several sessions.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return AsyncOperation.Start(Find, callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)((AsyncOperation)result).End();
        }

        /// <summary>
        /// Runs synchronously. It throws InvalidOperationException when the host answers Refused or
        /// closes without replying, and lets SocketException or OperationCanceledException from
        /// Connect pass through, unlike XNA, which reports a failed join with
        /// NetworkSessionJoinException.
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            Socket socket = Connect(availableSession.EndPoint, JoinRequest);
            if (socket == null)
                throw new InvalidOperationException("The network session is full or no longer available.");
            NetworkSession session = new NetworkSession();
            session.StartPeer(socket);
            return session;
        }

        static object Host()
        {
            IPEndPoint endPoint = SessionEndPoint();
            Socket socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Bind(endPoint);
                socket.Listen(4);
            }
            catch
            {
                socket.Dispose();
                throw;
            }
            NetworkSession session = new NetworkSession();
            session.listener = socket;
            new Thread(session.AcceptLoop) { IsBackground = true, Name = "NetworkSession accept" }.Start();
            return session;
        }

        static object Find()
        {
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            IPEndPoint endPoint = SessionEndPoint();
            try
            {
                using (Socket socket = Connect(endPoint, Probe))
                {
                    if (socket != null)
                        found.Add(new AvailableNetworkSession(endPoint));
                }
            }
            catch (SocketException) { }
            catch (OperationCanceledException) { }
            return new AvailableNetworkSessionCollection(found);
        }

        // Connects and sends a request byte; returns the socket if the host accepted, otherwise null.
        static Socket Connect(IPEndPoint endPoint, byte request)
        {
            Socket socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.NoDelay = true;
                using (CancellationTokenSource timeout = new CancellationTokenSource(ConnectTimeoutMs))
                    socket.ConnectAsync(endPoint, timeout.Token).AsTask().GetAwaiter().GetResult();
                socket.ReceiveTimeout = ConnectTimeoutMs;
                socket.Send(new[] { request });
                byte[] reply = new byte[1];
                if (socket.Receive(reply) == 1 && reply[0] == Accepted)
                {
                    socket.ReceiveTimeout = 0;
                    return socket;
                }
            }
            catch
            {
                socket.Dispose();
                throw;
            }
            socket.Dispose();
            return null;
        }

        // Host side: answers finds and takes the first joiner as the peer.
        void AcceptLoop()
        {
            byte[] request = new byte[1];
            while (true)
            {
                Socket client;
                try
                {
                    client = listener.Accept();
                }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }

                try
                {
                    client.NoDelay = true;
                    client.ReceiveTimeout = ConnectTimeoutMs;
                    if (client.Receive(request) == 1 && (request[0] == Probe || request[0] == JoinRequest))
                    {
                        lock (gate)
                        {
                            bool free = !disposed && peer == null;
                            client.Send(new[] { free ? Accepted : Refused });
                            if (free && request[0] == JoinRequest)
                            {
                                client.ReceiveTimeout = 0;
                                StartPeer(client);
                                continue;
                            }
                        }
                    }
                }
                catch (SocketException) { }
                client.Dispose();
            }
        }

        void StartPeer(Socket socket)
        {
            peer = socket;
            new Thread(() => ReadLoop(socket)) { IsBackground = true, Name = "NetworkSession reader" }.Start();
        }

        // Background reader: queues each framed packet for the local gamer until the peer goes away.
        void ReadLoop(Socket socket)
        {
            byte[] header = new byte[4];
            try
            {
                while (ReadExactly(socket, header))
                {
                    int length = BinaryPrimitives.ReadInt32LittleEndian(header);
                    if (length < 0 || length > MaxPacketBytes)
                        break;
                    byte[] packet = new byte[length];
                    if (!ReadExactly(socket, packet))
                        break;
                    localGamer.Incoming.Enqueue(packet);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            peerClosed = true;
        }

        static bool ReadExactly(Socket socket, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = socket.Receive(buffer, read, buffer.Length - read, SocketFlags.None);
                if (count == 0)
                    return false;
                read += count;
            }
            return true;
        }

        internal void Send(byte[] payload)
        {
            Socket socket = peer;
            if (socket == null || peerClosed)
                return;
            byte[] frame = new byte[4 + payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, payload.Length);
            Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
            try
            {
                socket.Send(frame);
            }
            catch (SocketException) { peerClosed = true; }
            catch (ObjectDisposedException) { peerClosed = true; }
        }

        // Raises GamerJoined once the peer is connected and SessionEnded once it has gone
        // (after its last packets have been read, or after a short grace period).
        public void Update()
        {
            if (disposed || SessionState == NetworkSessionState.Ended)
                return;

            if (!joinRaised && peer != null)
            {
                joinRaised = true;
                remoteList.Add(remoteGamer);
                EventHandler<GamerJoinedEventArgs> joined = GamerJoined;
                if (joined != null)
                    joined(this, new GamerJoinedEventArgs(remoteGamer));
            }

            // Losing the peer ends the session on both sides here, unlike XNA, where a departing
            // gamer raises GamerLeft. When packets are still queued, the end waits until they are
            // read or until 2000 ms have passed since Update first saw the close.
            if (joinRaised && peerClosed)
            {
                long now = Environment.TickCount64;
                if (closedSeenAt < 0)
                    closedSeenAt = now;
                if (localGamer.IsDataAvailable && now - closedSeenAt < EndGraceMs)
                    return;
                remoteList.Clear();
                SessionState = NetworkSessionState.Ended;
                EventHandler<NetworkSessionEndedEventArgs> ended = SessionEnded;
                if (ended != null)
                    ended(this, new NetworkSessionEndedEventArgs());
            }
        }

        public void EndGame()
        {
            if (SessionState == NetworkSessionState.Playing)
                SessionState = NetworkSessionState.Lobby;
        }

        public void Dispose()
        {
            Socket closingListener, closingPeer;
            lock (gate)
            {
                if (disposed)
                    return;
                disposed = true;
                closingListener = listener;
                closingPeer = peer;
            }
            SessionState = NetworkSessionState.Ended;
            if (closingListener != null)
                closingListener.Dispose();
            if (closingPeer != null)
            {
                try { closingPeer.Shutdown(SocketShutdown.Both); }
                catch (SocketException) { }
                closingPeer.Dispose();
            }
        }

        // Runs work on the thread pool; the callback is invoked only after Begin* has returned.
        sealed class AsyncOperation : IAsyncResult
        {
            readonly ManualResetEvent done = new ManualResetEvent(false);
            readonly ManualResetEventSlim begun = new ManualResetEventSlim(false);
            volatile bool completed;
            object result;
            Exception error;

            AsyncOperation(object state) { AsyncState = state; }

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return completed; } }

            public static IAsyncResult Start(Func<object> work, AsyncCallback callback, object state)
            {
                AsyncOperation operation = new AsyncOperation(state);
                ThreadPool.QueueUserWorkItem(_ => operation.Run(work, callback));
                operation.begun.Set();
                return operation;
            }

            void Run(Func<object> work, AsyncCallback callback)
            {
                try { result = work(); }
                catch (Exception e) { error = e; }
                completed = true;
                done.Set();
                begun.Wait();
                Thread.Sleep(CallbackDelayMs); // let the caller store the returned IAsyncResult first
                if (callback != null)
                    callback(this);
            }

            public object End()
            {
                done.WaitOne();
                if (error != null)
                    ExceptionDispatchInfo.Capture(error).Throw();
                return result;
            }
        }
    }
}
