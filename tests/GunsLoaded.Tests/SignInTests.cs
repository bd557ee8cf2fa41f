/*
 * Tests the sign-in prompt shown before a mission. PickLoneWolf starts the game, optionally with a
 * gamertag, and presses A twice from the title menu; each test then acts on the screen that
 * leaves. Without a gamertag a guest-score screen offers Ok and Sign In. With one, the mission
 * starts at once.
 */
using ChiseDrive;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Screen = GunsLoaded.UserInterface.GunsMenu.Screen;

namespace GunsLoaded.Tests
{
    public class SignInTests
    {
        static GunsLoaded PickLoneWolf(string gamertag = null)
        {
            GunsLoaded game = Run.Start(gamertag: gamertag);
            game.Press(Buttons.A);
            game.Press(Buttons.A);
            return game;
        }

        [Fact]
        public void NotSignedInAMissionAsksFirstAndOkPlaysAsGuest()
        {
            using (GunsLoaded game = PickLoneWolf())
            {
                Assert.Equal(Screen.GuestScore, game.Screen());
                Assert.Equal(new[] { "Ok", "Sign In" }, game.Labels());
                game.Press(Buttons.A);
                Assert.Equal(GameState.Play, game.GameState);
                Assert.Equal("Guest", GunsLoaded.Score.PlayerName);
            }
        }

        [Fact]
        public void SignInFromTheGuestScreenPlaysUnderTheGamertag()
        {
            using (GunsLoaded game = PickLoneWolf())
            {
                // The gamertag is set before Sign In is chosen, and the test expects that sign-in
                // to use it as the player name.
                System.Environment.SetEnvironmentVariable("GUNSLOADED_GAMERTAG", "Maverick");
                // The stick push moves the highlight off Ok and onto Sign In before A selects it.
                game.Push(new Microsoft.Xna.Framework.Vector2(0, -1));
                game.Press(Buttons.A);
                Assert.Equal(GameState.Play, game.GameState);
                Assert.Equal("Maverick", GunsLoaded.Score.PlayerName);
            }
        }

        [Fact]
        public void BOnTheGuestScreenGoesBackToLevelSelect()
        {
            using (GunsLoaded game = PickLoneWolf())
            {
                game.Press(Buttons.B);
                Assert.Equal(Screen.LevelSelect, game.Screen());
            }
        }

        [Fact]
        public void SignedInFromTheStartAMissionStartsAtOnceWithTheGamertagOnTheHud()
        {
            using (GunsLoaded game = PickLoneWolf("Goose"))
            {
                Assert.Equal(GameState.Play, game.GameState);
                // The HUD label is reached by reflection through the private user and gui fields.
                object gui = Run.Field<object>(Run.Field<object>(game, "user"), "gui");
                Assert.Equal("Goose", Run.Field<ChiseDrive.Graphics.SpriteLabel2D>(gui, "name").Label);
            }
        }
    }
}
