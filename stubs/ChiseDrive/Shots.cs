/*
 * Stand-in for the ChiseDrive engine's projectiles, explosions and collisions (not available),
 * written from their callers: shots fly straight from their mount toward the aim point, the
 * Collisionator5000 hits a unit whose faction the shooter's faction hates and damages it, and a
 * unit that dies by explosion leaves fire, smoke and debris puffs.
 */
using System;
using System.Collections.Generic;
using ChiseDrive.Cameras;
using ChiseDrive.Particles;
using ChiseDrive.Units;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace ChiseDrive.Units
{
    /// <summary>
    /// One projectile in flight. Size zero draws a laser beam, otherwise a round of that size.
    /// </summary>
    public class Shot
    {
        static readonly List<Shot> flying = new List<Shot>();

        Shot() { }

        public Unit Owner { get; private set; }
        public ID By { get; private set; }
        public Vector3 Position { get; private set; }
        public Vector3 Previous { get; private set; }
        public Vector3 Velocity { get; private set; }
        public float Damage { get; private set; }
        public float Size { get; private set; }
        Time life;

        public static IEnumerable<Shot> Flying { get { return flying; } }

        internal static void Launch(WeaponSystem system, Weapon weapon, float size)
        {
            Vector3 direction = weapon.Target - weapon.Mount.Position;
            if (direction.LengthSquared() == 0f)
                direction = Vector3.Right;
            direction.Normalize();
            direction = Vector3.Transform(direction, Matrix.CreateRotationZ((Helper.Randomf - 0.5f) * system.FireArc));
            float speed = Math.Max(weapon.Speed, 1f);
            flying.Add(new Shot
            {
                Owner = system.Owner,
                By = weapon.FiredBy,
                Position = weapon.Mount.Position,
                Previous = weapon.Mount.Position,
                Velocity = direction * speed,
                Damage = system.Damage,
                Size = size,
                life = system.Range / speed,
            });
        }

        public void Remove() { flying.Remove(this); }

        public static void Clear() { flying.Clear(); }

        public static void UpdateAll(Time elapsed)
        {
            foreach (Shot shot in flying.ToArray())
            {
                shot.Previous = shot.Position;
                shot.Position += shot.Velocity * elapsed;
                shot.life = shot.life - elapsed;
                if (shot.life <= 0f)
                    flying.Remove(shot);
            }
        }

        internal static void DrawAll(SpriteBatch batch, Camera camera)
        {
            foreach (Shot shot in flying)
            {
                if (!camera.InFront(shot.Position))
                    continue;
                Vector2 head = camera.GameToScreen(shot.Position);
                if (shot.Size > 0f)
                {
                    Texture2D texture = Bullet.Texture;
                    batch.Draw(texture, head, null, Color.Yellow, 0f, new Vector2(texture.Width, texture.Height) / 2f, shot.Size / texture.Width, SpriteEffects.None, 0f);
                }
                else
                {
                    Texture2D texture = Laser.Texture;
                    Vector2 tail = camera.GameToScreen(shot.Position - shot.Velocity * 2f);
                    Vector2 along = head - tail;
                    batch.Draw(texture, tail, null, Color.Red, (float)Math.Atan2(along.Y, along.X), new Vector2(0f, texture.Height / 2f),
                        new Vector2(along.Length() / texture.Width, 1f), SpriteEffects.None, 0f);
                }
            }
        }
    }

    public static class Bullet
    {
        public static Texture2D Texture { get; private set; }

        public static void Initialize(ChiseDriveGame game, string effect, string texture)
        {
            Texture = game.Content.Load<Texture2D>(texture);
        }

        public static void Reset() { Shot.Clear(); }
    }

    public static class Laser
    {
        public static Texture2D Texture { get; private set; }

        public static void Initialize(ChiseDriveGame game, string effect, string texture)
        {
            Texture = game.Content.Load<Texture2D>(texture);
        }

        public static void Reset() { Shot.Clear(); }
    }

    /// <summary>
    /// Fire, smoke and debris puffs that grow and fade where a unit blew up.
    /// </summary>
    public class Explosion
    {
        static readonly List<Explosion> burning = new List<Explosion>();
        static SoundBank sounds;
        static ParticleEmitterSettings[] puffs = new ParticleEmitterSettings[0];

        Vector3 position;
        float size;
        Time age;

        public static void Initialize(ChiseDriveGame game, SoundBank soundBank, ParticleEmitterSettings fire, ParticleEmitterSettings smoke, ParticleEmitterSettings debris)
        {
            sounds = soundBank;
            puffs = new[] { smoke, fire, debris };
        }

        public static void Create(Vector3 position, float size)
        {
            burning.Add(new Explosion { position = position, size = size });
            if (sounds != null)
                sounds.PlayCue("Explosion");
        }

        public static void ResetAll() { burning.Clear(); }

        internal static void UpdateAll(Time elapsed)
        {
            foreach (Explosion explosion in burning.ToArray())
            {
                explosion.age = explosion.age + elapsed;
                if (Array.TrueForAll(puffs, p => explosion.age >= p.Duration))
                    burning.Remove(explosion);
            }
        }

        internal static void DrawAll(SpriteBatch batch, Camera camera, Texture2D blank)
        {
            foreach (Explosion explosion in burning)
            {
                if (!camera.InFront(explosion.position))
                    continue;
                Vector2 center = camera.GameToScreen(explosion.position);
                float pixels = (camera.GameToScreen(explosion.position + camera.Right * explosion.size) - center).Length();
                foreach (ParticleEmitterSettings puff in puffs)
                {
                    float t = MathHelper.Clamp(explosion.age / puff.Duration, 0f, 1f);
                    if (t >= 1f)
                        continue;
                    float scale = pixels * MathHelper.Lerp(puff.StartSize, puff.EndSize, t);
                    batch.Draw(blank, center, null, puff.Color * (1f - t), 0f, new Vector2(0.5f, 0.5f), scale, SpriteEffects.None, 0f);
                }
            }
        }
    }
}

