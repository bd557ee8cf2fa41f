/*
 * Checks individual rules of play in isolation. Enemies and the boss are placed straight into a
 * running level with Spawn, pushed along with TakeDamage, and read back through Run.Field. Each
 * test then steps only as many frames as the rule needs, so every timing in the asserts is counted
 * in 60-per-second frames. The last test builds an EventSystem by hand and needs no game at all.
 */
using ChiseDrive;
using ChiseDrive.Units;
using GunsLoaded.GunsUnits;
using GunsLoaded.UserInterface;
using Microsoft.Xna.Framework;
using Xunit;

namespace GunsLoaded.Tests
{
    public class RuleTests
    {
        [Fact]
        public void EachBossPhaseSpinsFasterAndFiresWiderUntilTheBossEndsDead()
        {
            using (GunsLoaded game = Run.StartLoneWolf())
            {
                Boss boss = Run.Field<Boss>(game.User(), "cruiserGunship");
                Unit airframe = Run.Field<Unit>(boss, "airframe");
                // Spawns the boss at the player's ship instead of flying there, so its phases can
                // be forced by direct damage.
                boss.Spawn(game.Ship().Position, game.Ship().Unit, false, false);
                game.Step(1);
                BossLocomotion spin = (BossLocomotion)airframe.Locomotion;
                WeaponSystem turret = Run.Field<WeaponSystem[]>(boss, "weapons")[0];
                // With no damage taken, the spin speed is 0.001. The asserts then follow spin
                // speed and turret arc as damage drives the phase counter up.
                Assert.Equal(0.001f, spin.RotationSpeed, 5);

                // 500 damage must move the boss to phase 1.
                airframe.TakeDamage(500f, ID.None);
                game.Step(1);
                Assert.Equal(1, Run.Field<int>(boss, "currentphase"));
                Assert.Equal(0.006f, spin.RotationSpeed, 5);
                Assert.Equal(0.7f, turret.FireArc, 5);

                airframe.TakeDamage(1400f, ID.None);
                game.Step(1);
                Assert.Equal(2, Run.Field<int>(boss, "currentphase"));
                // After 1400 more damage the phase is 2 one frame later. Five frames after that it
                // reaches 4 with no further damage.
                game.Step(5);
                Assert.Equal(4, Run.Field<int>(boss, "currentphase"));
                Assert.Equal(0.021f, spin.RotationSpeed, 5);

                // The airframe should be dying one frame after every addon is destroyed, and must
                // reach Dead within 60 more frames.
                foreach (Unit addon in Run.Field<Unit[]>(boss, "addons"))
                    addon.TakeDamage(5000f, ID.None);
                game.Step(1);
                Assert.True(airframe.IsDying);
                game.Step(60);
                Assert.Equal(Boss.State.Dead, boss.ActiveState);
            }
        }

        [Fact]
        public void EnemiesHoldFireOffScreenOrWithAnAllyInTheWay()
        {
            using (GunsLoaded game = Run.StartLoneWolf())
            {
                Vector3 screen = Run.Field<Vector3>(game.User(), "screenposition");
                Fighter[] dragonflies = Run.Field<Fighter[]>(game.User(), "dragonfly");
                // All three dragonflies face left, toward the player. The first is 100 ahead at
                // height 50 with a clear line of fire. The second is 250 ahead on the same line,
                // behind the first. The third is 500 ahead, which the test treats as off screen.
                dragonflies[0].Spawn(screen + new Vector3(100, 50, 0), Vector3.Left, Fighter.FlightPattern.StraightAhead);
                dragonflies[1].Spawn(screen + new Vector3(250, 50, 0), Vector3.Left, Fighter.FlightPattern.StraightAhead);
                dragonflies[2].Spawn(screen + new Vector3(500, -50, 0), Vector3.Left, Fighter.FlightPattern.StraightAhead);
                game.Step(5);
                Assert.True(dragonflies[0].Primary.AmmoLoaded < dragonflies[0].Primary.AmmoMax);
                // A magazine that is still full after five frames means that fighter never fired.
                Assert.Equal(dragonflies[1].Primary.AmmoMax, dragonflies[1].Primary.AmmoLoaded);
                Assert.Equal(dragonflies[2].Primary.AmmoMax, dragonflies[2].Primary.AmmoLoaded);
            }
        }

