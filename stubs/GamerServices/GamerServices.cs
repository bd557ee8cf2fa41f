/*
 * Stand-in for XNA's Microsoft.Xna.Framework.GamerServices: the console's sign-in and marketplace
 * service is not here. GUNSLOADED_GAMERTAG signs that profile in on controller One from the start;
 * Guide.ShowSignIn signs in that gamertag, else the user's login name. The marketplace always
 * answers unpaid (trial mode) and sells nothing. The guide never shows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static bool trialMode = true;

        public static bool IsTrialMode { get { return trialMode; } }

        public static bool IsVisible { get { return false; } }

        /// <summary>
        /// Signs in at once on controller One and ignores both arguments, replacing any gamer
        /// already there, unlike XNA, which opens the sign-in guide and completes the sign-in
        /// later.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            string gamertag = Environment.GetEnvironmentVariable("GUNSLOADED_GAMERTAG");
            Gamer.SignedInGamers.SignIn(PlayerIndex.One, string.IsNullOrEmpty(gamertag) ? Environment.UserName : gamertag);
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// The callback runs on the calling thread with an already completed task before this
        /// method returns, unlike XNA, which shows a device selector first.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            Task<StorageDevice> task = Task.FromResult(StorageDevice.FromSetting());
            if (callback != null)
                callback(task);
            return task;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }
    }

    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedIn = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }

        public static SignedInGamerCollection SignedInGamers { get { return signedIn; } }
    }

    public sealed class GamerPrivileges
    {
        public bool AllowOnlineSessions { get { return true; } }
        public bool AllowPurchaseContent { get { return true; } }
    }

    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(PlayerIndex index, string gamertag)
        {
            PlayerIndex = index;
            Gamertag = gamertag;
            Privileges = new GamerPrivileges();
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get { return true; } }
        public GamerPrivileges Privileges { get; private set; }
    }

    public sealed class SignedInGamerCollection
    {
        readonly List<SignedInGamer> gamers = new List<SignedInGamer>();

        internal SignedInGamerCollection()
        {
            string gamertag = Environment.GetEnvironmentVariable("GUNSLOADED_GAMERTAG");
            if (!string.IsNullOrEmpty(gamertag))
                SignIn(PlayerIndex.One, gamertag);
        }

        internal void SignIn(PlayerIndex index, string gamertag)
        {
            gamers.RemoveAll(g => g.PlayerIndex == index);
            gamers.Add(new SignedInGamer(index, gamertag));
        }

        public int Count { get { return gamers.Count; } }

        public SignedInGamer this[int index] { get { return gamers[index]; } }

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers.Find(g => g.PlayerIndex == index); }
        }
    }
}
