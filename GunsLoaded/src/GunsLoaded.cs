/*
 * Runs Guns Loaded on top of the ChiseDriveGame loop. A one-time initialization step builds the
 * audio, weapons, collision, the player and the menu world. After that the game moves between the
 * menu, load, play and pause-menu states. The first menu updates poll an asynchronous
 * storage-device choice; once it completes, the leaderboard and settings are read and a
 * network-sharing component is started. LoadLevel swaps in a level's world, music, events and
 * score owner and sets Load, which the next load update turns into play. LevelSuccess and
 * LevelFailed return to the menu world with a score screen, and the purchase flag keeps Update
 * from pausing while the Guide is visible.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using ChiseDrive;
using ChiseDrive.Storage;
using ChiseDrive.Units;
using ChiseDrive.Input;
using ChiseDrive.Particles;
using ChiseDrive.Physics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using ChiseDrive.Cameras;
using ChiseDrive.World;
using ChiseDrive.Graphics;

namespace GunsLoaded
{
    public class GunsLoaded : ChiseDriveGame
    {
        /// <summary>
        /// Game titles
        /// </summary>
        public const string Title = "Guns Loaded";
        /// <summary>
        /// Each level name is used twice: as the folder under Worlds/ that LoadLevel loads from,
        /// and as the switch label that picks the level's song.
        /// </summary>
        public const string Level1 = "Moon";
        public const string Level2 = "Mercury";
        public const string Level3 = "Nebula";
        
        /// <summary>
        /// Some sounds for the ships
        /// </summary>
        private SoundBank ShipSounds;

        /// <summary>
        /// Some sounds for impacting stuff/killing stuff
        /// </summary>
        private WaveBank Explosions;

        /// <summary>
        /// Audio
        /// </summary>
        private WaveBank UIBank;

        /// <summary>
        /// Looper for the menu settings
        /// </summary>
        private SongLooper looper;

        /// <summary>
        /// User
        /// </summary>
        UserInterface.User user;

        /// <summary>
        /// Menu world
        /// </summary>
        GameWorld menuWorld;

        /// <summary>
        /// Guns Menu
        /// </summary>
        UserInterface.GunsMenu CurrentMenu;

        /// <summary>
        /// Holds the pending storage-device selector call. Null means none has started, so
        /// LoadLeaderboard starts one on the next menu update.
        /// </summary>
        IAsyncResult result;
        /// <summary>
        /// Set while the trial purchase screen is up; while it is true, Update does not pause when
        /// the Guide opens. Pause(true) from play and both level-end methods clear it.
        /// </summary>
        bool purchase;

        /// <summary>
        /// Created and added as a component once the storage device is chosen. It sends Leaderboard
        /// out and receives into networkData.
        /// </summary>
        UserInterface.NetworkSharing leadershare;
        UserInterface.Leaderboard networkData;
        /// <summary>
        /// Set at the end of initialization and cleared only when the selector completes, so menu
        /// updates keep polling until then.
        /// </summary>
        bool loadLeaderboard;
        /// <summary>
        /// Stays null if the selector failed or has not finished. Leaderboard and settings reads
        /// and writes are handed whatever it holds.
        /// </summary>
        StorageDevice storageDevice;

        /// <summary>
        /// Hides the base Settings with the game's own type. The as cast gives null if the base
        /// holds any other Settings object, which is why the constructor stores a GunsSettings.
        /// </summary>
        new public GunsSettings Settings
        {
            get { return base.Settings as GunsSettings; }
            set { base.Settings = value; }
        }

        /// <summary>
        /// Leaderboard of top scores
        /// </summary>
        public UserInterface.Leaderboard Leaderboard { get; set; }

        /// <summary>
        /// Players score
        /// </summary>
        public static UserInterface.Score Score { get; set; }

        #region Components

        public GunsLoaded()
            : base(Title)
        {
            ChiseDrive.Graphics.SkyboxPane.SkyboxMotionModifier = 1f;
            Force2D = true;
            Settings = new GunsSettings(Title);
        }
        #endregion

        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        /// Pausing changes state only from Play: it switches to ShowMenu, builds the pause screen
        /// and clears purchase. Unpausing returns to Play only from ShowMenu. user.Pause is set in
        /// every case, so Pause(true) outside play still pauses the user without showing a menu.
        /// </summary>
        public void Pause(bool value)
        {
            user.Pause = value;

            if (value && GameState == GameState.Play)
            {
                GameState = GameState.ShowMenu;
             
                CurrentMenu = new UserInterface.GunsMenu(UserInterface.GunsMenu.Screen.Pause);

                purchase = false;
            }

            if (!value && GameState == GameState.ShowMenu)
            {
                GameState = GameState.Play;

            }
        }

        /// <summary>
        /// Does nothing outside trial mode. In trial mode the user is always paused, but the
        /// purchase screen replaces the state only from Play. The GUI is then hidden and advanced
        /// by one second of time.
        /// </summary>
        public void TryShowPurchase()
        {
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                user.Pause = true;
                if (GameState == GameState.Play)
                {
                    purchase = true;
                    GameState = GameState.ShowMenu;
                    CurrentMenu = new UserInterface.GunsMenu(UserInterface.GunsMenu.Screen.PurchaseGame);
                    user.GUI.Visible = false;
                    user.GUI.Update(Time.FromSeconds(1));
                }
            }
        }

        /// <summary>
        /// Order matters here. The audio engine must exist before the banks built from it, and
        /// ShipSounds before the explosion and weapon systems that share it. GunsMenu.Initialize
        /// must come before the user, which takes the menu's CurrentController. The leaderboard
        /// read is not done here; loadLeaderboard defers it to UpdateMenu.
        /// </summary>
        protected override void UpdateInitialize(Time elapsed)
        {
            base.UpdateInitialize(elapsed);
            PostProcessSettings = new PostProcessSettings("GunsLoaded", .9f, 3f, 3f, 1, 1.5f, 1f, 0f, 0f);

            UserInterface.GunsMenu.Initialize(this);
            //Create a new gunsmenu and display the main title screen
            CurrentMenu = new UserInterface.GunsMenu(UserInterface.GunsMenu.Screen.Title);

            //Set the game state
            GameState = GameState.Menu;

            Score = new UserInterface.Score();

            #region SOUND INIT
            AudioEngine = new AudioEngine("Content/Audio/sfx.xgs");

            //Load the audio banks
            Explosions = new WaveBank(AudioEngine, "Content/Audio/Explosions.xwb");
            ShipSounds = new SoundBank(AudioEngine, "Content/Audio/ShipSounds.xsb");
            UIBank = new WaveBank(AudioEngine, "Content/Audio/UI.xwb");
            UserInterface.GunsMenu.MenuSounds = new SoundBank(AudioEngine, "Content/Audio/UI.xsb");
            #endregion

            #region GAME META INIT

            // The looper is added to Components, and its Update is also called from this class's
            // Update override. It needs the audio engine, so its Initialize comes after
            // AudioEngine is set.
            looper = new SongLooper(this);
            Components.Add(looper);

            looper.Initialize(AudioEngine);

            looper.PlaySong("Song3");

            #endregion

            #region INITIALIZE UNIT PARTICLE/BULLETS

            //Bullets
            Bullet.Initialize(this, "Effects/PositionTexture", "Textures/bullet");

            //Lasers
            Laser.Initialize(this, "Effects/PositionColorTexture", "Textures/laser");

            //Particles
            Explosion.Initialize(this,
                ShipSounds,
                Content.Load<ParticleEmitterSettings>("Particles/ExplosionFireSettings"),
                Content.Load<ParticleEmitterSettings>("Particles/ExplosionSmokeSettings"),
                Content.Load<ParticleEmitterSettings>("Particles/ExplosionDebrisSettings")
                );

            #endregion

            #region UNIT WEAPON SETTINGS

            ChiseDrive.Units.BulletSystem.SoundBank = ShipSounds;
            ChiseDrive.Units.LaserSystem.SoundBank = ShipSounds;
            ChiseDrive.Units.MissileSystem.SoundBank = ShipSounds;

            #endregion

            #region COLLISIONATOR INIT

            Components.Add(new ChiseDrive.Physics.Collisionator5000(this));

            #endregion

            #region USER INIT

            user = new UserInterface.User(this, UserInterface.GunsMenu.CurrentController);
            Players.Add(user);

            #endregion
            
            //Show a leaderboard
            Leaderboard = new UserInterface.Leaderboard(Title, false);
            // networkData is a second leaderboard, built with true instead of false.
            // NetworkSharing uses it as its incoming side.
            networkData = new UserInterface.Leaderboard(Title, true);

            // The menu world is kept in menuWorld so the level-end methods can switch back to it
            // without loading it again.
            menuWorld = Content.Load<GameWorld>("Worlds/Menu/settings");
            menuWorld.Initialize(this);
            World = menuWorld;

            loadLeaderboard = true;
        }

        /// <summary>
        /// Called on each menu update while loadLeaderboard is set, and works in two phases. First
        /// it starts the storage-device selector; if that throws, result stays null and the next
        /// call tries again. Later calls wait for IsCompleted, then end the call and swallow any
        /// error. The finally block runs whether or not ending succeeded: it clears the flags,
        /// reads the leaderboard and settings from whatever storageDevice holds, and creates and
        /// adds the NetworkSharing component.
        /// </summary>
        private void LoadLeaderboard()
        {
            if (result == null)
            {
                try
                {
                    result = Microsoft.Xna.Framework.GamerServices.Guide.BeginShowStorageDeviceSelector(null, null);
                }
                catch
                {
                    result = null;
                }
            }
            else
            {
                if (result.IsCompleted)
                {
                    try
                    {
                        try
                        {
                            storageDevice = Microsoft.Xna.Framework.GamerServices.Guide.EndShowStorageDeviceSelector(result);
                        }
                        catch
                        {
                            
                        }
                    }
                    finally
                    {
                        result = null;
                        loadLeaderboard = false;

                        Leaderboard.TryRead(storageDevice);
                        Settings.TryRead(storageDevice);

                        leadershare = new UserInterface.NetworkSharing(this);
                        leadershare.Outgoing = Leaderboard;
                        leadershare.Incoming = networkData;

                        Components.Add(leadershare);
                    }
                }
            }
        }

        /// <summary>
        /// Writes to the device chosen in LoadLeaderboard, which may still be null if no choice was
        /// made or the choice failed.
        /// </summary>
        public void SaveLeaderboard()
        {
            Leaderboard.TryWrite(storageDevice);
        }

        /// <summary>
        /// menuWorld is made visible again on every menu update, because LoadLevel hides it.
        /// </summary>
        protected override void UpdateMenu(Time elapsed)
        {
            if (loadLeaderboard)
            {
                LoadLeaderboard();
            }

            if (!menuWorld.Visible)
            {
                menuWorld.Visible = true;
            }

            base.UpdateMenu(elapsed);

            CurrentMenu.Update(elapsed);
        }

        /// <summary>
        /// Sets up a level from its name. For example, "Mercury" loads Worlds/Mercury/settings and
        /// Worlds/Mercury/events and plays Song2. A name that matches no constant still loads its
        /// folders but leaves the current song playing.
        /// </summary>
        public void LoadLevel(string level)
        {
            menuWorld.Visible = false;

            World = Content.Load<GameWorld>("Worlds/" + level + "/settings");
            World.Initialize(this);

            switch (level)
            {
                case Level1:
                    {
                        looper.PlaySong("Song1");
                        break;
                    }
                case Level2:
                    {
                        looper.PlaySong("Song2");
                        break;
                    }
                case Level3:
                    {
                        looper.PlaySong("Song3");
                        break;
                    }
            }

            Score.Level = level;

            // The score's owner is the gamertag of the gamer signed in on the menu's current
            // controller, or Guest when no one is signed in there.
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[UserInterface.GunsMenu.CurrentController] != null)
            {
                Score.PlayerName = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[UserInterface.GunsMenu.CurrentController].Gamertag;
            }
            else
            {
                Score.PlayerName = "Guest";
            }
            user.SetPlayerController(UserInterface.GunsMenu.CurrentController);
            user.EventSystem = Content.Load<UserInterface.EventSystem>("Worlds/" + level + "/events");
            user.Reset();

            // Shots and explosions from the last level are reset, and all particle systems are
            // advanced ten seconds at once before the new level starts.
            Bullet.Reset();
            Laser.Reset();
            ChiseDrive.Units.Explosion.ResetAll();

            ParticleSystem.UpdateAll(Time.FromSeconds(10));

            // The Load state makes the next update run UpdateLoad, which starts play.
            GameState = GameState.Load;
        }

        /// <summary>
        /// Returns to the menu world and a score screen. Unlike LevelFailed, it does not call
        /// user.ForceEnd.
        /// </summary>
        public void LevelSuccess()
        {
            World.Visible = false;
            World = menuWorld;
            menuWorld.Visible = true;

            GameState = GameState.Menu;

            CurrentMenu = new UserInterface.GunsMenu(UserInterface.GunsMenu.Screen.ScoreLevel);
            looper.PlaySong("Song3");

            purchase = false;
        }

        /// <summary>
        /// Ends the user's run with ForceEnd, then returns to the menu world and score screen the
        /// same way LevelSuccess does.
        /// </summary>
        public void LevelFailed()
        {
            user.ForceEnd();
            World.Visible = false;
            World = menuWorld;
            menuWorld.Visible = true;

            GameState = GameState.Menu;
            CurrentMenu = new UserInterface.GunsMenu(UserInterface.GunsMenu.Screen.ScoreLevel);
            looper.PlaySong("Song3");

            purchase = false;
        }

        /// <summary>
        /// Lasts a single update. It runs the base initialization step rather than the base load
        /// step, resets the score, shows the level world and moves to Play.
        /// </summary>
        protected override void UpdateLoad(Time elapsed)
        {
            base.UpdateInitialize(elapsed);

            Score.Reset();
            GameState = GameState.Play;
            World.Visible = true;
        }

        /// <summary>
        /// While in ShowMenu, the current menu (pause or purchase screen) is updated after the base
        /// pause step.
        /// </summary>
        protected override void UpdatePause(Time elapsed)
        {
            base.UpdatePause(elapsed);
            CurrentMenu.Update(elapsed);
        }

        /// <summary>
        /// Leaderboard and looper are created only in UpdateInitialize, so they are checked for
        /// null in case they do not exist yet.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (Leaderboard != null)
            {
                Leaderboard.UpdateImport();
            }
            //If the guide is visible and we arent paused, pause.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible && (GameState != GameState.ShowMenu) && !purchase)
            {
                // Pauses when the Guide is shown, unless a menu is already up or purchase is set.
                Pause(true);
            }
            
            if (looper != null)
            {
                looper.Update(gameTime);
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// ExitGame quits. ResumeGame returns straight to Play without going through Pause(false),
        /// so user.Pause is left as it was. Other instruction types are ignored.
        /// </summary>
        protected override void ProcessMenuInput(Instruction instruction)
        {
            switch (instruction.Type)
            {
                case "ExitGame":
                    {
                        Exit();
                        break;
                    }
                case "ResumeGame":
                    {
                        GameState = GameState.Play;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }


        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
