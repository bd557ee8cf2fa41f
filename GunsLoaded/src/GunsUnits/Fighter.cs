/*
 * Wraps a Unit built from settings as a fighter whose behaviour is chosen by a FlightPattern given
 * at Spawn. The constructor finds the guns, weapons and engines on the airframe and leaves it
 * inactive and hidden. Spawn then places it, picks its locomotion, sets max health by pattern and
 * activates it. Each Update call ticks the reload, heal and gun-spin cooldowns, then steers by
 * pattern and fires when IsShotClear passes. The static ScreenPosition must be set each frame
 * before Update and the culling checks, because they measure against the rectangles it derives.
 * The Fixed pattern also needs PlayerShip to be set.
 */
using System;
using ChiseDrive;
using ChiseDrive.Debug;
using ChiseDrive.Graphics;
using ChiseDrive.Units;
using ChiseDrive.Motion;
using ChiseDrive.Physics;
using Microsoft.Xna.Framework;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

namespace GunsLoaded.GunsUnits
{
	class Fighter
	{
		private static Vector2 ScreenCorner1 = Vector2.Zero;
		private static Vector2 ScreenCorner2 = Vector2.Zero;
		private static Vector2 SmallScreenCorner1 = Vector2.Zero;
		private static Vector2 SmallScreenCorner2 = Vector2.Zero;

		static Vector3 screenPosition = Vector3.Zero;
		/// <summary>
		/// Firing lanes per pattern, used by IsShotClear. X is how far ahead (toward -X) the lane
		/// reaches, and Y is its half-height.
		/// </summary>
		static Vector2 CheckFireSin = new Vector2(600, 30);
		static Vector2 CheckFireStraight = new Vector2(600, 20);
		static Vector2 CheckFireBounce = new Vector2(600, 50);
		static Vector2 CheckFireBomber = new Vector2(300, 100);

		Vector3 crosshairs = Vector3.Zero;
		Time flighttime = Time.Zero;
		Cooldown reloadBullets = new Cooldown(Time.FromFrames(15));
		Cooldown reloadMissiles = new Cooldown(Time.FromSeconds(5));
		Cooldown reloadHealth = new Cooldown(Time.FromFrames(10));
		Cooldown flightRepath = new Cooldown(Time.FromFrames(90));
		Cooldown stopSpin = new Cooldown(Time.FromFrames(5));

		WeaponSystem primary;
		WeaponSystem secondary;

		VariableEmitSystem engines;
		PhysicalAddon gunL;
		PhysicalAddon gunR;
		DockingModule docking;

		Unit airframe;

		float MaxHealth = 25f;
		float spin;

		public Unit Unit { get { return airframe; } }
		public ID ID { get { return airframe.ID; } }
		public WeaponSystem Primary { get { return primary; } }
		public WeaponSystem Secondary { get { return secondary; } }

		public float Health { get { return airframe.Health; } }
		public Vector3 Position { get { return airframe.Position; } }

		public DockingModule Dock { get { return docking; } }

		private FlightPattern pattern = FlightPattern.StraightAhead;

		/// <summary>
		/// The last two addons, if present, are taken as the left and right guns. The primary
		/// weapon is looked up by system name in this order: bullet, then laser, then cannon. The
		/// fighter stays inactive and invisible until Spawn is called.
		/// </summary>
		public Fighter(ChiseDriveGame game, UnitSettings settings, Faction faction)
		{
			airframe = new Unit(game, settings);
			Game = game;

			if (airframe.Addons.Count >= 2)
			{
				gunL = airframe.Addons[airframe.Addons.Count - 2] as PhysicalAddon;
				gunR = airframe.Addons[airframe.Addons.Count - 1] as PhysicalAddon;
			}

			primary = (airframe.Systems.Find(s => s.Name == "BulletSystem")) as WeaponSystem;

			if (primary == null)
			{
				primary = (airframe.Systems.Find(s => s.Name == "LaserSystem")) as WeaponSystem;
			}

			if (primary == null)
			{
				primary = (airframe.Systems.Find(s => s.Name == "CannonSystem")) as WeaponSystem;
			}

			engines = (airframe.Systems.Find(s => s.Name == "SimpleEmitter")) as VariableEmitSystem;

			secondary = (airframe.Systems.Find(s => s.Name == "MissileSystem")) as WeaponSystem;

			if (engines != null)
			{
				engines.Throttle = 1f;
			}

			airframe.Locomotion = new SpinDirect(airframe);
			airframe.Locomotion.MaxSpeed = 5f;

			docking = new DockingModule(this);

			airframe.DeathByExplosion = true;
			airframe.MaxHealth = MaxHealth;
			airframe.Active = false;
			airframe.Visible = false;
			airframe.Faction = faction;
		}