        [Fact]
        public void ABouncingFighterRepathsWithoutMovingTheScreenEdge()
        {
            using (GunsLoaded game = Run.StartLoneWolf())
            {
                Vector3 screen = Run.Field<Vector3>(game.User(), "screenposition");
                Fighter mudraker = Run.Field<Fighter[]>(game.User(), "mudraker")[0];
                mudraker.Spawn(screen + new Vector3(300, 50, 0), Vector3.Left, Fighter.FlightPattern.Bounce);
                game.Step(1);
                // The bounce repath should put the static ScreenCorner2 at 350 beyond the shared
                // Fighter.ScreenPosition, not beyond the fighter's own spawn point.
                Assert.Equal(Fighter.ScreenPosition.X + 350f, Run.Field<Vector2>(typeof(Fighter), "ScreenCorner2").X);
            }
        }

        [Fact]
        public void BombersAndLaserTurretsWeakenOnceOnScreen()
        {
            using (GunsLoaded game = Run.StartLoneWolf())
            {
                Vector3 screen = Run.Field<Vector3>(game.User(), "screenposition");
                Fighter bomber = Run.Field<Fighter[]>(game.User(), "bomber")[0];
                Fighter laser = Run.Field<Fighter[]>(game.User(), "laser")[0];
                bomber.Spawn(screen + new Vector3(420, 60, 0), Vector3.Left, Fighter.FlightPattern.Bomber);
                laser.Spawn(screen + new Vector3(420, -100, 0), Vector3.Left, Fighter.FlightPattern.Fixed);
                game.Step(1);
                // Placed 420 ahead, both spawn with 300 max health and are expected to drop to 50
                // and 35 within 120 frames.
                Assert.Equal(300f, bomber.Unit.MaxHealth);
                Assert.Equal(300f, laser.Unit.MaxHealth);
                game.Step(120);
                Assert.Equal(50f, bomber.Unit.MaxHealth);
                Assert.Equal(35f, laser.Unit.MaxHealth);
            }
        }

        [Fact]
        public void ADestroyedPlayerRespawnsAfterThreeSecondsAndCountsADeath()
        {
            using (GunsLoaded game = Run.StartLoneWolf())
            {
                Fighter ship = game.Ship();
                // 1000 damage kills the ship. It is still dead at 60 and 210 frames and alive
                // again by 240, which is between 3.5 and 4 seconds after the hit. It returns at
                // full health with one death counted.
                ship.Unit.TakeDamage(1000f, ID.None);
                game.Step(60);
                Assert.True(ship.Unit.IsDead);
                game.Step(150);
                Assert.True(ship.Unit.IsDead);
                game.Step(30);
                Assert.True(ship.Unit.IsAlive);
                Assert.Equal(1f, ship.Health);
                Assert.Equal(1, GunsLoaded.Score.Deaths);
            }
        }

        [Fact]
        public void EventsTriggerInOrderEachAfterItsDistanceFromTheLast()
        {
            EventSystem events = new EventSystem();
            // Each triggerPoint is a distance counted from the event before it, so the three
            // events fall in list order. One call fires at most one event.
            events.Events = new[]
            {
                new EventSystem.Event { type = EventSystem.EventType.SpawnDragonfly, triggerPoint = 100f },
                new EventSystem.Event { type = EventSystem.EventType.SpawnMudraker, triggerPoint = 50f },
                new EventSystem.Event { type = EventSystem.EventType.EndScroll, triggerPoint = 10f },
            };
            events.Reset();

            // A distance of 100 is not past the first trigger point, but 101 is.
            Assert.Equal(EventSystem.EventType.None, events.TriggerNextEvent(100f).type);
            Assert.Equal(EventSystem.EventType.SpawnDragonfly, events.TriggerNextEvent(101f).type);
            // 150 is not yet 50 beyond the first event, so nothing fires. At 1000 the second event
            // fires, and the third fires on the next call at the same distance.
            Assert.Equal(EventSystem.EventType.None, events.TriggerNextEvent(150f).type);
            Assert.Equal(EventSystem.EventType.SpawnMudraker, events.TriggerNextEvent(1000f).type);
            Assert.Equal(EventSystem.EventType.EndScroll, events.TriggerNextEvent(1000f).type);
            // Once the list is used up, calls return an event of type None.
            Assert.Equal(EventSystem.EventType.None, events.TriggerNextEvent(5000f).type);

            // Reset rewinds to the first event, so 101 fires it again.
            events.Reset();
            Assert.Equal(EventSystem.EventType.SpawnDragonfly, events.TriggerNextEvent(101f).type);
        }
    }
}