namespace ChiseDrive.Physics
{
    public abstract class PhysicsModel
    {
        public float Mass { get; set; }
        public float DecelerationRate { get; set; }
    }

    /// <summary>
    /// The unit moves only where its locomotion puts it.
    /// </summary>
    public class NoPhysics : PhysicsModel { }

    public class BasicPhysics : PhysicsModel { }

    /// <summary>
    /// Each update during play, hits every living unit a shot passed through whose faction the
    /// shooter's faction hates, and damages it.
    /// </summary>
    public class Collisionator5000 : GameComponent
    {
        readonly ChiseDriveGame game;

        public Collisionator5000(ChiseDriveGame game) : base(game)
        {
            this.game = game;
        }

        public override void Update(GameTime gameTime)
        {
            if (game.GameState == GameState.Play)
                Collide(game.Units);
            base.Update(gameTime);
        }

        public static void Collide(IEnumerable<Unit> units)
        {
            List<Unit> targets = new List<Unit>(units);
            foreach (Shot shot in new List<Shot>(Shot.Flying))
            {
                Faction shooter = shot.Owner.Faction;
                foreach (Unit unit in targets)
                {
                    if (!unit.IsAlive || shooter == null || shooter.GetAlignment(unit.Faction) != Alignment.Hate)
                        continue;
                    BoundingSphere sphere = unit.BoundingSphere;
                    if (Distance(sphere.Center, shot.Previous, shot.Position) > sphere.Radius)
                        continue;
                    shot.Remove();
                    unit.Game.SendEvent("WeaponHit", new UnitEvent { Instigator = shot.By, Recipient = unit.ID, Value = 1f });
                    unit.TakeDamage(shot.Damage, shot.By);
                    break;
                }
            }
        }

        static float Distance(Vector3 point, Vector3 from, Vector3 to)
        {
            Vector3 segment = to - from;
            float t = segment.LengthSquared() > 0f ? MathHelper.Clamp(Vector3.Dot(point - from, segment) / segment.LengthSquared(), 0f, 1f) : 0f;
            return Vector3.Distance(point, from + segment * t);
        }
    }
}
