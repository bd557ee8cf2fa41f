/*
 * Stand-in for the ChiseDrive engine's game loop (not available), written from its callers: a
 * 1280x720 MonoGame game that runs UpdateInitialize on its first update, then dispatches by
 * GameState, updates players, units and shots during play, and draws the world, the units as
 * blank placeholders through the camera, and every visible 2D sprite and label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChiseDrive.Cameras;
using ChiseDrive.Graphics;
using ChiseDrive.Input;
using ChiseDrive.Storage;
using ChiseDrive.Units;
using ChiseDrive.World;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace ChiseDrive
{
    public abstract class ChiseDriveGame : Game
    {
        readonly GraphicsDeviceManager graphics;
        readonly List<Unit> units = new List<Unit>();
        SpriteBatch batch;
        bool initialized;

        protected ChiseDriveGame(string title)
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
            Window.Title = title;
            Players = new List<Player>();
            Camera = new Camera(this);
            TimeSkew = 1f;
        }

        public Settings Settings { get; set; }
        public bool Force2D { get; set; }
        public PostProcessSettings PostProcessSettings { get; set; }
        public GameState GameState { get; set; }
        public AudioEngine AudioEngine { get; set; }
        public List<Player> Players { get; private set; }
        public GameWorld World { get; set; }
        public Camera Camera { get; private set; }

        /// <summary>
        /// Scales the time that passes during play.
        /// </summary>
        public float TimeSkew { get; set; }

        /// <summary>
        /// The active units.
        /// </summary>
        public IEnumerable<Unit> Units { get { return units.Where(u => u.Active); } }

        /// <summary>
        /// A one-pixel white texture the placeholders are drawn with.
        /// </summary>
        public Texture2D Blank { get; private set; }

        internal void Register(Unit unit) { units.Add(unit); }
        internal void Unregister(Unit unit) { units.Remove(unit); }

        /// <summary>
        /// Tells every player of a unit event.
        /// </summary>
        public void SendEvent(string name, UnitEvent e)
        {
            foreach (Player player in Players)
                player.NewEvent(name, e);
        }

        protected override void Initialize()
        {
            if (Settings != null)
            {
                graphics.PreferredBackBufferWidth = Settings.PreferredWidth;
                graphics.PreferredBackBufferHeight = Settings.PreferredHeight;
                graphics.ApplyChanges();
            }
            base.Initialize();
        }

        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            Blank = new Texture2D(GraphicsDevice, 1, 1);
            Blank.SetData(new[] { Color.White });
        }

        protected virtual void UpdateInitialize(Time elapsed)
        {
            TimeSkew = 1f;
        }

        protected virtual void UpdateMenu(Time elapsed) { }

        protected virtual void UpdateLoad(Time elapsed) { }

        protected virtual void UpdatePause(Time elapsed) { }

        protected virtual void ProcessMenuInput(Instruction instruction) { }

        protected virtual void UpdatePlay(Time elapsed)
        {
            Time play = elapsed * TimeSkew;
            foreach (Player player in Players.ToArray())
                player.Update(play);
            foreach (Unit unit in units.ToArray())
                if (unit.Active)
                    unit.Update(play);
            Shot.UpdateAll(play);
            Explosion.UpdateAll(play);
        }

        protected override void Update(GameTime gameTime)
        {
            Time elapsed = Time.FromGameTime(gameTime);
            if (!initialized)
            {
                initialized = true;
                UpdateInitialize(elapsed);
            }
            else
            {
                switch (GameState)
                {
                    case GameState.Menu: UpdateMenu(elapsed); break;
                    case GameState.Load: UpdateLoad(elapsed); break;
                    case GameState.ShowMenu: UpdatePause(elapsed); break;
                    case GameState.Play: UpdatePlay(elapsed); break;
                }
            }

            if (AudioEngine != null)
                AudioEngine.Update();

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(World != null ? World.BackgroundColor : Color.Black);

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            World?.Draw(batch, Camera, Blank);
            foreach (Unit unit in units)
                if (unit.Active && unit.Visible)
                    unit.Draw(batch, Camera, Blank);
            Shot.DrawAll(batch, Camera);
            Explosion.DrawAll(batch, Camera, Blank);
            batch.End();

            batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            Drawable2D.DrawAll(batch);
            batch.End();

            base.Draw(gameTime);
        }
    }
}
