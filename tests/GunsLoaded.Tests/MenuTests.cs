/*
 * Drives the title and level-select menus one input at a time and checks the highlight, the
 * current screen and the button labels. It also checks how the settings file in the storage folder
 * decides which missions are open. From top to bottom the title buttons are Play, Pilot Rank,
 * Credits and Exit Game, which is why the tests count pushes down to reach each one. Two tests
 * share one storage folder across two games, to show that settings written by one game are read by
 * the next.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Screen = GunsLoaded.UserInterface.GunsMenu.Screen;

namespace GunsLoaded.Tests
{
    public class MenuTests
    {
        static readonly Vector2 Up = new Vector2(0, 1), Down = new Vector2(0, -1);

        [Fact]
        public void UpAndDownMoveTheHighlightAndStopAtTheEnds()
        {
            using (GunsLoaded game = Run.Start())
            {
                // Play is highlighted first, so pushing up stays on it instead of wrapping around.
                game.Push(Up);
                Assert.Equal("Play", game.Highlighted());
                game.Push(Down);
                Assert.Equal("Pilot Rank", game.Highlighted());
                // Four pushes from Pilot Rank would go past the last button. The highlight stops
                // at Exit Game, index 3.
                for (int i = 0; i < 4; i++)
                    game.Push(Down);
                Assert.Equal("Exit Game", game.Highlighted());
                // The highlighted button should be LightBlue and an unhighlighted one
                // DarkSlateBlue.
                Assert.Equal(Color.LightBlue, Run.Field<Color>(game.Buttons()[3], "Color"));
                Assert.Equal(Color.DarkSlateBlue, Run.Field<Color>(game.Buttons()[1], "Color"));
            }
        }

        [Fact]
        public void CreditsOpensAndBReturnsToTheTitle()
        {
            using (GunsLoaded game = Run.Start())
            {
                game.Push(Down);
                game.Push(Down);
                game.Press(Buttons.A);
                Assert.Equal(Screen.Credits, game.Screen());
                game.Press(Buttons.B);
                Assert.Equal(Screen.Title, game.Screen());
            }
        }

        [Fact]
        public void LevelSelectOnANewDeviceOpensOnlyTheFirstMissionAndRefusesTheLockedOnes()
        {
            using (GunsLoaded game = Run.Start())
            {
                // From the title, A on Play opens level select.
                game.Press(Buttons.A);
                Assert.Equal(Screen.LevelSelect, game.Screen());
                Assert.Equal(new[] { "Lone Wolf", "Locked", "Locked" }, game.Labels());
                game.Push(Down);
                Assert.Equal("Lone Wolf", game.Highlighted());
                // A mission icon should become visible when its entry is highlighted.
                Assert.True(Run.Field<ChiseDrive.Graphics.Sprite2D>(game.Menu(), "Mission1Icon").Visible);
                game.Press(Buttons.B);
                Assert.Equal(Screen.Title, game.Screen());
            }
        }

        [Fact]
        public void SavedSettingsUnlockTheSecondMissionAfterARestart()
        {
            string storage = Run.NewFolder();
            using (GunsLoaded game = Run.Start(storage))
            {
                // The first game sets and writes the flag, then is disposed before a second game
                // opens the same folder.
                game.Settings.Level2Unlocked = true;
                ((ChiseDrive.Storage.GameFile)game.Settings).TryWrite();
            }
            using (GunsLoaded game = Run.Start(storage))
            {
                game.Press(Buttons.A);
                // The second game reads the saved flag, so mission two shows its name instead of
                // Locked.
                Assert.Equal(new[] { "Lone Wolf", "Tango Garden", "Locked" }, game.Labels());
                game.Push(Down);
                Assert.Equal("Tango Garden", game.Highlighted());
                Assert.True(Run.Field<ChiseDrive.Graphics.Sprite2D>(game.Menu(), "Mission2Icon").Visible);
            }
        }

        [Fact]
        public void ADamagedSettingsFileIsDeletedAndTheDefaultsApply()
        {
            string storage = Run.NewFolder();
            string file = Path.Combine(storage, GunsLoaded.Title, "Settings");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // A one-byte Settings file is written as damage. The asserts expect the game to delete
            // it when it starts and fall back to mission one open and mission two locked.
            File.WriteAllBytes(file, new byte[] { 1 });
            using (GunsLoaded game = Run.Start(storage))
            {
                Assert.False(File.Exists(file));
                Assert.True(game.Settings.Level1Unlocked);
                Assert.False(game.Settings.Level2Unlocked);
            }
        }

        [Fact]
        public void ExitGameEndsTheGame()
        {
            using (GunsLoaded game = Run.Start())
            {
                bool exiting = false;
                game.Exiting += (sender, e) => exiting = true;
                for (int i = 0; i < 3; i++)
                    game.Push(Down);
                game.Press(Buttons.A);
                // The Exiting handler is only checked after one more full RunOneFrame, run after
                // Exit Game is chosen.
                game.RunOneFrame();
                Assert.True(exiting);
            }
        }
    }
}