		/// <summary>
		/// After this call, airframe is null, and nearly every other member dereferences it.
		/// </summary>
		public void Dispose()
		{
			airframe = null;
		}

		/// <summary>
		/// This can be called again to reuse the fighter. It resets secondstage, reloads both
		/// weapons, sets MaxHealth by pattern and heals to full. The Fixed pattern drops locomotion
		/// entirely, so FlyTo and the moving patterns need a pattern other than Fixed.
		/// </summary>
		public void Spawn(Vector3 location, Vector3 facing, FlightPattern pattern)
		{
			airframe.Position = location;
			airframe.Rotation = Helper.RotateToFaceQuaternion(
				airframe.Position,
				airframe.Position + facing,
				Vector3.Up);
			airframe.ApplyTransform();

			foreach (AttachmentPoint p in airframe.AttachmentPoints)
			{
				p.Refresh();
			}

			foreach (ChiseDrive.Units.System s in airframe.Systems)
			{
				if (s is VariableEmitSystem)
				{
					(s as VariableEmitSystem).Active = true;
				}
			}

			airframe.Body.ForceLightUpdate = true;

			if (pattern != FlightPattern.Fixed)
			{

				SpinDirect direct = airframe.Locomotion as SpinDirect;
				if (direct != null)
				{
					direct.Facing = airframe.Rotation;
					// The flip is set only when the fighter is spawned facing +X.
					direct.FlipY = (facing == Vector3.Right);
					direct.MoveTo(location);

					if (pattern == FlightPattern.Capital)
					{
						direct.Spin = Helper.Randomf * 4f;
					}
				}
			}
			else
			{
				airframe.Locomotion = null;
			}

			if (primary != null)
			{
				primary.Reload();
			}
			if (secondary != null)
			{
				secondary.Reload();
			}

			secondstage = false;
			airframe.ApplyTransform();
			airframe.Visible = true;
			airframe.Active = true;
			this.pattern = pattern;

			switch (pattern)
			{
				case FlightPattern.UserControlled:
					airframe.MaxHealth = MaxHealth = 100f;
					break;
				case FlightPattern.StraightAhead:
					airframe.MaxHealth = MaxHealth = 10f;
					break;
				case FlightPattern.SinWave:
					airframe.MaxHealth = MaxHealth = 10f;
					break;
				case FlightPattern.Bounce:
					airframe.MaxHealth = MaxHealth = 40f;
					break;
				case FlightPattern.Bomber:
					airframe.MaxHealth = MaxHealth = 300f;
					break;
				case FlightPattern.Fixed:
					airframe.MaxHealth = MaxHealth = 300f;
					break;
				case FlightPattern.ToBackThenOff:
					airframe.MaxHealth = MaxHealth = 10f;
					break;
				case FlightPattern.Capital:
					airframe.MaxHealth = MaxHealth = 1000f;
					break;
			}

			// Shots are aimed at a point 1000 units along the spawn facing, relative to the
			// fighter's current position.
			crosshairs = facing * 1000f;
			airframe.TakeHealing(MaxHealth, airframe.ID);
		}

		public void CheckCull(Vector3 cullpoint)
		{
			if (airframe.Position.X < cullpoint.X)
			{
				airframe.Active = false;
			}
		}

		/// <summary>
		/// Far-back fighters (Z below -100) are culled by their screen projection. The margin grows
		/// as the fighter gets nearer. For example, at a camera distance of 400, scaling is 800/400
		/// = 2, added to the scaled bounding radius. Nearer fighters are culled once their right
		/// side, two radii plus 60 units, passes the left screen corner.
		/// </summary>
		public void ScreenCull()
		{
			if (airframe.Position.Z < -100f)
			{
				Vector2 visualposition = Game.Camera.GameToScreen(Position);

				float d = Vector3.Distance(Game.Camera.Position, Position);

				float scaling = 800f / d;

				float scale = airframe.BoundingSphere.Radius * airframe.Scale + scaling;

				if (airframe.Position.X < ScreenCorner1.X && visualposition.X < -scale)
				{
					airframe.Active = false;
					return;
				}
			}
			else
			{
				if (airframe.Position.X + airframe.BoundingSphere.Radius * 2f + 60f < ScreenCorner1.X)
				{
					airframe.Active = false;
				}
			}
		}


