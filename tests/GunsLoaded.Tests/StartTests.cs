/*
 * Checks the state right after start: the title screen and its four labels, the first button
 * tinted LightBlue as the highlighted one, and the menu looper playing the Song3 cue.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace GunsLoaded.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheTitleMenuWithPlayHighlightedAndLoopsTheMenuSong()
        {
            using (GunsLoaded game = Run.Start())
            {
                Assert.Equal(UserInterface.GunsMenu.Screen.Title, game.Screen());
                Assert.Equal(new[] { "Play", "Pilot Rank", "Credits", "Exit Game" }, game.Labels());
                Assert.Equal(Color.LightBlue, Run.Field<Color>(game.Buttons()[0], "Color"));
                // The looper's cuestring and song fields are private, so Run.Field reads them by
                // name.
                object looper = Run.Field<object>(game, "looper");
                Assert.Equal("Song3", Run.Field<string>(looper, "cuestring"));
                Assert.True(Run.Field<Microsoft.Xna.Framework.Audio.Cue>(looper, "song").IsPlaying);
            }
        }
    }
}
