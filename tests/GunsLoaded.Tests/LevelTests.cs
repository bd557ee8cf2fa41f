/*
 * Plays the first mission through Run's scripted pad and checks how a level behaves over time:
 * scrolling, weapon fire, kills and score, time warp, the pause menu, and the two endings of the
 * boss fight. Each test starts its own game on a fresh storage folder and reads the score from the
 * static GunsLoaded.Score. The two boss tests differ only in Guide's static trial flag. The paid
 * test turns that flag off and restores it in a finally block, which works because the tests never
 * run in parallel.
 */
using System;
using System.IO;
using ChiseDrive;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using GunsLoaded.GunsUnits;
using Xunit;
using Screen = GunsLoaded.UserInterface.GunsMenu.Screen;

namespace GunsLoaded.Tests
{
    public class LevelTests
    {
        [Fact]
        public void PlayingALevelScrollsSpawnsWavesAndScoresHits()
        {
            using (GunsLoaded game = Run.StartLoneWolf())
            {
                Fighter ship = game.Ship();
                float start = Run.Field<Vector3>(game.User(), "screenposition").X;
                // Seventy frames are enough to fire both guns, because Fly holds the right trigger
                // and adds a left-trigger pulse on frame 0. Both magazines should then be below
                // full.
                game.Fly(70, 60f);
                Assert.True(ship.Primary.AmmoLoaded < ship.Primary.AmmoMax);
                Assert.True(ship.Secondary.AmmoLoaded < ship.Secondary.AmmoMax);
                game.Fly(890, 60f);
                // After 960 frames flown in all, the screen must have scrolled more than 900 units
                // from its starting point.
                Assert.True(Run.Field<Vector3>(game.User(), "screenposition").X > start + 900f);
                Assert.True(GunsLoaded.Score.ShotsTaken > 0 && GunsLoaded.Score.ShotsHit > 0);
                Assert.True(GunsLoaded.Score.TotalKills > 0);
                Assert.True(GunsLoaded.Score.CurrentScore > 0);

                // Holding the right stick left is the warp input. The 120 frames let the slowdown
                // build before the position is sampled.
                game.Hold(120, warp: new Vector2(-1f, 0f));
                float slowed = Run.Field<Vector3>(game.User(), "screenposition").X;
                game.Hold(60, warp: new Vector2(-1f, 0f));
                Assert.True(game.TimeSkew < 0.5f);
                // During the next 60 frames TimeSkew must be under 0.5, and the screen must
                // advance less than 30 units.
                Assert.True(Run.Field<Vector3>(game.User(), "screenposition").X - slowed < 30f);
            }
        }

        [Fact]
        public void PauseResumesOrQuitsToTheScoreScreen()
        {
            using (GunsLoaded game = Run.StartLoneWolf())
            {
                // Start pauses into ShowMenu with Resume highlighted first, so A goes straight
                // back to Play.
                game.Press(Buttons.Start);
                Assert.Equal(GameState.ShowMenu, game.GameState);
                Assert.Equal(new[] { "Resume", "Quit Level" }, game.Labels());
                game.Press(Buttons.A);
                Assert.Equal(GameState.Play, game.GameState);
                game.Step(20);
                game.Press(Buttons.Start);
                // On the second pause, one push down moves to Quit Level, which leaves play for
                // the score screen.
                game.Push(new Vector2(0, -1));
                game.Press(Buttons.A);
                Assert.Equal(GameState.Menu, game.GameState);
                Assert.Equal(Screen.ScoreLevel, game.Screen());
            }
        }

        /// <summary>
        /// Flies at most 60 * 240 frames (four minutes at 60 frames a second) and stops as soon as
        /// the boss is dead. The assert fails the calling test if the boss outlives that limit.
        /// </summary>
        static Boss FlyToTheBossAndKillIt(GunsLoaded game)
        {
            Boss boss = Run.Field<Boss>(game.User(), "cruiserGunship");
            game.Fly(60 * 240, 0f, () => boss.ActiveState == Boss.State.Dead);
            Assert.Equal(Boss.State.Dead, boss.ActiveState);
            return boss;
        }

        [Fact]
        public void KillingTheBossInTrialModeStopsPlayAtThePurchaseScreen()
        {
            using (GunsLoaded game = Run.StartLoneWolf())
            {
                FlyToTheBossAndKillIt(game);
                game.Step(10);
                Assert.Equal(Screen.PurchaseGame, game.Screen());
                Assert.Equal(new[] { "Purchase Game", "Exit Game" }, game.Labels());
                Vector3 stopped = Run.Field<Vector3>(game.User(), "screenposition");
                // A picks Purchase Game. After 300 more frames the screen and the scroll position
                // must be unchanged, showing that play stays stopped and mission two stays locked.
                game.Press(Buttons.A);
                game.Step(300);
                Assert.Equal(Screen.PurchaseGame, game.Screen());
                Assert.Equal(stopped, Run.Field<Vector3>(game.User(), "screenposition"));
                Assert.False(game.Settings.Level2Unlocked);
            }
        }

        [Fact]
        public void KillingTheMoonBossWhenPaidShowsTheScoreAndUnlocksMercury()
        {
            string storage = Run.NewFolder();
            // trialMode is a static field on Guide. The finally block sets it back to true so
            // later tests run in trial mode again.
            Run.Set(typeof(Guide), "trialMode", false);
            try
            {
                using (GunsLoaded game = Run.StartLoneWolf(storage: storage))
                {
                    FlyToTheBossAndKillIt(game);
                    game.Step(200);
                    Assert.Equal(Screen.ScoreLevel, game.Screen());
                    Assert.Equal(1, GunsLoaded.Score.BossKills);
                    Assert.True(game.Settings.Level2Unlocked);
                }
                // The settings file under the title's container folder is read after the game is
                // disposed, then compared byte for byte.
                byte[] saved = File.ReadAllBytes(Path.Combine(storage, GunsLoaded.Title, "Settings"));
                Assert.Equal(new byte[] { 1, 1, 0 }, saved);
            }
            finally
            {
                Run.Set(typeof(Guide), "trialMode", true);
            }
        }
    }
}
