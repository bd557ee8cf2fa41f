/*
 * Swaps leaderboard entries with one other console over a SystemLink network session. It is driven
 * by a static Status string that callers set through StartDownload and CancelDownload. Each frame,
 * Update runs the state machine. With no session, CreateJoinSession makes four find attempts and
 * then hosts once. The async callbacks store the session and hook its events. Once a remote gamer
 * is present, both sides send count-prefixed batches of up to ten entries per frame, then a
 * boolean confirmation once everything has arrived. When both confirmations are done, Incoming is
 * imported into Game.Leaderboard and the session is torn down. Outgoing and Incoming must be
 * assigned before a remote gamer joins.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using ChiseDrive;

namespace GunsLoaded.UserInterface
{
    /// <summary>
    /// Runs as a GameComponent, so Update is driven by the game loop.
    /// </summary>
    class NetworkSharing : GameComponent
    {
        // Network Status
        const string Idle = "";
        /// <summary>
        /// Status texts double as state values: Update branches on string equality with these
        /// constants.
        /// </summary>
        const string Ending = "Finishing";
        const string NoConnect = "Unable to Find Updates";
        const string Searching="Searching for Rating Updates";
        const string TrialMode = "Rank Updates are Disabled for Trial Mode";
        const string Cancel = "Aborting";
        const string Downloading = "Sharing Rating Data";
        const string Updating = "Updating Rating Data";
        const string Hosting = "No Updates Found";

        /// <summary>
        /// Static, so StartDownload, CancelDownload and every instance share one state.
        /// </summary>
        private static string status = "";
        public static string Status{get{return status;}set{status=value;}}

        // parameters
        const int MaxSteps = 10;

        // network
        NetworkSession session = null;

        // network data
        public Leaderboard Outgoing { get; set; }
        /// <summary>
        /// Receives the peer's entries; it is cleared each time a gamer joins and imported once the
        /// transfer completes.
        /// </summary>
        public Leaderboard Incoming { get; set; }
        /// <summary>
        /// Count of leaderboard entries sent and received so far; each runs from 0 to
        /// Leaderboard.MaxList.
        /// </summary>
        int outgoingStep = 0, incomingStep = 0;
        /// <summary>
        /// Set true on a join and false once all entries are read. Update checks it when the
        /// session ends, to choose between importing and searching again.
        /// </summary>
        public bool stillReading = false;
        public bool stillWriting = false;
        public bool createPhase = true;

        // handy stuff
        GunsLoaded Game = null;
        /// <summary>
        /// Pending BeginCreate or BeginFind result. While it is non-null, Update will not start
        /// another attempt; the callbacks clear it once it completes.
        /// </summary>
        IAsyncResult NetworkResult = null;
        /// <summary>
        /// Each side sends its confirmation only after reading every entry, so both flags true
        /// means both sides hold complete data.
        /// </summary>
        bool confirmationSent = false, confirmationReceived = false;
        /// <summary>
        /// Triggered when hosting or searching starts. Update ends an unjoined session once both
        /// cooldowns report IsReady.
        /// </summary>
        Cooldown hostingWaitTime = new Cooldown(ChiseDrive.Time.FromSeconds(10));
        Cooldown joiningWaitTime = new Cooldown(ChiseDrive.Time.FromSeconds(1));

        // Packet Instructions
        PacketWriter packetWriter = new PacketWriter();
        PacketReader packetReader = new PacketReader();

        /// <summary>
        /// Find attempts left before hosting instead.
        /// </summary>
        int joincount = 4;
        public NetworkSharing(GunsLoaded game) : base(game)
        {
            Game = game;
        }

        /// <summary>
        /// Moves Status off Idle so Update begins finding or hosting.
        /// </summary>
        public static void StartDownload()
        {
            Status = Searching;
        }

        /// <summary>
        /// Update sees Cancel on its next pass, ends any session and returns to Idle.
        /// </summary>
        public static void CancelDownload()
        {
            Status = Cancel;
        }

        /// <summary>
        /// Starting from 4, four successive calls search (4 to 0) and the fifth hosts and resets
        /// the count, so peers alternate roles until one finds the other.
        /// </summary>
        void CreateJoinSession()
        {
            try
            {
                if (joincount <= 0)
                {
                    joincount = 4;

                    Status = Hosting;
                    hostingWaitTime.Trigger();
                    // Hosts a SystemLink session for at most one local and two total gamers.
                    // ProcessCreateResult receives the outcome.
                    NetworkResult = NetworkSession.BeginCreate(NetworkSessionType.SystemLink, 1, 2, new AsyncCallback(ProcessCreateResult), null);
                }
                else
                {
                    joincount--;

                    Status = Searching;
                    joiningWaitTime.Trigger();
                    // Searches for SystemLink sessions with one local gamer and default
                    // properties; ProcessJoinResult handles the outcome.
                    NetworkResult = NetworkSession.BeginFind(NetworkSessionType.SystemLink, 1, new NetworkSessionProperties(), new AsyncCallback(ProcessJoinResult), null);
                }
            }
            catch (Exception)
            {
                EndSession();
            }
            finally
            {
                // Forces Searching except after hosting or a caught failure, where EndSession has
                // set NoConnect.
                if(Status != NoConnect && Status != Hosting){Status = Searching;}
            }
        }

        /// <summary>
        /// Async callback: ends the create, stores the session and hooks its join and end events.
        /// </summary>
        private void ProcessCreateResult(IAsyncResult result)
        {
            try
            {
                if (NetworkResult != null)
                {
                    if (NetworkResult.IsCompleted)
                    {
                        session = NetworkSession.EndCreate(result);
                        session.GamerJoined += new EventHandler<GamerJoinedEventArgs>(GamerJoinedEventHandler);
                        session.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(SessionEndedEventHandler);
                    }
                }
            }
            catch (Exception)
            {
                EndSession();
            }
            finally
            {
                if (NetworkResult != null)
                {
                    if (NetworkResult.IsCompleted)
                    {
                        // Clearing the pending result lets Update start a new attempt if no
                        // session resulted.
                        NetworkResult = null;
                    }
                }
            }
        }

        /// <summary>
        /// Async callback: joins the first session found, if any; with none, session stays null and
        /// Update retries.
        /// </summary>
        private void ProcessJoinResult(IAsyncResult result)
        {
            try
            {
                if (NetworkResult != null)
                {
                    if (NetworkResult.IsCompleted)
                    {
                        // The found-session collection is disposed when the using block exits,
                        // after the join.
                        using (AvailableNetworkSessionCollection availableSessions = NetworkSession.EndFind(result))
                        if (availableSessions != null)
                        {
                            if (availableSessions.Count > 0)
                            {
                                session = NetworkSession.Join(availableSessions[0]);
                                session.GamerJoined += new EventHandler<GamerJoinedEventArgs>(GamerJoinedEventHandler);
                                session.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(SessionEndedEventHandler);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                EndSession();
            }
            finally
            {
                if (NetworkResult != null)
                {
                    if (NetworkResult.IsCompleted)
                    {
                        NetworkResult = null;
                    }
                }
            }
        }

        
        /// <summary>
        /// Each call sends at most one packet: either the next batch of entries or the one-time
        /// confirmation.
        /// </summary>
        private void SendPacket()
        {
            if (session.LocalGamers.Count > 0)
            {
                // The batch starts at MaxSteps (10) and is clamped against the entries remaining.
                // The count is written first so ReadPacket knows how many entries follow.
                if (outgoingStep < Leaderboard.MaxList)
                {
                    int remaining = Leaderboard.MaxList - outgoingStep;
                    int amount = MaxSteps;
                    Helper.Clamp(ref amount, 0, remaining);

                    packetWriter.Write(amount);

                    while (amount > 0)
                    {
                        packetWriter.Write(Outgoing.SaveData[outgoingStep].name);
                        packetWriter.Write(Outgoing.SaveData[outgoingStep].score1);
                        packetWriter.Write(Outgoing.SaveData[outgoingStep].score2);
                        packetWriter.Write(Outgoing.SaveData[outgoingStep].score3);

                        ++outgoingStep;
                        --amount;

                    }
                    // Marks writing done once the last entry is queued.
                    if (outgoingStep == Leaderboard.MaxList)
                    {
                        stillWriting = false;
                    }

                    // ReliableInOrder keeps batches in sequence, which the receiver's
                    // count-prefixed parsing depends on.
                    session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                }
                else
                {
                    if (!confirmationSent)
                    {
                        // Confirmation is withheld until every incoming entry has been read, so it
                        // signals "received all".
                        if (incomingStep == Leaderboard.MaxList)
                        {
                            packetWriter.Write(true);
                            confirmationSent = true;

                            session.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drains every queued packet for the local gamers, ignoring any packet sent by a local
        /// gamer.
        /// </summary>
        private void ReadPacket()
        {
            for (int i = 0; i < session.LocalGamers.Count; ++i)
            {
                LocalNetworkGamer gamer = session.LocalGamers[i];

                while (gamer.IsDataAvailable)
                {
                    NetworkGamer sender;

                    gamer.ReceiveData(packetReader, out sender);

                    if (!sender.IsLocal)
                    {
                        // Only the first local gamer's packets are parsed.
                        if (i <= 0)
                        {
                            // Until all entries have arrived, each packet is a count followed by
                            // entries; after that, the next packet is read as the confirmation
                            // boolean.
                            if (incomingStep < Leaderboard.MaxList)
                            {
                                int amount = packetReader.ReadInt32();
                                int remaining = Leaderboard.MaxList - incomingStep;
                                // The count is clamped against both MaxSteps and the entries still
                                // expected.
                                Helper.Clamp(ref amount, 0, Math.Min(MaxSteps, remaining));
                                while (amount > 0)
                                {
                                    Leaderboard.StoreableElement packet;

                                    packet.name = packetReader.ReadString();
                                    packet.score1 = packetReader.ReadInt32();
                                    packet.score2 = packetReader.ReadInt32();
                                    packet.score3 = packetReader.ReadInt32();

                                    if (incomingStep < Leaderboard.MaxList - 1)
                                        Incoming.AppendScore(packet);

                                    incomingStep++;
                                    --amount;
                                }
                                // Reading is complete at MaxList entries; Update then treats a
                                // session end as a finished transfer.
                                if (incomingStep == Leaderboard.MaxList)
                                {
                                    stillReading = false;
                                }
                            }
                            else
                            {
                                if (!confirmationReceived)
                                {
                                    confirmationReceived = packetReader.ReadBoolean();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets all transfer progress, sets NoConnect, and ends and disposes any session. Callers
        /// overwrite Status afterwards when they need another state.
        /// </summary>
        private void EndSession()
        {
            Status = NoConnect;

            stillReading = false;
            stillWriting = false;
            incomingStep = 0;
            outgoingStep= 0;
            confirmationSent = false;
            confirmationReceived = false;

            if (session != null)
            {
                if (session.SessionState == NetworkSessionState.Playing)
                {
                    session.EndGame();
                }
                session.Dispose();
                session = null;
            }
        }

        /// <summary>
        /// Per-frame state machine. It works only while a gamer is signed in and Status is not
        /// Idle.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (Gamer.SignedInGamers.Count > 0 && Status != Idle)
            {
                // After an import, Searching resumes once the leaderboard no longer reports
                // HasChanged.
                if (Status == Updating)
                {
                    if (!Game.Leaderboard.HasChanged)
                    {
                        Status = Searching;
                    }
                }
                else if (Status == Cancel)
                {
                    // Cancel ends the session and parks the component at Idle until StartDownload
                    // is called again.
                    EndSession();
                    Status = Idle;
                }
                else if (session == null)
                {
                    // Starts a new find or host only when no async attempt is pending.
                    if (NetworkResult == null)
                    {
                        CreateJoinSession();
                    }
                }
                else
                {
                    // Pumps the network session so packets and events are processed.
                    session.Update();

                    if (session.RemoteGamers.Count > 0)
                    {
                        // Progress from received entries using integer division; 30 of 100 entries
                        // gives "(30%)".
                        Status = "Sharing Rating Data ("+((incomingStep*100)/Leaderboard.MaxList).ToString()+"%)";
                        
                        if(!confirmationSent)
                        {
                            SendPacket(); // Send Packet
                        }
                        if (!confirmationReceived)
                        {
                            ReadPacket(); // ReadPacket
                        }

                        // Both confirmations mean the exchange is complete: import, tear down, and
                        // show Updating.
                        if(confirmationSent&&confirmationReceived)
                        {
                            Game.Leaderboard.Import(Incoming);

                            EndSession();
                            Status = Updating;
                        }
                    }
                    else if (Status == Ending)
                    {
                        // The session ended with no remote gamer left. If all entries were read,
                        // import them; otherwise discard and search again.
                        if (!stillReading)
                        {
                            Game.Leaderboard.Import(Incoming);

                            EndSession();
                            Status = Updating;
                        }
                        else
                        {
                            EndSession();
                            Status = Searching;
                        }
                    }
                    else
                    {
                        // No peer has joined before both cooldowns are ready, so the session is
                        // dropped and the next frame tries again.
                        if (joiningWaitTime.IsReady && hostingWaitTime.IsReady)
                        {
                            EndSession();
                        }
                    }
                }
            }

                // Runs every frame: unless some signed-in gamer may use online sessions, Status
                // becomes NoConnect.
                bool signedin = false;
                for (int i = 0; i < Gamer.SignedInGamers.Count; ++i)
                {
                    if (Gamer.SignedInGamers[i] != null)
                    {
                        if (Gamer.SignedInGamers[i].Privileges.AllowOnlineSessions)
                        {
                            signedin = true;
                        }
                    }
                }

                if (!signedin)
                {
                    Status = NoConnect;
                }


            // Trial mode overrides whatever state was set earlier in this pass.
            if (Guide.IsTrialMode)
            {
                Status = TrialMode;
            }

            // The cooldowns advance every frame, whatever the state.
            joiningWaitTime.Update(ChiseDrive.Time.FromGameTime(gameTime));
            hostingWaitTime.Update(ChiseDrive.Time.FromGameTime(gameTime));
            
            base.Update(gameTime);
        }

        /// <summary> 
        /// Event handler notifies us when a new gamer has joined the session.
        /// </summary> 
        private void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            // Disables voice from remote joiners; any exception there is swallowed so the reset
            // below still runs.
            try
            {
                if (e.Gamer != null)
                {
                    if (!e.Gamer.IsLocal)
                    {
                        if (session.LocalGamers.Count > 0)
                        {
                            foreach (LocalNetworkGamer i in session.LocalGamers)
                            {
                                i.EnableSendVoice(e.Gamer, false); // Prevent Packet warning
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Every join event restarts the transfer from zero with an empty incoming list.
            Incoming.ClearList();

            outgoingStep = 0;
            incomingStep = 0;

            stillReading = true;
            stillWriting = true;

            confirmationSent = false;
            confirmationReceived = false;
        }

        /// <summary> 
        /// Event handler notifies us when the network session has ended.
        /// </summary> 
        private void SessionEndedEventHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            // Update reacts to Ending on its next pass, once no remote gamers remain.
            Status = Ending;
        }
    }
}
