/*
 * Runs a boss made of a central airframe and turret units placed on its expansion system's mounts.
 * The constructor builds one turret per mount, each with the first weapon system it finds. Spawn
 * must run before Update, because it places the boss, creates the spinning BossLocomotion and sets
 * the target that FireWeapons aims at. Each Spawned update pins living turrets to their mounts,
 * fires on a cooldown, and derives a health value that drives the bar and steps through five
 * phases, each spinning faster and firing more often. When that value reaches zero, the airframe
 * and remaining turrets are destroyed and the boss ends Dead.
 */
using System;
using ChiseDrive;
using ChiseDrive.Graphics;
using ChiseDrive.Motion;
using ChiseDrive.Units;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace GunsLoaded.GunsUnits
{
    class Boss
    {
        public enum State
        {
            Waiting,
            Spawned,
            Dead,
        }

        const int NumPhases = 5;
        State state;
        public SpriteBar2D HealthBar;


        Unit airframe;
        Unit[] addons;
        /// <summary>
        /// Added to the spawn position, so the airframe appears 600 units along X from the
        /// requested point.
        /// </summary>
        static Vector3 offset = new Vector3(600, 0, 0);
        Vector3 HealthOffset = new Vector3(0, -4, 2);
        /// <summary>
        /// Maximum health of the airframe. Each turret gets 70 percent of it, 1400.
        /// </summary>
        float MaxHealth = 2000;

        public static Vector3 ScreenPosition = Vector3.Zero;
        /// <summary>
        /// Screen point the health bar is centred on.
        /// </summary>
        static Vector2 ScreenOffset = new Vector2(640, 640);

        WeaponSystem[] weapons;
        Cooldown weaponCooldown;
        ChiseDrive.ChiseDriveGame Game;
        ExpansionSystem expansions;

        /// <summary>
        /// Makes the bar's fade-out start only once per death.
        /// </summary>
        bool deathstarted;
        int currentphase;

        /// <summary>
        /// Setting Waiting hides and deactivates the airframe and every turret; other values only
        /// record the state.
        /// </summary>
        public State ActiveState 
        { 
            get{return state;} 
            set{
                state = value;

                if (value == State.Waiting)
                {
                    airframe.Active = false;
                    airframe.Visible = false;

                    foreach (Unit addon in addons)
                    {
                        addon.Active = false;
                        addon.Visible = false;
                    }
                }
            } 
        }

        public ChiseDrive.Units.ID ID { get { return airframe.ID; } }
        
        /// <summary>
        /// The turret count comes from the airframe's expansion addons. Settings are assigned
        /// round-robin: with three settings and five turrets, the turrets use settings 0, 1, 2, 0
        /// and 1. All turrets share the airframe's ID.
        /// </summary>
        public Boss(ChiseDrive.ChiseDriveGame game, UnitSettings settings, UnitSettings[] addsettings, Faction faction)
        {            
            Game = game;
            airframe = new Unit(game, settings);
            airframe.Faction = faction;

            expansions = airframe.Systems.Find(s => s.Name == "ExpansionSystem") as ExpansionSystem;

            int count = expansions.Addons.Count;
            addons = new Unit[count];
            weapons = new WeaponSystem[count];

            int f = 0;
            for (int x = 0; x < addons.Length; x++)
            {
                addons[x] = new Unit(game, addsettings[f]);
                addons[x].Faction = faction;
                addons[x].ID = airframe.ID;
                (addons[x].Body.Mesh as GameModel).BoundingHack = settings.UnitModel.Scale;

                // Takes the first weapon system found, in the order bullet, laser, cannon,
                // missile.
                weapons[x] = addons[x].Systems.Find(s => s.Name == "BulletSystem") as WeaponSystem;
                if (weapons[x] == null)
                    weapons[x] = addons[x].Systems.Find(s => s.Name == "LaserSystem") as WeaponSystem;
                if (weapons[x] == null)
                    weapons[x] = addons[x].Systems.Find(s => s.Name == "CannonSystem") as WeaponSystem;
                if (weapons[x] == null)
                    weapons[x] = addons[x].Systems.Find(s => s.Name == "MissileSystem") as WeaponSystem;

                f++;
                if (f >= addsettings.Length)
                    f = 0;
            }

            HealthBar = new SpriteBar2D(game.Content, "Interface/Bars/redbar", SpriteBar2D.Direction.Right);
        }

        public void Dispose()
        {
            airframe.Dispose();
            foreach (Unit addon in addons)
            {
                addon.Dispose();
            }
            HealthBar.Dispose();
        }

        public void Spawn(Vector3 position, Unit target, bool flipdirection, bool flipaxis)
        {
            //Add and Init
            airframe.Position = position + offset;
            // The transform is applied before the attachment points are refreshed, so the mounts
            // report positions for the new location.
            airframe.ApplyTransform();
            foreach (AttachmentPoint point in airframe.AttachmentPoints)
            {
                point.Refresh();
            }

            foreach (ChiseDrive.Units.System system in airframe.Systems)
            {
                if (system is VariableEmitSystem)
                    (system as VariableEmitSystem).Active = true;
            }

            deathstarted = false;
            ActiveState = State.Spawned;
            HealthBar.Center = ScreenOffset;
            HealthBar.Percent = 0.0f;
            
            //Configure Components
            BossLocomotion locomotion = new BossLocomotion(airframe);
            locomotion.FlipDirection = flipdirection;
            locomotion.FlipAxis = flipaxis;
            airframe.Locomotion = locomotion;
            airframe.Locomotion.MaxSpeed = 0;
            airframe.DeathByExplosion = true;
            airframe.MaxHealth = MaxHealth;
            airframe.Active = true;
            airframe.Visible = true;
            foreach (Unit addon in addons)
            {
                addon.Active = true;
                addon.Visible = true;
                addon.DeathByExplosion = true;
                addon.MaxHealth = MaxHealth*0.7f;
                addon.TakeHealing(MaxHealth, airframe.ID);
            }
            airframe.ApplyTransform();


            HealthBar.Visible = true;
            HealthBar.Scale = new Vector2(2, 2);
            HealthBar.Length = 1000;
            HealthBar.Percent = 1.0f;
            HealthBar.FadeIn(15f);

            
            airframe.TakeHealing(MaxHealth, airframe.ID);
            // FireWeapons reads this target, so it must be set before the first Spawned update.
            airframe.Target = target;

            currentphase =0;
            StartPhase(currentphase);
        }

        /// <summary>
        /// For each turret, compares the direction from its mount to the target with the mount's Up
        /// axis, both flattened to the XY plane. Only when the angle between them is under 90
        /// degrees, with the target in the turret's forward half, does it fire its next ready
        /// weapon at the target under the boss's ID.
        /// </summary>
        public void FireWeapons()
        {
            for (int x = 0; x < addons.Length; x++)
            {
                Vector2 trueVector = new Vector2(airframe.Target.Position.X - expansions.Addons[x].Position.X, airframe.Target.Position.Y - expansions.Addons[x].Position.Y);
                trueVector.Normalize();

                Vector2 gunVector;
                float theta;

                Matrix matrix = expansions.Addons[x].PositionRotation;
                gunVector = new Vector2(matrix.Up.X, matrix.Up.Y);
                gunVector.Normalize();


                theta = Helper.Theta(trueVector, gunVector);
                if (Math.Abs(theta) < MathHelper.PiOver2)
                {
                    Weapon weapon = weapons[x].NextReadyWeapon;
                    if (weapon != null)
                    {
                        weapon.FireAt(airframe.Target.Position, 10, airframe.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Phase tuning: rotation speed 0.001 plus 0.005 per phase, a cooldown of 20 minus 4 frames
        /// per phase, and a fire arc of 0.3 plus 0.4 per phase. Phase 0 gives 0.001, 20 frames and
        /// 0.3; phase 4 gives 0.021, 4 frames and 1.9. Both callers pass currentphase, so the
        /// parameter and the field agree.
        /// </summary>
        void StartPhase(int phase)
        {
            BossLocomotion locomotion = airframe.Locomotion as BossLocomotion;
            locomotion.RotationSpeed = 0.001f + currentphase * 0.005f;
            weaponCooldown = new Cooldown(Time.FromFrames(20 - phase * 4));

            foreach(WeaponSystem weapon in weapons)
            {
                weapon.FireArc = 0.3f + 0.4f *currentphase;
            }

            switch (phase)
            {
                case 0:
                    break;
                case 1:
                    break;
                case 2:
                    break;
                case 3:
                    break;
                case 4:
                    break;
            }
        }

        public void Update(Time elapsed)
        {
            ChiseDrive.Debug.DebugText.Write("Boss Position: " + airframe.Position);
            switch (state)
            {
                case State.Waiting:
                    break;
                case State.Spawned:

                    if (weaponCooldown.AutoTrigger(elapsed))
                    {
                        FireWeapons();
                    }

                    // Turret health is averaged over all turrets, with dead or inactive ones
                    // counting as zero. Four turrets, two alive at 0.5, give 0.25.
                    float health = 0;
                    for (int x = 0; x < addons.Length; x++)
                    {
                        // Only living, active turrets follow their mounts and reload.
                        if (addons[x].IsAlive && addons[x].Active)
                        {
                            addons[x].Position = expansions.Addons[x].Position;
                            addons[x].Body.PositionRotation = expansions.Addons[x].PositionRotation;
                            weapons[x].Reload();
                            health += addons[x].Health;
                            ChiseDrive.Debug.DebugText.Write("Position " + addons[x].Position);
                        }
                    }
                    health = (health / addons.Length);

                    
                    // The product of airframe health and turret health is both the bar target and
                    // the phase gauge.
                    float h = airframe.Health*health;
                    HealthBar.PercentTarget = h;

                    // Each update advances at most one phase. A drop from 1.0 to 0.25 steps
                    // through phases 1, 2 and 3 on three consecutive updates, then stops until the
                    // value falls under 0.2.
                    if ( (h < 0.8f && currentphase == 0) || (h < 0.6f && currentphase == 1) || (h < 0.4f && currentphase == 2) || (h < 0.2f && currentphase == 3))
                    {
                        StartPhase(++currentphase);
                    }

                    // Once no turret health is left, or the airframe's health is zero, the
                    // airframe is destroyed outright.
                    if (h == 0 && airframe.IsAlive)
                    {
                        airframe.TakeDamage(MaxHealth, ID.None);                    
                    }

                    // While the airframe is dying, surviving turrets are destroyed and the bar
                    // fades out over 30 frames, started only once.
                    if (airframe.IsDying)
                    {
                        foreach (Unit addon in addons)
                        {
                            if (addon.IsAlive)
                                addon.TakeDamage(MaxHealth, ID.None);
                        }

                        if (!deathstarted)
                        {
                            deathstarted = true;
                            HealthBar.FadeOut(Time.FromFrames(30));
                        }
                    }

                    HealthBar.Update(elapsed);

                    // After death the state stays Dead, and later updates do nothing.
                    if (airframe.IsDead)
                    {
                        ActiveState = State.Dead;
                    }

                    break;
                case State.Dead:
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Spins its owner in place by an angle that grows by RotationSpeed per unit of elapsed time,
    /// optionally tilted first.
    /// </summary>
    public class BossLocomotion : Locomotion
    {
        float rotation;
        
        public float RotationSpeed{get;set;}
        public bool FlipDirection { get; set; }
        public bool FlipAxis { get; set; }

        public BossLocomotion(Unit owner)
            :base(owner)
        {
        }

        /// <summary>
        /// Cannot be copied to another unit; it always throws.
        /// </summary>
        public override Locomotion Clone(UnitEX owner)
        {
            throw new NotSupportedException();
        }

        public override void Update(Time elapsed)
        {
            //Transform velocity based on Position and map change
            rotation += RotationSpeed* (float)elapsed;

            Helper.Radianize(ref rotation);
            // FlipDirection takes priority. It first turns the spin axis about half a turn around
            // Left, FlipAxis turns it about a quarter turn instead, and with neither the spin is
            // around Forward alone.
            if (FlipDirection)
            {
                follow.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Left, 3.14f);
                follow.Rotation *= Quaternion.CreateFromAxisAngle(Vector3.Forward, rotation);
            }
            else if (FlipAxis)
            {
                follow.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Left, 1.57f);
                follow.Rotation *= Quaternion.CreateFromAxisAngle(Vector3.Forward, rotation);
            }
            else
            {
                follow.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Forward, rotation);
            }
            follow.ApplyTransform();
        }
    }
}
