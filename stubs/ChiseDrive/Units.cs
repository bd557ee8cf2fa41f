/*
 * Stand-in for the ChiseDrive engine's units (not available), written from their callers: a unit
 * built from its UnitSettings with its systems (weapons, emitters, expansion mounts) and addons,
 * health as a share of MaxHealth with a short explosion before death, factions, and the events
 * players are told of. Units draw as blank placeholders through the camera.
 */
using System;
using System.Collections.Generic;
using ChiseDrive.Cameras;
using ChiseDrive.Graphics;
using ChiseDrive.Input;
using ChiseDrive.Motion;
using ChiseDrive.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ChiseDrive.Units
{
    public struct ID
    {
        static int last;
        readonly int value;

        ID(int value)
        {
            this.value = value;
        }

        public static ID None { get { return new ID(0); } }
        internal static ID Next() { return new ID(++last); }

        public static bool operator ==(ID lhs, ID rhs) { return lhs.value == rhs.value; }
        public static bool operator !=(ID lhs, ID rhs) { return lhs.value != rhs.value; }
        public override bool Equals(object obj) { return obj is ID && ((ID)obj).value == value; }
        public override int GetHashCode() { return value; }
        public override string ToString() { return value.ToString(); }
    }

    public enum Alignment
    {
        Neutral,
        Hate,
        Allied,
        Ally = Allied,
    }

    /// <summary>
    /// A named side; how it sees another side is set by that side's name.
    /// </summary>
    public class Faction
    {
        readonly Dictionary<string, Alignment> alignments = new Dictionary<string, Alignment>();

        public Faction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void SetAlignment(string faction, Alignment alignment) { alignments[faction] = alignment; }

        public Alignment GetAlignment(Faction faction)
        {
            Alignment alignment;
            if (faction != null && alignments.TryGetValue(faction.Name, out alignment))
                return alignment;
            return Alignment.Neutral;
        }
    }

    public class UnitEvent
    {
        public ID Instigator { get; set; }
        public ID Recipient { get; set; }
        public float Value { get; set; }
    }

    /// <summary>
    /// A unit's content: its model's size, its systems and its addon mounts.
    /// </summary>
    public class UnitSettings
    {
        public ModelSettings UnitModel = new ModelSettings();
        [ContentSerializer(Optional = true)] public List<SystemSettings> Systems = new List<SystemSettings>();
        [ContentSerializer(Optional = true)] public List<Vector3> Addons = new List<Vector3>();
    }

    public class ModelSettings
    {
        [ContentSerializer(Optional = true)] public float Scale = 1f;
        [ContentSerializer(Optional = true)] public float Radius = 10f;
    }

    /// <summary>
    /// One system by Name: BulletSystem, CannonSystem, LaserSystem, MissileSystem, SimpleEmitter
    /// or ExpansionSystem. Weapon systems get a weapon per mount.
    /// </summary>
    public class SystemSettings
    {
        public string Name;
        [ContentSerializer(Optional = true)] public int Ammo = 10;
        [ContentSerializer(Optional = true)] public float Cooldown = 10f;
        [ContentSerializer(Optional = true)] public float Damage = 1f;
        [ContentSerializer(Optional = true)] public float Range = 1000f;
        [ContentSerializer(Optional = true)] public List<Vector3> Mounts = new List<Vector3>();
    }

    /// <summary>
    /// The unit's placed model: its world matrix.
    /// </summary>
    public class Body
    {
        public Body()
        {
            Mesh = new GameModel();
            PositionRotation = Matrix.Identity;
        }

        public bool ForceLightUpdate { get; set; }
        public Matrix PositionRotation { get; set; }
        public object Mesh { get; private set; }
    }

    /// <summary>
    /// A point fixed to a unit at an offset; its Up points away from the unit's centre.
    /// </summary>
    public class AttachmentPoint : IFollow
    {
        readonly Unit owner;
        readonly Vector3 offset;
        readonly Matrix local;

        public AttachmentPoint(Unit owner, Vector3 offset, string name)
        {
            this.owner = owner;
            this.offset = offset;
            Name = name;
            Vector3 up = offset.LengthSquared() > 0f ? Vector3.Normalize(offset) : Vector3.Up;
            Vector3 forward = Math.Abs(up.Z) < 0.9f ? Vector3.Forward : Vector3.Right;
            local = Matrix.CreateWorld(offset, forward, up);
            Refresh();
        }

        public string Name { get; private set; }
        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; set; }
        public Matrix PositionRotation { get; private set; }

        public void Refresh()
        {
            PositionRotation = local * owner.Body.PositionRotation;
            Position = PositionRotation.Translation;
            Rotation = Quaternion.CreateFromRotationMatrix(PositionRotation);
        }

        public static List<AttachmentPoint> BuildList(LitObject body, Unit owner) { return new List<AttachmentPoint>(owner.AttachmentPoints); }

        public static List<AttachmentPoint> TrimList(string prefix, List<AttachmentPoint> points)
        {
            return points.FindAll(p => p.Name != null && p.Name.StartsWith(prefix));
        }
    }

    public class Addon : IFollow
    {
        public Addon(AttachmentPoint point)
        {
            Point = point;
        }

        public AttachmentPoint Point { get; private set; }
        public Vector3 Position { get { return Point.Position; } }
        public Quaternion Rotation { get { return Point.Rotation; } set { Point.Rotation = value; } }
        public Matrix PositionRotation { get { return Point.PositionRotation; } }
    }

    /// <summary>
    /// A moving part such as a gun barrel, with the spin it is set to.
    /// </summary>
    public class PhysicalAddon : Addon
    {
        public PhysicalAddon(AttachmentPoint point) : base(point) { }

        public float SpinRate { get; set; }
        public float SpinAcceleration { get; set; }
    }

    public class AccentLight : Addon
    {
        public AccentLight(PointLight light, AttachmentPoint point) : base(point) { }
    }

    public abstract class System
    {
        protected System(Unit owner, SystemSettings settings)
        {
            Owner = owner;
            Name = settings.Name;
        }

        public string Name { get; private set; }
        public Unit Owner { get; private set; }

        public virtual void Update(Time elapsed) { }
    }

    /// <summary>
    /// Engine exhaust; drawn by nothing here, it only keeps its throttle.
    /// </summary>
    public class VariableEmitSystem : System
    {
        public VariableEmitSystem(Unit owner, SystemSettings settings) : base(owner, settings) { }

        public float Throttle { get; set; }
        public bool Active { get; set; }
    }

    /// <summary>
    /// Mounts that other units (a boss's turrets) are placed on.
    /// </summary>
    public class ExpansionSystem : System
    {
        public ExpansionSystem(Unit owner, SystemSettings settings) : base(owner, settings)
        {
            Addons = new List<Addon>();
            foreach (Vector3 mount in settings.Mounts)
                Addons.Add(new Addon(owner.Attach(mount, "Expansion")));
        }

        public List<Addon> Addons { get; private set; }
    }

    /// <summary>
    /// Weapons sharing one magazine; a weapon per mount.
    /// </summary>
    public class WeaponSystem : System
    {
        readonly List<Weapon> weapons = new List<Weapon>();
        int next;

        public WeaponSystem(Unit owner, SystemSettings settings) : base(owner, settings)
        {
            AmmoMax = settings.Ammo;
            AmmoLoaded = AmmoMax;
            Damage = settings.Damage;
            Range = settings.Range;
            if (settings.Mounts.Count == 0)
                weapons.Add(new Weapon(this, owner.Attach(Vector3.Zero, Name), settings.Cooldown));
            foreach (Vector3 mount in settings.Mounts)
                weapons.Add(new Weapon(this, owner.Attach(mount, Name), settings.Cooldown));
        }

        public int AmmoMax { get; private set; }
        public int AmmoLoaded { get; private set; }
        public float AmmoPercent { get { return AmmoMax > 0 ? AmmoLoaded / (float)AmmoMax : 0f; } }
        public float Damage { get; private set; }
        public float Range { get; private set; }

        /// <summary>
        /// Spread of the shots, in radians, across the line to the target.
        /// </summary>
        public float FireArc { get; set; }

        /// <summary>
        /// The weapon whose turn it is, in rotation.
        /// </summary>
        public Weapon NextTimedWeapon { get { return weapons[next]; } }

        /// <summary>
        /// The first weapon that could fire now, or null.
        /// </summary>
        public Weapon NextReadyWeapon
        {
            get
            {
                if (AmmoLoaded <= 0)
                    return null;
                for (int i = 0; i < weapons.Count; i++)
                {
                    Weapon weapon = weapons[(next + i) % weapons.Count];
                    if (weapon.IsReady)
                        return weapon;
                }
                return null;
            }
        }

        public void Reload() { AmmoLoaded = AmmoMax; }
        public void Reload(int amount) { AmmoLoaded = Math.Min(AmmoMax, AmmoLoaded + amount); }

        internal void Spend(Weapon weapon)
        {
            AmmoLoaded--;
            next = (weapons.IndexOf(weapon) + 1) % weapons.Count;
            Fired(weapon);
        }

        /// <summary>
        /// Launches the shot this kind of system fires.
        /// </summary>
        protected virtual void Fired(Weapon weapon) { }

        protected void Launch(Weapon weapon, float size, string cue, Microsoft.Xna.Framework.Audio.SoundBank sounds)
        {
            Shot.Launch(this, weapon, size);
            if (sounds != null)
                sounds.PlayCue(cue);
        }

        public override void Update(Time elapsed)
        {
            foreach (Weapon weapon in weapons)
                weapon.Update(elapsed);
        }
    }

    public class BulletSystem : WeaponSystem
    {
        public BulletSystem(Unit owner, SystemSettings settings) : base(owner, settings) { }
        public static Microsoft.Xna.Framework.Audio.SoundBank SoundBank { get; set; }
        protected override void Fired(Weapon weapon) { Launch(weapon, 6f, "Gunfire", SoundBank); }
    }

    public class LaserSystem : WeaponSystem
    {
        public LaserSystem(Unit owner, SystemSettings settings) : base(owner, settings) { }
        public static Microsoft.Xna.Framework.Audio.SoundBank SoundBank { get; set; }
        protected override void Fired(Weapon weapon) { Launch(weapon, 0f, "Laser", SoundBank); }
    }

    public class MissileSystem : WeaponSystem
    {
        public MissileSystem(Unit owner, SystemSettings settings) : base(owner, settings) { }
        public static Microsoft.Xna.Framework.Audio.SoundBank SoundBank { get; set; }
        protected override void Fired(Weapon weapon) { Launch(weapon, 12f, "Missile", SoundBank); }
    }

    public class Weapon
    {
        public enum Result
        {
            Success,
            NotReady,
            NoAmmo,
        }

        readonly WeaponSystem system;
        readonly Cooldown cooldown;

        internal Weapon(WeaponSystem system, AttachmentPoint mount, float cooldownFrames)
        {
            this.system = system;
            Mount = mount;
            cooldown = new Cooldown(cooldownFrames);
        }

        public AttachmentPoint Mount { get; private set; }
        public bool IsReady { get { return cooldown.IsReady; } }

        internal Vector3 Target { get; private set; }
        internal float Speed { get; private set; }
        internal ID FiredBy { get; private set; }

        internal void Update(Time elapsed) { cooldown.Update(elapsed); }

        /// <summary>
        /// Spends a round and launches a shot at point, travelling speed units a frame.
        /// </summary>
        public Result FireAt(Vector3 point, float speed, ID by)
        {
            if (system.AmmoLoaded <= 0)
                return Result.NoAmmo;
            if (!cooldown.IsReady)
                return Result.NotReady;
            Mount.Refresh();
            Target = point;
            Speed = speed;
            FiredBy = by;
            cooldown.Trigger();
            system.Spend(this);
            system.Owner.Game.SendEvent("ShotFired", new UnitEvent { Instigator = by, Recipient = ID.None, Value = 1f });
            return Result.Success;
        }
    }

    public class Unit : IFollow, IDisposable
    {
        const float DyingFrames = 45f;

        readonly List<AttachmentPoint> attachmentPoints = new List<AttachmentPoint>();
        readonly float radius = 10f;
        float health = 1f;
        float dying;
        bool dead;
        Vector3 lastPosition;

        public Unit(ChiseDriveGame game)
        {
            Game = game;
            ID = ID.Next();
            Body = new Body();
            Systems = new List<System>();
            Addons = new List<Addon>();
            Lights = new List<PointLight>();
            Scale = 1f;
            MaxHealth = 1f;
            Rotation = Quaternion.Identity;
            Physics = new NoPhysics();
            game.Register(this);
        }

        public Unit(ChiseDriveGame game, UnitSettings settings)
            : this(game)
        {
            Scale = settings.UnitModel.Scale;
            radius = settings.UnitModel.Radius;
            ApplyTransform();
            foreach (Vector3 addon in settings.Addons)
                Addons.Add(new PhysicalAddon(Attach(addon, "Addon")));
            foreach (SystemSettings system in settings.Systems)
                Systems.Add(CreateSystem(system));
        }

        System CreateSystem(SystemSettings settings)
        {
            switch (settings.Name)
            {
                case "BulletSystem":
                case "CannonSystem": return new BulletSystem(this, settings);
                case "LaserSystem": return new LaserSystem(this, settings);
                case "MissileSystem": return new MissileSystem(this, settings);
                case "ExpansionSystem": return new ExpansionSystem(this, settings);
                default: return new VariableEmitSystem(this, settings);
            }
        }

        internal AttachmentPoint Attach(Vector3 offset, string name)
        {
            AttachmentPoint point = new AttachmentPoint(this, offset, name);
            attachmentPoints.Add(point);
            return point;
        }

        public ChiseDriveGame Game { get; private set; }
        public ID ID { get; set; }
        public Body Body { get; private set; }
        public List<System> Systems { get; private set; }
        public List<Addon> Addons { get; private set; }
        public IEnumerable<AttachmentPoint> AttachmentPoints { get { return attachmentPoints; } }
        public List<PointLight> Lights { get; private set; }
        public Locomotion Locomotion { get; set; }
        public PhysicsModel Physics { get; set; }
        public Faction Faction { get; set; }
        public Unit Target { get; set; }

        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; }
        public Vector3 Velocity { get; private set; }
        public float Scale { get; set; }
        public bool Active { get; set; }
        public virtual bool Visible { get; set; }
        public bool DeathByExplosion { get; set; }
        public float MaxHealth { get; set; }

        public BoundingSphere BoundingSphere { get { return new BoundingSphere(Position, radius * Scale * ((GameModel)Body.Mesh).BoundingHack); } }

        /// <summary>
        /// Share of MaxHealth left, 0 to 1.
        /// </summary>
        public float Health { get { return health; } }
        public bool IsAlive { get { return health > 0f; } }
        public bool IsDying { get { return health <= 0f && !dead; } }
        public bool IsDead { get { return dead; } }

        /// <summary>
        /// Places the body at Position and Rotation and moves every attachment point with it.
        /// </summary>
        public void ApplyTransform()
        {
            Body.PositionRotation = Matrix.CreateScale(Scale) * Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateTranslation(Position);
            foreach (AttachmentPoint point in attachmentPoints)
                point.Refresh();
        }

        public void TakeDamage(float amount, ID by)
        {
            if (!IsAlive || amount <= 0f)
                return;
            float taken = Math.Min(amount, health * MaxHealth);
            health = Math.Max(0f, health - amount / MaxHealth);
            Game.SendEvent("TakeDamage", new UnitEvent { Instigator = by, Recipient = ID, Value = taken });
            if (health > 0f)
                return;
            dying = DyingFrames;
            if (DeathByExplosion)
                Explosion.Create(Position, BoundingSphere.Radius);
            Game.SendEvent("Death", new UnitEvent { Instigator = by, Recipient = ID, Value = 1f });
        }

        /// <summary>
        /// Restores health up to full; healing a dying or dead unit brings it back.
        /// </summary>
        public void TakeHealing(float amount, ID by)
        {
            if (amount <= 0f)
                return;
            dead = false;
            health = Math.Min(1f, health + amount / MaxHealth);
        }

        public virtual void IssueInstruction(Instruction instruction) { }

        public void CacheObjectLights() { }

        public virtual void Update(Time elapsed)
        {
            if (IsDying)
            {
                dying -= elapsed;
                if (dying <= 0f)
                {
                    dead = true;
                    Active = false;
                    Visible = false;
                }
            }

            if (Locomotion != null)
                Locomotion.Update(elapsed);
            foreach (System system in Systems)
                system.Update(elapsed);

            Velocity = elapsed > 0f ? (Position - lastPosition) / elapsed : Vector3.Zero;
            lastPosition = Position;
        }

        /// <summary>
        /// A blank bar along the unit's facing, with a mark at its nose; reddened while dying.
        /// </summary>
        internal void Draw(SpriteBatch batch, Camera camera, Texture2D blank)
        {
            Matrix world = Body.PositionRotation;
            float r = radius * Scale;
            Vector3 forward = world.Forward;
            if (forward.LengthSquared() > 0f)
                forward.Normalize();
            if (!camera.InFront(world.Translation))
                return;
            Vector2 center = camera.GameToScreen(world.Translation);
            Vector2 nose = camera.GameToScreen(world.Translation + forward * r);
            float thickness = Math.Max(2f, (camera.GameToScreen(world.Translation + camera.Right * r) - center).Length() * 0.6f);
            Vector2 along = nose - center;
            float length = Math.Max(along.Length(), thickness);
            float angle = (float)Math.Atan2(along.Y, along.X);
            Color color = IsAlive ? Color.LightGray : Color.OrangeRed;
            batch.Draw(blank, center, null, color, angle, new Vector2(0.5f, 0.5f), new Vector2(length * 2f, thickness), SpriteEffects.None, 0f);
            batch.Draw(blank, nose, null, Color.White, angle, new Vector2(0.5f, 0.5f), thickness * 0.6f, SpriteEffects.None, 0f);
        }

        public virtual void Dispose()
        {
            Active = false;
            Visible = false;
            Game.Unregister(this);
        }
    }

    public class UnitEX : Unit
    {
        public UnitEX(ChiseDriveGame game) : base(game) { }
    }
}
