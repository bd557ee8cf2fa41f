/*
 * Runs one player's side-scrolling level. The constructor builds fixed pools of enemy fighters and
 * three bosses; Reset starts a run and Close deactivates everything again. Each Update eases the
 * time warp, turns controller input into a clamped offset from the scrolling screen position and
 * fires level events keyed on that position. It then updates the pools and bosses, aims the camera
 * from the warp and the ship, and counts down the respawn and level-end timers. NewEvent adds
 * score from unit events that involve the player's ship. EventSystem must be assigned before Reset
 * or Update runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using GunsLoaded.GunsUnits;
using ChiseDrive;
using ChiseDrive.Input;
using ChiseDrive.Graphics;
using ChiseDrive.Units;
using ChiseDrive.Physics;
using ChiseDrive.Cameras;
using Timer = ChiseDrive.Timer;


namespace GunsLoaded.UserInterface
{
	class User : ChiseDrive.Player
	{
		/// <summary>
		/// Pool sizes. At most this many of each enemy type can be active at once, because
		/// SpawnAvailable drops the request when every pooled fighter is busy.
		/// </summary>
		private const int MaxDragonfly = 50;
		private const int MaxMudraker = 4;
		private const int MaxBomber = 6;
		private const int MaxLaser = 12;
		private const int MaxCarrier = 3;
		private const int MaxCruiser = 8;
		
		/// <summary>
		/// Speed is the thrust added per input, scaled by Game.TimeSkew. MaxTimeSkew sets the warp
		/// range, so dir.X of ±1 targets a warp of 1.7 or 0.3.
		/// </summary>
		private const float Speed = 5f;
		private const float MaxTimeSkew = 0.7f;
		
		private UserInput input;
		
		private Fighter ship;
		
		private Fighter[] dragonfly;
		private Fighter[] mudraker;
		private Fighter[] bomber;
		private Fighter[] laser;
		private Fighter[] carrier;
		private Fighter[] cruiser;
		
		private Boss cruiserGunship;
		private Boss station;
		private Boss warship;
		
		private SideGUI gui;
		private bool scrollDone;
		private bool active;
		
		private ControllerVibration vibration = new ControllerVibration();
		
		/// <summary>
		/// Limits on the ship's offset from screenposition: ±275 on X and ±150 on Y.
		/// </summary>
		private Vector2 maxDelta = new Vector2(275, 150);

		/// <summary>
		/// In Update the camera sits at the scene center plus CameraOffset times the zoom, and
		/// looks at the scene center plus CameraFocus.
		/// </summary>
		private Vector3 CameraOffset = new Vector3(5, 0, 900f);
		private Vector3 CameraFocus = new Vector3(5, 0, 0);
		private Vector3 SpawnOffset = new Vector3(1200, 0, 0);
		private Vector3 ShipSpawnPoint = new Vector3(-400f, 0, 0);
		
		/// <summary>
		/// The level scroll position. It advances along X until an EndScroll event, and EventSystem
		/// uses its X to decide which events are due.
		/// </summary>
		private Vector3 screenposition = Vector3.Zero;
		private Vector3 screenincrement = new Vector3(1, 0, 0);
		
		/// <summary>
		/// The ship's offset from screenposition, built up by thrust. DeltaReset puts the ship 100
		/// units behind the center after each respawn.
		/// </summary>
		private Vector2 deltaposition = Vector2.Zero;
		private Vector2 DeltaReset = new Vector2(-100f, 0);
		
		private float cullDistance = 500f;
		
		/// <summary>
		/// The current time scale, copied into Game.TimeSkew every update. TimeZoom input eases it
		/// toward a target, and Update eases it back toward 1.
		/// </summary>
		private float timeWarp = 1f;
		
		private Faction Enemy = new Faction("Enemy");
		private Faction BossFaction = new Faction("Boss");
		private Faction Player = new Faction("Player");
		
		/// <summary>
		/// levelDoneTimer delays the level result after a boss dies. respawnTimer counts down while
		/// the ship is dead. controlFreeze blocks ship input for 50 frames after each spawn.
		/// </summary>
		private Timer levelDoneTimer = Time.Zero;
		private Timer respawnTimer = Time.Zero;
		private Timer controlFreeze = Time.Zero;
		
		/// <summary>
		/// Setting Pause triggers this cooldown. Until it is ready again, carriers and cruisers
		/// skip ScreenCull.
		/// </summary>
		private Cooldown PauseCooldown = new Cooldown(Time.FromFrames(10));
		/// <summary>
		/// Sets the spacing of the low-health heartbeat vibration.
		/// </summary>
		private Cooldown heartbeatCooldown = new Cooldown(Time.FromFrames(15));
		
		public SideGUI GUI
		{
			get { return this.gui; }
		}
		
		public EventSystem EventSystem
		{
			get;
			set;
		}
		
		public GunsLoaded Game
		{
			get;
			set;
		}
		
		/// <summary>
		/// Write-only. It passes the pause state to the vibration and restarts PauseCooldown.
		/// </summary>
		public bool Pause
		{
			set {
				this.vibration.Pause = value;
				this.PauseCooldown.Trigger();
				}
		}
		
		public User(GunsLoaded manager, PlayerIndex index)
			: base(manager)
		{
			this.Game = manager;
			
			this.ship = new Fighter(this.Game, this.Game.Content.Load<UnitSettings>("Units/Firebug"), this.Player);
			
			// Fighter.PlayerShip is static and shared by every Fighter, so building another User
			// replaces it.
			Fighter.PlayerShip = this.ship;
			
			this.dragonfly = new Fighter[User.MaxDragonfly];
			for (int i = 0; i < MaxDragonfly; i++) {
				this.dragonfly[i] = new Fighter(this.Game, this.Game.Content.Load<UnitSettings>("Units/Dragonfly"), this.Enemy);
			}
			this.mudraker = new Fighter[User.MaxMudraker];
			for (int i = 0; i < MaxMudraker; i++) {
				this.mudraker[i] = new Fighter(this.Game, this.Game.Content.Load<UnitSettings>("Units/Mudraker"), this.Enemy);
			}
			this.bomber = new Fighter[User.MaxBomber];
			for (int i = 0; i < MaxBomber; i++) {
				this.bomber[i] = new Fighter(this.Game, this.Game.Content.Load<UnitSettings>("Units/starfire"), this.Enemy);
			}
			this.laser = new Fighter[User.MaxLaser];
			for (int i = 0; i < MaxLaser; i++) {
				this.laser[i] = new Fighter(this.Game, this.Game.Content.Load<UnitSettings>("Units/laser"), this.Enemy);
			}
			this.carrier = new Fighter[User.MaxCarrier];
			for (int i = 0; i < MaxCarrier; i++) {
				this.carrier[i] = new Fighter(this.Game, this.Game.Content.Load<UnitSettings>("Units/carrier"), this.Enemy);
			}
			this.cruiser = new Fighter[User.MaxCruiser];
			for (int i = 0; i < MaxCruiser; i++) {
				this.cruiser[i] = new Fighter(this.Game, this.Game.Content.Load<UnitSettings>("Units/gunship"), this.Enemy);
			}
			
			var turrets = new UnitSettings[] {
			    this.Game.Content.Load<UnitSettings>("Units/SaucerGuns"),
			    this.Game.Content.Load<UnitSettings>("Units/SaucerMissiles"),
			    this.Game.Content.Load<UnitSettings>("Units/SaucerLaser")
				};
			
			this.warship = new Boss(this.Game, this.Game.Content.Load<UnitSettings>("Units/Saucer"), turrets, this.BossFaction);
			
			turrets = new UnitSettings[] {
			    this.Game.Content.Load<UnitSettings>("Units/SpireGuns"),
			    this.Game.Content.Load<UnitSettings>("Units/SpireMissiles"),
			    this.Game.Content.Load<UnitSettings>("Units/SpireLaser")
				};
			
			this.station = new Boss(this.Game, this.Game.Content.Load<UnitSettings>("Units/Spire"), turrets, this.BossFaction);
			
			turrets = new UnitSettings[] { this.Game.Content.Load<UnitSettings>("Units/CruiserGunship") };
			
			this.cruiserGunship = new Boss(this.Game, this.Game.Content.Load<UnitSettings>("Units/Cruiser"), turrets, this.BossFaction);
			
			// Player and Enemy hate each other and each is allied with itself. Boss and Player
			// hate each other. No alignment between Boss and Enemy is set here.
			this.Player.SetAlignment("Enemy", Alignment.Hate);
			this.Enemy.SetAlignment("Player", Alignment.Hate);
			
			this.Player.SetAlignment("Player", Alignment.Ally);
			this.Enemy.SetAlignment("Enemy", Alignment.Ally);
			
			this.BossFaction.SetAlignment("Player", Alignment.Hate);
			this.Player.SetAlignment("Boss", Alignment.Hate);
			
			this.gui = new SideGUI(Game);
			// The missile display is sized from the ship's secondary ammo capacity.
			this.gui.SetupMissiles(ship.Secondary.AmmoMax);
			gui.FadeOut();
			
			SetPlayerController(index);
		}
		
		/// <summary>
		/// Starts a run. Scrolling begins at X 1280, so the ship spawns at X 880 (1280 − 400).
		/// Bosses wait, controls freeze for 50 frames, and the events and GUI restart.
		/// </summary>
		public void Reset()
		{
			screenposition = new Vector3(1280, 0, 0);
			
			this.scrollDone = false;
			
			this.deltaposition = DeltaReset;
			this.active = true;
			
			LevelDone = false;
			
			this.cruiserGunship.ActiveState = Boss.State.Waiting;
			this.warship.ActiveState = Boss.State.Waiting;
			this.station.ActiveState = Boss.State.Waiting;

			this.gui.FadeIn();
			
			ship.Spawn(screenposition + ShipSpawnPoint, Vector3.Right, Fighter.FlightPattern.UserControlled);
			controlFreeze = Time.FromFrames(50);

			EventSystem.Reset();
			gui.Reset();
			
			respawnTimer = Time.FromSeconds(3f);
			vibration.Reset();
		}
		
		/// <summary>
		/// Deactivates the ship and every pooled fighter, sets bosses back to Waiting, and clears
		/// active so Update returns early. All objects stay allocated, ready for the next Reset.
		/// </summary>
		public void Close()
		{
			this.ship.Active = false;
			
			foreach (Fighter fighter in dragonfly) {
				fighter.Active = false;
			}
			foreach (Fighter fighter in mudraker) {
				fighter.Active = false;
			}
			foreach (Fighter fighter in bomber) {
				fighter.Active = false;
			}
			foreach (Fighter fighter in laser) {
				fighter.Active = false;
			}
			foreach (Fighter fighter in carrier) {
				fighter.Active = false;
			}
			foreach (Fighter fighter in cruiser) {
				fighter.Active = false;
			}
			
			this.active = false;
			
			this.cruiserGunship.ActiveState = Boss.State.Waiting;
			this.warship.ActiveState = Boss.State.Waiting;
			this.station.ActiveState = Boss.State.Waiting;
			
			vibration.Reset();
		}
		
		/// <summary>
		/// Releases the GUI, the ship, the three bosses and every pooled fighter.
		/// </summary>
		public override void Dispose()
		{
			gui.Dispose();
			ship.Dispose();
			cruiserGunship.Dispose();
			warship.Dispose();
			station.Dispose();
			
			foreach (Fighter fighter in dragonfly) {
				fighter.Dispose();
			}
			foreach (Fighter fighter in mudraker) {
				fighter.Dispose();
			}
			foreach (Fighter fighter in bomber) {
				fighter.Dispose();
			}
			foreach (Fighter fighter in laser) {
				fighter.Dispose();
			}
			foreach (Fighter fighter in carrier) {
				fighter.Dispose();
			}
			foreach (Fighter fighter in cruiser) {
				fighter.Dispose();
			}
		}
		
		/// <summary>
		/// Binds input and vibration to the given controller index, and also refreshes the score
		/// name on the GUI.
		/// </summary>
		public void SetPlayerController(PlayerIndex index)
		{
			this.input = new UserInput(index);
			
			vibration.SetController(index);
			gui.SetScoreName(GunsLoaded.Score.PlayerName);
		}

		public void DoInput()
		{
			// A disconnected controller pauses the game and skips this frame's input.
			if (!input.IsConnected){
				Game.Pause(true);
				return;
			}
			
			InstructionStack inputs = input.GetInput();
			
			// Drains the whole instruction stack each frame. While the ship is dead or controls
			// are frozen, every instruction except PauseGame is ignored.
			while (!inputs.IsEmpty) {
				
				Instruction instruction = inputs.Pop();
				switch (instruction.Type) {
					
					case "Thrust":
						
						if (ship.Unit.IsDead || !controlFreeze.IsZero)
							break;
						
						Vector2 thrust = (Vector2)instruction.Data;
						// Normalizing makes diagonal thrust as fast as straight thrust. A zero
						// vector is skipped because normalizing it would produce NaN.
						if (thrust != Vector2.Zero)
							thrust.Normalize();
						// For example, input (1,1) normalizes to about (0.707, 0.707); times 5 at
						// TimeSkew 1, it adds about 3.54 on each axis before clamping.
						thrust *= Speed * (float)Game.TimeSkew;
						
						deltaposition += thrust;
						
						Helper.Clamp(ref deltaposition.X, -maxDelta.X, maxDelta.X);
						Helper.Clamp(ref deltaposition.Y, -maxDelta.Y, maxDelta.Y);
						
						break;
						
					case "TimeZoom":
						
						if (ship.Unit.IsDead || !controlFreeze.IsZero)
							break;
						
						Vector2 dir = (Vector2)instruction.Data;
						// Only the horizontal axis is used: dir.X of 1 targets 1.7 and −1 targets
						// 0.3.
						float warp = 1f + dir.X * MaxTimeSkew;
						
						Helper.EaseTo(ref timeWarp, warp, .02f, 1f);
						
						break;

					case "FireTwoMissiles":
					
						if (ship.Unit.IsDead || !controlFreeze.IsZero)
							break;
						
						ship.FireSecondary(); ship.FireSecondary(); break;
						
					case "FireOneMissile":

						if (ship.Unit.IsDead || !controlFreeze.IsZero)
							break;
						
						ship.FireSecondary(); break;
						
					case "FireGuns":

						if (ship.Unit.IsDead || !controlFreeze.IsZero)
							break;
	
						ship.FirePrimary(); break;
						
					case "PauseGame":
						
						Game.Pause(true);
					
						break;
						
				}
			}
		}
		
		/// <summary>
		/// Turns unit events into score. Payloads that are not a UnitEvent are ignored, and only
		/// events whose Instigator or Recipient is the player's ship change anything.
		/// </summary>
		public override void NewEvent(string Event, object o)
		{
			
			UnitEvent e = o as UnitEvent;
			
			if (e == null)
				return;
			
		    // Damage from a boss still vibrates the controller but is not added to DamageTaken.
		    bool isBoss = false;
			if (e.Instigator == this.cruiserGunship.ID ||
			    e.Instigator == this.warship.ID ||
			    e.Instigator == this.station.ID)
		    {
			    isBoss = true;
		    }
			
			switch (Event)
			{	
				case "WeaponHit":
					
					if (e.Instigator == ship.ID)
						GunsLoaded.Score.ShotsHit += e.Value;
					break;
					
				case "ShotFired":
					
					if (e.Instigator == ship.ID)
						GunsLoaded.Score.ShotsTaken += e.Value;
					break;
				
				case "TakeDamage":
					if (e.Instigator == ship.ID)
						GunsLoaded.Score.DamageDone += e.Value;
					
					if (e.Recipient == ship.ID)
					{
						if (!isBoss)
							GunsLoaded.Score.DamageTaken += e.Value;
						
						this.vibration.AddVibrationEvent(.4f, .5f, Time.FromFrames(5));
					}
					break;
					
				case "Death":
					if (e.Instigator == ship.ID)
						GunsLoaded.Score.TotalKills += e.Value;
					
					if (e.Recipient == ship.ID)
					{
						this.vibration.AddVibrationEvent(.6f, .9f, Time.FromFrames(30));
					}
					break;
			}
		}
		
		/// <summary>
		/// Spawns the first inactive fighter in the pool. If every fighter is active, the spawn is
		/// dropped without notice.
		/// </summary>
		public void SpawnAvailable(Fighter[] list, Vector3 spawnPoint, Vector3 facing, Fighter.FlightPattern type)
		{
			foreach (Fighter fighter in list) {
				if (!fighter.Active) {
					fighter.Spawn(spawnPoint, facing, type);
					break;
				}
			}
		}
		
		public void UpdateLevel(Time elapsed)
		{
			// Handles one event per call, chosen by EventSystem from screenposition.X. Every spawn
			// point is relative to screenposition.
			EventSystem.Event e = EventSystem.TriggerNextEvent(screenposition.X);
			
			switch (e.type)
			{
				case EventSystem.EventType.SpawnDragonfly:	SpawnAvailable(dragonfly, screenposition + e.spawnPoint, Vector3.Left, Fighter.FlightPattern.SinWave);		break;
				case EventSystem.EventType.SpawnDragonflyD:	SpawnAvailable(dragonfly, screenposition + e.spawnPoint, Vector3.Left, Fighter.FlightPattern.StraightAhead);	break;
				case EventSystem.EventType.SpawnDragonflyS:	SpawnAvailable(dragonfly, screenposition + e.spawnPoint, Vector3.Left, Fighter.FlightPattern.ToBackThenOff);	break;
				case EventSystem.EventType.SpawnMudraker:		SpawnAvailable(mudraker,  screenposition + e.spawnPoint, Vector3.Left, Fighter.FlightPattern.Bounce);		break;
				case EventSystem.EventType.SpawnBomber:	SpawnAvailable(bomber,    screenposition + e.spawnPoint, Vector3.Left, Fighter.FlightPattern.Bomber);	break;
				case EventSystem.EventType.SpawnLaser:	SpawnAvailable(laser,    screenposition + e.spawnPoint, Vector3.Left, Fighter.FlightPattern.Fixed);		break;
				
				// Stops scrolling. After this, screenposition stays fixed while the ship and the
				// units keep updating.
				case EventSystem.EventType.EndScroll: scrollDone = true; break;
				
				case EventSystem.EventType.SpawnBackgroundCarrier: SpawnAvailable(carrier,  screenposition + e.spawnPoint, Vector3.Right, Fighter.FlightPattern.Capital);	break;
				case EventSystem.EventType.SpawnBackgroundGunship: SpawnAvailable(cruiser,  screenposition + e.spawnPoint, Vector3.Right, Fighter.FlightPattern.Capital);		break;
				
				case EventSystem.EventType.SpawnCruiserGunship: cruiserGunship.Spawn(screenposition + e.spawnPoint, ship.Unit, false, false); break;
				
				case EventSystem.EventType.SpawnSaucer: warship.Spawn(screenposition + e.spawnPoint, ship.Unit, true, false); break;
				
				case EventSystem.EventType.SpawnStation: station.Spawn(screenposition + e.spawnPoint, ship.Unit, false, true); break;
				case EventSystem.EventType.None: break;
			}
		}
		
		/// <summary>
		/// Ends the level at once: LevelDone is set with a zero timer, and the GUI and boss health
		/// bars are hidden. Close then clears active, so Update returns early and never calls
		/// LevelSuccess or LevelFailed.
		/// </summary>
		public void ForceEnd()
		{
			this.LevelDone = true;
			this.levelDoneTimer = Time.Zero;
			this.gui.Visible = false;
			
			if (this.station.HealthBar.Visible)
				this.station.HealthBar.Visible = false;
			
			if (this.warship.HealthBar.Visible)
				this.warship.HealthBar.Visible = false;
			
			if (this.cruiserGunship.HealthBar.Visible)
				this.cruiserGunship.HealthBar.Visible = false;
			
			this.Close();
		}
		
		bool levelDone = false;
		bool LevelDone {
			get { return this.levelDone; }
			set { this.levelDone = value; }
		}
		/// <summary>
		/// Order matters here. The warp eases toward 1 before input can push it away. TimeSkew is
		/// set after input, so thrust in DoInput is scaled by the previous frame's skew.
		/// </summary>
		public override void Update(Time elapsed)
		{
			// PauseCooldown keeps ticking even while the level is inactive.
			PauseCooldown.Update(elapsed);
			
			if (!this.active)
				return;

			Helper.EaseTo(ref timeWarp, 1f, .01f, elapsed);
			
			DoInput();
			
			Game.TimeSkew = timeWarp;
			
			UpdateLevel(elapsed);
			
			if (!scrollDone)
			{
				// With an increment of (1,0,0), the screen X grows by elapsed cast to float. The
				// result is shared through the static Fighter.ScreenPosition.
				screenposition += screenincrement * (float)elapsed;
			
				Fighter.ScreenPosition = screenposition;
			}
			
			// The ship is steered to the screen position plus its offset, so it travels with the
			// scroll while the offset stays put.
			ship.FlyTo(new Vector3(screenposition.X + deltaposition.X, screenposition.Y + deltaposition.Y, screenposition.Z));
			ship.Update(elapsed);
			
			Vector3 killPosition = screenposition;
			killPosition.X -= cullDistance;
			
			foreach (Fighter f in dragonfly)
			{
				if (f.Active){
					f.Update(elapsed);
					f.ScreenCull();
				}
			}
			foreach (Fighter f in mudraker)
			{
				if (f.Active){
					f.Update(elapsed);
				}
			}
			foreach (Fighter f in bomber)
			{
				if (f.Active){
					f.Update(elapsed);
					f.ScreenCull();
				}
			}
			foreach (Fighter f in laser)
			{
				if (f.Active){
					f.Update(elapsed);
					f.ScreenCull();
				}
			}
			foreach (Fighter f in carrier)
			{
				if (f.Active){
					f.Update(elapsed);
					// Culling of carriers and cruisers waits until PauseCooldown is ready.
					if (PauseCooldown.IsReady)
						f.ScreenCull();
				}
			}
			foreach (Fighter f in cruiser)
			{
				if (f.Active){
					f.Update(elapsed);
					if (PauseCooldown.IsReady)
						f.ScreenCull();
				}
			}
			
			// Below 30% health, a weak vibration pulse repeats, paced by heartbeatCooldown.
			if (ship.Health < .3f && heartbeatCooldown.AutoTrigger(elapsed))
			{
				this.vibration.AddVibrationEvent(.1f, .2f, Time.FromFrames(4));
			}
			
			Boss.ScreenPosition = screenposition;
			cruiserGunship.Update(elapsed);
			warship.Update(elapsed);
			station.Update(elapsed);
			
			// Slow motion pulls the camera toward the ship and closer in; speed-up pulls it out,
			// damped by 0.3. At timeWarp 0.5 the lerp is 0.65 and the zoom 0.5. At 1.7 the lerp
			// clamps to 0 and the zoom is 1.21.
			float slowZoom = 1f - timeWarp;
			float targetLerp = slowZoom * 1.3f;
			Helper.Clamp(ref targetLerp, 0, .8f);
			Vector3 sceneCenter = Vector3.Lerp(screenposition, ship.Position, targetLerp);
			
			float zoom = timeWarp - 1f;
			if (zoom > 0f)
				zoom *= .3f;
			
			float targetZoom = 1f + zoom;
			Helper.Clamp(ref targetZoom, .2f, 1.4f);
			
			Vector3 zoomOffset = CameraOffset * targetZoom;
			
			CameraShot shot = new CameraShot(sceneCenter + zoomOffset, sceneCenter + CameraFocus, 25);
			Game.Camera.ShotTransition(shot, Time.FromFrames(1));
			Game.Camera.Up = Vector3.Up;
			
			// Killing any one boss ends the level. The LevelDone guard makes this block run once:
			// it counts one boss kill and starts a 3-second delay before the result.
			if (!LevelDone)
			if (station.ActiveState == Boss.State.Dead ||
			    this.cruiserGunship.ActiveState == Boss.State.Dead ||
			    this.warship.ActiveState == Boss.State.Dead)
			{
				LevelDone = true;
				
				levelDoneTimer = Time.FromSeconds(3f);
				gui.FadeOut();
				
				if (station.HealthBar.Visible)
					station.HealthBar.FadeOut(5);
				
				if (warship.HealthBar.Visible)
					warship.HealthBar.FadeOut(5);
				
				if (cruiserGunship.HealthBar.Visible)
					cruiserGunship.HealthBar.FadeOut(5);
				
				GunsLoaded.Score.BossKills += 1;
				Game.TryShowPurchase();
			}
			
			// While the ship is dead, respawnTimer counts down from 3 seconds. When it reaches
			// zero, the ship respawns 400 units behind the screen position, the offset resets and
			// a death is counted.
			if (ship.Unit.IsDead)
			{
				if (respawnTimer.IsZero){
					ship.Spawn(screenposition + ShipSpawnPoint, Vector3.Right, Fighter.FlightPattern.UserControlled);
					controlFreeze = Time.FromFrames(50);
					
					deltaposition = DeltaReset;
					GunsLoaded.Score.Deaths += 1;
					respawnTimer = Time.FromSeconds(3f);
				}else{
					respawnTimer -= elapsed;
				}
			}
			
			controlFreeze -= elapsed;
			
			if (!levelDoneTimer.IsZero)
				levelDoneTimer -= elapsed;
			
			// Decides the result after the delay. A dead ship at this moment means failure even if
			// a boss died. Killing the cruiser gunship unlocks level 2 and killing the saucer
			// unlocks level 3, each saved right away.
			if (LevelDone && levelDoneTimer.IsZero)
			{
				if (ship.Unit.IsDead)
					Game.LevelFailed();
				else
					Game.LevelSuccess();
				
				if (cruiserGunship.ActiveState == Boss.State.Dead)
				{
					Game.Settings.Level2Unlocked = true;
					Game.Settings.TryWrite();
				}
				if (warship.ActiveState == Boss.State.Dead)
				{
					Game.Settings.Level3Unlocked = true;
					Game.Settings.TryWrite();
				}
				
				
				
				// Close clears active, so later Updates return early and this block runs only
				// once.
				this.Close();
			}
			
			gui.SetScoreValue(GunsLoaded.Score.CurrentScore);
			gui.SetHealthValue(ship.Health);
			gui.SetLoadedBullets(ship.Primary.AmmoPercent);
			gui.SetLoadedMissiles(ship.Secondary.AmmoLoaded);
			
			gui.Update(1);
			
			vibration.Update(elapsed);
		}

		public override void Draw() 
		{
		}
	}
}
