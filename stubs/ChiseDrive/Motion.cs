/*
 * Stand-in for the ChiseDrive engine's motion, camera, worlds and particle settings (not
 * available), written from their callers.
 */
using System;
using ChiseDrive.Cameras;
using ChiseDrive.Units;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ChiseDrive.Motion
{
    /// <summary>
    /// Moves the unit it follows toward a destination.
    /// </summary>
    public abstract class Locomotion
    {
        protected Unit follow;

        protected Locomotion(Unit owner)
        {
            follow = owner;
        }

        public float MaxSpeed { get; set; }
        public float TurnRate { get; set; }
        public float AccelerationRate { get; set; }
        public float Throttle { get; set; }
        public Vector3 Destination { get; private set; }

        public virtual void MoveTo(Vector3 destination) { Destination = destination; }

        public virtual Locomotion Clone(UnitEX owner)
        {
            Locomotion copy = (Locomotion)MemberwiseClone();
            copy.follow = owner;
            return copy;
        }

        public abstract void Update(Time elapsed);
    }

    /// <summary>
    /// Flies straight toward its destination, at most MaxSpeed a frame, keeping its Facing;
    /// FlipY rolls it over for the ships that face right.
    /// </summary>
    public class Direct : Locomotion
    {
        public Direct(Unit owner) : base(owner)
        {
            Facing = Quaternion.Identity;
            MoveTo(owner.Position);
        }

        public Quaternion Facing { get; set; }
        public bool FlipY { get; set; }

        public override void Update(Time elapsed)
        {
            Vector3 toGo = Destination - follow.Position;
            float step = MaxSpeed * elapsed;
            if (toGo.Length() > step && toGo.Length() > 0f)
                toGo = Vector3.Normalize(toGo) * step;
            follow.Position += toGo;
            follow.Rotation = FlipY ? Facing * Quaternion.CreateFromAxisAngle(Vector3.Forward, MathHelper.Pi) : Facing;
            follow.ApplyTransform();
        }
    }

    /// <summary>
    /// Pushes the unit ahead along its facing at Throttle times MaxSpeed.
    /// </summary>
    public class SimpleThrust : Locomotion
    {
        public SimpleThrust(Unit owner) : base(owner) { }

        public override void Update(Time elapsed)
        {
            follow.Position += Vector3.Transform(Vector3.Forward, follow.Rotation) * MaxSpeed * Throttle * elapsed;
            follow.ApplyTransform();
        }
    }
}

namespace ChiseDrive.Cameras
{
    public class CameraShot
    {
        public CameraShot(Vector3 position, Vector3 focus, float fieldOfView)
        {
            Position = position;
            Focus = focus;
            FieldOfView = fieldOfView;
        }

        public Vector3 Position { get; private set; }
        public Vector3 Focus { get; private set; }

        /// <summary>
        /// Vertical field of view in degrees.
        /// </summary>
        public float FieldOfView { get; private set; }
    }

    public class Camera
    {
        readonly Game game;
        CameraShot shot = new CameraShot(new Vector3(0, 0, 30), Vector3.Zero, 25);

        public Camera(Game game)
        {
            this.game = game;
            Up = Vector3.Up;
        }

        public Vector3 Up { get; set; }
        public Vector3 Position { get { return shot.Position; } }
        public Vector3 Right { get { return Vector3.Normalize(Vector3.Cross(shot.Focus - shot.Position, Up)); } }

        public Matrix View { get { return Matrix.CreateLookAt(shot.Position, shot.Focus, Up); } }

        public Matrix Projection
        {
            get
            {
                Viewport viewport = game.GraphicsDevice.Viewport;
                return Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(shot.FieldOfView), viewport.AspectRatio, 1f, 100000f);
            }
        }

        /// <summary>
        /// Moves to the shot; every caller asks for a cut of a frame or none, so it cuts at once.
        /// </summary>
        public void ShotTransition(CameraShot shot, Time time)
        {
            this.shot = shot;
        }

        public bool InFront(Vector3 point)
        {
            return Vector3.Dot(point - shot.Position, shot.Focus - shot.Position) > 0f;
        }

        public Vector2 GameToScreen(Vector3 point)
        {
            Vector3 screen = game.GraphicsDevice.Viewport.Project(point, Projection, View, Matrix.Identity);
            return new Vector2(screen.X, screen.Y);
        }
    }
}

namespace ChiseDrive.World
{
    /// <summary>
    /// A level's backdrop: a colour and a field of stars far behind the action.
    /// </summary>
    public class GameWorld
    {
        const float Tile = 3000f;

        Vector3[] stars = new Vector3[0];

        public Color BackgroundColor = Color.Black;
        [ContentSerializer(Optional = true)] public Color StarColor = Color.White;
        [ContentSerializer(Optional = true)] public int Stars;
        [ContentSerializer(Optional = true)] public float Depth = -2000f;

        [ContentSerializerIgnore]
        public bool Visible { get; set; }

        public void Initialize(ChiseDriveGame game)
        {
            Random random = new Random(Stars);
            stars = new Vector3[Stars];
            for (int i = 0; i < Stars; i++)
                stars[i] = new Vector3((float)random.NextDouble() * Tile, ((float)random.NextDouble() - 0.5f) * Tile * 0.6f, Depth);
        }

        internal void Draw(SpriteBatch batch, Camera camera, Texture2D blank)
        {
            if (!Visible)
                return;
            float tileStart = (float)Math.Floor(camera.Position.X / Tile) * Tile;
            for (float x = tileStart - Tile; x <= tileStart + Tile; x += Tile)
                foreach (Vector3 star in stars)
                {
                    Vector3 point = star + new Vector3(x, 0, 0);
                    if (camera.InFront(point))
                        batch.Draw(blank, camera.GameToScreen(point), null, StarColor, 0f, Vector2.Zero, 2f, SpriteEffects.None, 0f);
                }
        }
    }
}

namespace ChiseDrive.Particles
{
    /// <summary>
    /// One kind of explosion puff: its colour, how long it lasts in frames, and its size over
    /// that time as a multiple of the exploding unit's radius.
    /// </summary>
    public class ParticleEmitterSettings
    {
        public Color Color = Color.White;
        public float Duration = 30f;
        public float StartSize = 1f;
        public float EndSize = 2f;
    }

    public static class ParticleSystem
    {
        /// <summary>
        /// Runs every explosion on by the given time, so a long step clears them all.
        /// </summary>
        public static void UpdateAll(Time elapsed)
        {
            Explosion.UpdateAll(elapsed);
        }
    }
}