		/// <summary>
		/// Triggers reloadHealth on every call, before the null check, so even empty or failed
		/// attempts touch the cooldown that Update polls for player healing. Returns true only for
		/// Weapon.Result.Success, and the callers here ignore the result.
		/// </summary>
		private bool FireWeapon(Weapon weapon)
		{
			reloadHealth.Trigger();

			if (weapon == null)
			{
				return false;
			}

			if (weapon.FireAt(airframe.Position + crosshairs, 30f, airframe.ID) != Weapon.Result.Success)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The two guns spin in opposite directions. Restarting stopSpin means Update stops them
		/// only after five frames pass with no further primary fire.
		/// </summary>
		public void FirePrimary()
		{
			if (primary != null)
			{
				FireWeapon(primary.NextTimedWeapon);
				stopSpin.Trigger();

				if (gunL != null)
				{
					gunL.SpinRate = 0.1f;
					gunL.SpinAcceleration = 0.01f;
				}
				if (gunR != null)
				{
					gunR.SpinRate = -0.1f;
					gunR.SpinAcceleration = 0.01f;
				}

			}
		}

		public void FireSecondary()
		{
			if (secondary != null)
			{
				FireWeapon(secondary.NextReadyWeapon);
			}
		}

		/// <summary>
		/// This calls the locomotion directly, so it needs a pattern other than Fixed, because
		/// Spawn nulls locomotion for Fixed.
		/// </summary>
		public void FlyTo(Vector3 destination)
		{
			airframe.Locomotion.MoveTo(destination);
		}

		public static Fighter PlayerShip { get; set; }

		/// <summary>
		/// The setter derives two screen rectangles centred on the value: a 700 by 280 outer one
		/// and a 600 by 260 inner one. For example, a value of (1000, 0) gives an outer X range of
		/// 650 to 1350 and a Y range of -140 to 140.
		/// </summary>
		public static Vector3 ScreenPosition
		{
			set
			{
				ScreenCorner1.X = value.X - 350f;
				ScreenCorner1.Y = value.Y -140f;

				ScreenCorner2.X = value.X + 350f;
				ScreenCorner2.Y = value.Y + 140f;

				SmallScreenCorner1.X = value.X - 300f;
				SmallScreenCorner1.Y = value.Y - 130f;

				SmallScreenCorner2.X = value.X + 300f;
				SmallScreenCorner2.Y = value.Y + 130f;

				screenPosition = value;
			}
			get
			{
				return screenPosition;
			}
		}

		/// <summary>
		/// Returns false when the fighter is outside the outer rectangle (Bombers skip this check),
		/// or, for Fixed, outside the inner rectangle. It also returns false when an allied unit
		/// lies strictly inside the lane ahead. Because the comparison is strict, the fighter
		/// itself never counts, since its X equals the lane's right edge. For example, a SinWave
		/// fighter at (500, 10) checks X from -100 to 500 and Y from -20 to 40.
		/// </summary>
		private bool IsShotClear()
		{
			Vector2 scorner1 = Vector2.Zero;
			Vector2 scorner2 = Vector2.Zero;

			if (pattern != FlightPattern.Bomber)
			{
				if (Position.X < ScreenCorner1.X || Position.Y < ScreenCorner1.Y || Position.X > ScreenCorner2.X || Position.Y > ScreenCorner2.Y)
				{
					return false;
				}
			}

			if (pattern == FlightPattern.Fixed)
			{
				if (Position.X < SmallScreenCorner1.X || Position.Y < SmallScreenCorner1.Y || Position.X > SmallScreenCorner2.X || Position.Y > SmallScreenCorner2.Y)
				{
					return false;
				}
			}

			switch (pattern)
			{
				case FlightPattern.SinWave:
					scorner1 = new Vector2(Position.X - CheckFireSin.X , Position.Y - CheckFireSin.Y);
					scorner2 = new Vector2(Position.X, Position.Y + CheckFireSin.Y);
					break;
				case FlightPattern.Bounce:
					scorner1 = new Vector2(Position.X - CheckFireBounce.X, Position.Y - CheckFireBounce.Y);
					scorner2 = new Vector2(Position.X, Position.Y + CheckFireBounce.Y);
					break;
				case FlightPattern.Bomber:
					scorner1 = new Vector2(Position.X - CheckFireBomber.X, Position.Y - CheckFireBomber.Y);
					scorner2 = new Vector2(Position.X, Position.Y + CheckFireBomber.Y);
					break;
				// A zero-size box cannot strictly contain any unit, so once a Fixed fighter is
				// inside the inner rectangle, its shot is always clear. Patterns with no case here
				// keep the same zero box.
				case FlightPattern.Fixed:
					scorner1 = Vector2.Zero;
					scorner2 = Vector2.Zero;
					break;
				case FlightPattern.StraightAhead:
				case FlightPattern.ToBackThenOff:
					scorner1 = new Vector2(Position.X - CheckFireStraight.X, Position.Y - CheckFireStraight.Y);
					scorner2 = new Vector2(Position.X, Position.Y + CheckFireStraight.Y);
					break;
			}

			foreach (Unit u in Game.Units)
			{
				if (
					u.Position.X > scorner1.X &&
					u.Position.X < scorner2.X &&
					u.Position.Y > scorner1.Y &&
					u.Position.Y < scorner2.Y)
				{
					if (u.Faction != null)
					{
						if (u.Faction.GetAlignment(airframe.Faction) == Alignment.Allied)
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		public void Update(Time elapsed)
		{
			if (stopSpin.AutoTrigger(elapsed))
			{
				if (gunL != null)
				{
					gunL.SpinRate = 0;
					gunL.SpinAcceleration = 0.001f;
				}
				if (gunR != null)
				{
					gunR.SpinRate = 0;
					gunR.SpinAcceleration = 0.001f;
				}
			}

			// Each reload call adds one round: bullets every 15 frames, missiles every 5 seconds.
			// Only a living user-controlled fighter heals, at 1 point per 10 frames.
			if (reloadBullets.AutoTrigger(elapsed))
			{
				if (primary != null)
				{
					primary.Reload(1);
				}
			}

			if (reloadMissiles.AutoTrigger(elapsed))
			{
				if (secondary != null)
				{
					secondary.Reload(1);
				}
			}

			if (airframe.IsAlive)
			{
				if (pattern == FlightPattern.UserControlled)
				{
					if (reloadHealth.AutoTrigger(elapsed))
					{
						airframe.TakeHealing(1f, airframe.ID);
					}
				}
			}

			flighttime += elapsed;
			switch (pattern)
			{
				case FlightPattern.UserControlled:
					DebugText.Write("Time Stretch [" + elapsed + "]");
					DebugText.Write("Player Velocity [" + airframe.Velocity  + "]");
					break;

				// The wave phase comes from the scrolled screen X rather than the fighter's own
				// position, so all SinWave fighters bob in step. Each call drifts the fighter 1.5
				// units left and up to 2 vertically per unit of elapsed time.
				case FlightPattern.SinWave:
					Vector3 movement = airframe.Position;
					float t = Helper.Radianize((screenPosition.X / 30f));
					float wave = (float)Math.Sin(t);
					wave *= 2f * (float)elapsed;

					movement.X -= 1.5f * (float)elapsed;
					movement.Y -= wave;
					movement.Z = (screenPosition.Z);
					airframe.Locomotion.MoveTo(movement);

					if (IsShotClear())
					{
						FirePrimary();
					}

					break;

				case FlightPattern.StraightAhead:
					Vector3 m2 = airframe.Position;
					m2.X -= 1.5f * (float)elapsed;
					m2.Z = screenPosition.Z;
					airframe.Locomotion.MoveTo(m2);

					if (IsShotClear())
					{
						FirePrimary();
					}

					break;

				// In stage one, the fighter heads for the right edge at Z 0, with a target Y that
				// swings up to 100 units with the screen scroll. It switches stage once within 20
				// units of that edge and within 0.5 of Z 0. After that it drifts left at 2 units
				// per unit of elapsed time and fires.
				case FlightPattern.ToBackThenOff:
					Vector3 target = Vector3.Zero;

					if (!secondstage)
					{
						target = screenPosition;
						t = Helper.Radianize((screenPosition.X / 100));
						target.Y = (float)(Math.Sin(t) * 100f);
						target.X = ScreenCorner2.X;
						target.Z = 0;

						if (airframe.Position.X > ScreenCorner2.X - 20f && airframe.Position.Z > -0.5f && airframe.Position.Z < 0.5f)
						{
							secondstage = true;
						}
					}
					else
					{
						target = airframe.Position;

						target.X -= 2f * (float)elapsed;
						target.Z = screenPosition.Z;
						if (IsShotClear())
						{
							FirePrimary();
						}
					}

					airframe.Locomotion.MoveTo(target);

					break;
				case FlightPattern.Bounce:
					// Every 90 frames a new target is picked. Its X lies between 25 and 225 units
					// left of the right edge, depending on Randomf. Its Y is set to the opposite
					// vertical edge, and a Y of exactly 0 keeps the previous target's Y. The
					// stored targetposition persists between picks.
					if (flightRepath.AutoTrigger(elapsed))
					{
						targetposition.X = ScreenCorner2.X - (Helper.Randomf * 200f + 25f);

						if (Position.Y < 0f)
						{
							targetposition.Y = ScreenCorner2.Y;
						}

						if (Position.Y > 0f)
						{
							targetposition.Y = ScreenCorner1.Y;
						}

						targetposition.Z = screenPosition.Z;
						airframe.Locomotion.MoveTo(targetposition);
					}

					if (IsShotClear())
					{
						FirePrimary();
					}

					DebugText.Write("Actual: " + Position + " Destination: " + targetposition);

					break;
				case FlightPattern.Bomber:
					// On first crossing the right edge, MaxHealth drops once to 50, because
					// secondstage keeps this from running again. The bomber then heads 1000 units
					// left and fires missiles while more than 40 units right of screen centre.
					if (airframe.Position.X < ScreenCorner2.X && !secondstage)
					{
						secondstage = true;
						airframe.MaxHealth = 50f;
					}

					target = airframe.Position;
					target.X -= 1000f;
					target.Z = 0f;

					airframe.Locomotion.MoveTo(target);

					if ((Position.X > ScreenPosition.X+40f))
					{
						FireSecondary();
					}
					break;
				case FlightPattern.Fixed:

					// Fixed works the same way: a one-time drop to 35 MaxHealth on entering the
					// screen. The turret turns 5% of the way toward PlayerShip on each call, not
					// scaled by elapsed time. When its Y exactly equals the player's Y, the aim is
					// replaced by a fixed -90 degree turn about Up.
					if (airframe.Position.X < ScreenCorner2.X && !secondstage)
					{
						secondstage = true;
						airframe.MaxHealth = 35f;
					}


					Quaternion quat = Helper.RotateToFaceQuaternion(
						airframe.Position,
						PlayerShip.Position,
						Vector3.Forward);

					if (airframe.Position.Y == PlayerShip.Position.Y)
					{
						quat =
							Quaternion.CreateFromAxisAngle(
							Vector3.Up, MathHelper.PiOver2 * -1);
					}

					airframe.Rotation =
						Quaternion.Lerp(airframe.Rotation, quat, 0.05f);
						
					airframe.ApplyTransform();

					if (IsShotClear())
					{
						FirePrimary();						
					}

					DebugText.Write("Position: " + airframe.Position + " Player: "+PlayerShip.Position);
					break;

				case FlightPattern.Capital:
					SpinDirect direct = airframe.Locomotion as SpinDirect;
					if (direct != null)
					{
						// The spin decrement shrinks as Scale grows. For example, at Scale 2 it is
						// 0.05/8 = 0.00625 per unit of elapsed time. The angle is then wrapped by
						// Radianize, and the ship drifts right at 0.5 units per unit of elapsed
						// time.
						spin -= (0.05f / (airframe.Scale * 4f)) * (float)elapsed;

						Helper.Radianize(ref spin);
						direct.Spin = spin;
					}

					Vector3 movementc = airframe.Position;
					movementc.X += 0.5f * (float)elapsed;

					airframe.Locomotion.MoveTo(movementc);

					DebugText.Write("Capital Velocity[" + airframe.Velocity + "]");
					break;

			}

		}

		public bool Active
		{
			get { return airframe.Active; }
			set { airframe.Active = value; }
		}

		private ChiseDriveGame Game { get; set; }


		public enum FlightPattern
		{
			UserControlled,
			ToBackThenOff,
			SinWave,
			StraightAhead,
			Bomber,
			Fixed,
			Capital,
			Bounce
		};

		private bool secondstage = false;
		private Vector3 targetposition;

	}
}
