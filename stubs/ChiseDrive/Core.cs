/*
 * Stand-in for the ChiseDrive engine (not available), written from its callers: time counted in
 * 60 Hz frames, timers and cooldowns, math helpers, players and debug output.
 */
using System;
using Microsoft.Xna.Framework;

namespace ChiseDrive
{
    /// <summary>
    /// A span of game time in 60 Hz frames.
    /// </summary>
    public struct Time
    {
        public const float FramesPerSecond = 60f;
        readonly float frames;

        Time(float frames)
        {
            this.frames = frames;
        }

        public static Time Zero { get { return new Time(0f); } }
        public static Time Unit { get { return new Time(1f); } }

        public static Time FromFrames(float frames) { return new Time(frames); }
        public static Time FromSeconds(float seconds) { return new Time(seconds * FramesPerSecond); }
        public static Time FromGameTime(GameTime gameTime) { return new Time((float)gameTime.ElapsedGameTime.TotalSeconds * FramesPerSecond); }

        public static implicit operator float(Time time) { return time.frames; }
        public static implicit operator Time(float frames) { return new Time(frames); }

        public override string ToString() { return frames.ToString(); }
    }

    /// <summary>
    /// Counts down to zero and stays there.
    /// </summary>
    public struct Timer
    {
        readonly float remaining;

        Timer(float remaining)
        {
            this.remaining = Math.Max(0f, remaining);
        }

        public bool IsZero { get { return remaining <= 0f; } }

        public static implicit operator Timer(Time time) { return new Timer(time); }
        public static Timer operator -(Timer timer, Time elapsed) { return new Timer(timer.remaining - elapsed); }
    }

    /// <summary>
    /// Ready once its period has passed since the last Trigger.
    /// </summary>
    public class Cooldown
    {
        readonly Time period;
        Time waited;

        public Cooldown(Time period)
        {
            this.period = period;
            waited = period;
        }

        public bool IsReady { get { return waited >= period; } }

        public void Trigger() { waited = 0f; }

        public void Update(Time elapsed) { waited = waited + elapsed; }

        /// <summary>
        /// Advances the cooldown and answers true once per period.
        /// </summary>
        public bool AutoTrigger(Time elapsed)
        {
            Update(elapsed);
            if (!IsReady)
                return false;
            Trigger();
            return true;
        }
    }

    public static class Helper
    {
        static readonly Random random = new Random();

        public static float Randomf { get { return (float)random.NextDouble(); } }
        public static int Random { get { return random.Next(); } }

        public static void Clamp(ref float value, float min, float max) { value = MathHelper.Clamp(value, min, max); }
        public static void Clamp(ref int value, int min, int max) { value = Math.Min(Math.Max(value, min), max); }

        /// <summary>
        /// Moves value a share (rate per frame) of the way to target.
        /// </summary>
        public static void EaseTo(ref float value, float target, float rate, Time elapsed)
        {
            value += (target - value) * MathHelper.Clamp(rate * elapsed, 0f, 1f);
        }

        public static void EaseTo(ref Vector3 value, Vector3 target, float rate, Time elapsed)
        {
            value += (target - value) * MathHelper.Clamp(rate * elapsed, 0f, 1f);
        }

        /// <summary>
        /// Wraps an angle into -Pi..Pi.
        /// </summary>
        public static float Radianize(float angle) { return MathHelper.WrapAngle(angle); }
        public static void Radianize(ref float angle) { angle = MathHelper.WrapAngle(angle); }

        /// <summary>
        /// Signed angle from b to a.
        /// </summary>
        public static float Theta(Vector2 a, Vector2 b)
        {
            return MathHelper.WrapAngle((float)(Math.Atan2(a.Y, a.X) - Math.Atan2(b.Y, b.X)));
        }

        /// <summary>
        /// The rotation that turns Forward to look from position at target.
        /// </summary>
        public static Quaternion RotateToFaceQuaternion(Vector3 position, Vector3 target, Vector3 up)
        {
            Vector3 forward = target - position;
            if (forward.LengthSquared() < 1e-8f)
                return Quaternion.Identity;
            forward.Normalize();
            if (Math.Abs(Vector3.Dot(forward, Vector3.Normalize(up))) > 0.999f)
                up = Math.Abs(forward.Z) < 0.9f ? Vector3.Backward : Vector3.Up;
            return Quaternion.CreateFromRotationMatrix(Matrix.CreateWorld(Vector3.Zero, forward, up));
        }

        public static Color HexToColor(string hex)
        {
            uint value = Convert.ToUInt32(hex, 16);
            return new Color((int)(value >> 16) & 0xFF, (int)(value >> 8) & 0xFF, (int)value & 0xFF);
        }
    }

    public enum GameState
    {
        Menu,
        Load,
        ShowMenu,
        Play,
    }

    /// <summary>
    /// Something that has a place and a facing another object can follow.
    /// </summary>
    public interface IFollow
    {
        Vector3 Position { get; }
        Quaternion Rotation { get; set; }
    }

    /// <summary>
    /// A participant updated by the game during play and told of unit events.
    /// </summary>
    public abstract class Player : IDisposable
    {
        protected Player(ChiseDriveGame game)
        {
        }

        public virtual void Update(Time elapsed) { }
        public virtual void Draw() { }
        public virtual void NewEvent(string Event, object o) { }
        public virtual void Dispose() { }
    }
}

namespace ChiseDrive.Debug
{
    public static class DebugText
    {
        public static void Write(string line)
        {
            Console.WriteLine(line);
        }
    }
}
