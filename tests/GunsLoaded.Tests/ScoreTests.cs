/*
 * Checks the score screen, the Pilot Rank table and the Score arithmetic. The menu tests play a
 * short stretch, quit through the pause menu and read the score screen's labels, or page through
 * the leaderboard with its buttons. The Leaderboard tests work on boards built directly, using
 * SetScore, SetPlayerScore, AppendScore, Import and the TryWrite and TryRead pair, then read
 * SaveData to see the ranked rows. A new board already holds a SkyCaptain row, followed by Empty
 * rows after the filled ones, which is why those names appear among the expected rows.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using GunsLoaded.UserInterface;
using Xunit;
using Screen = GunsLoaded.UserInterface.GunsMenu.Screen;

namespace GunsLoaded.Tests
{
    public class ScoreTests
    {
        /// <summary>
        /// Pauses, moves down to Quit Level and chooses it, which lands on the score screen.
        /// </summary>
        static void QuitLevel(GunsLoaded game)
        {
            game.Press(Buttons.Start);
            game.Push(new Vector2(0, -1));
            game.Press(Buttons.A);
        }

        [Fact]
        public void TheScoreScreenListsEachLineAndTheTotalAndAGuestContinuesToTheTitle()
        {
            // With no gamertag the player is a guest, so the screen names Guest and offers only
            // Continue, not Update Rank.
            using (GunsLoaded game = Run.StartLoneWolf(gamertag: null))
            {
                game.Fly(600, 60f);
                QuitLevel(game);
                Assert.Equal(Screen.ScoreLevel, game.Screen());
                string[] texts = game.Texts();
                Assert.Contains("Guest", texts);
                foreach (string line in new[] { "Boss Defeated", "Total Kills", "Damage Done", "Damage Taken", "Accuracy", "Deaths", "Total" })
                    Assert.Contains(line, texts);
                // The total shown must match the static score's CurrentScore rendered as text.
                Assert.Contains(GunsLoaded.Score.CurrentScore.ToString(), texts);
                Assert.Equal(new[] { "Continue" }, game.Labels());
                game.Press(Buttons.A);
                Assert.Equal(Screen.Title, game.Screen());
            }
        }

        [Fact]
        public void UpdateRankStoresTheScoreAndOpensPilotRankOnTheRowAfterARestartToo()
        {
            string storage = Run.NewFolder();
            int score;
            // Signed in as Iceman, the score screen offers Update Rank, which stores the score and
            // opens Pilot Rank.
            using (GunsLoaded game = Run.StartLoneWolf("Iceman", storage))
            {
                game.Fly(600, 60f);
                QuitLevel(game);
                score = GunsLoaded.Score.CurrentScore;
                Assert.Equal(new[] { "Update Rank" }, game.Labels());
                game.Press(Buttons.A);
                Assert.Equal(Screen.LeaderBoard, game.Screen());
                Assert.Contains("Pilot Ratings", game.Texts());
                Leaderboard.StoreableElement row = game.Leaderboard.PlayerScore("Iceman");
                Assert.Equal(score, row.score1);
                int index = game.Leaderboard.PlayerIndex("Iceman");
                // The player's row must fall before the table's last row.
                Assert.True(index < Leaderboard.MaxList - 1);
                object list = Run.Field<object>(typeof(GunsMenu), "LeaderboardList");
                // The on-screen list shows a window of rows starting at its index field, so the
                // player's visible slot is the row index minus that start. The third label in that
                // slot must be yellow.
                object element = Run.Field<object[]>(list, "MyElements")[index - Run.Field<int>(list, "index")];
                Assert.Equal(Color.Yellow, Run.Field<ChiseDrive.Graphics.SpriteLabel2D[]>(element, "MyElements")[2].Color);
            }
            using (GunsLoaded game = Run.Start(storage, "Iceman"))
            {
                Assert.Equal(score, game.Leaderboard.PlayerScore("Iceman").score1);
                // After the restart the stored score is read back. The test expects SkyCaptain at
                // row 1 when the score is above 900000 and at row 0 otherwise.
                Assert.Equal("SkyCaptain", game.Leaderboard.SaveData[score > 900000 ? 1 : 0].name);
            }
        }

        [Fact]
        public void PilotRankPagesThroughTheTable()
        {
            using (GunsLoaded game = Run.Start())
            {
                // Adds 39 named rows with scores 1 to 39, so the table runs past one page.
                for (int i = 1; i < 40; i++)
                    game.Leaderboard.SetScore(new Leaderboard.StoreableElement("Pilot" + i) { score1 = i });
                // One push down reaches Pilot Rank on the title.
                game.Push(new Vector2(0, -1));
                game.Press(Buttons.A);
                Assert.Equal(Screen.LeaderBoard, game.Screen());
                Assert.Equal(new[] { "Level Select", "Zoom to Score", "Top", "Page Up", "Page Down", "Bottom" }, game.Labels());
                object list = Run.Field<object>(typeof(GunsMenu), "LeaderboardList");
                ChiseDrive.Graphics.SpriteLabel2D[] first = Run.Field<ChiseDrive.Graphics.SpriteLabel2D[]>(Run.Field<object[]>(list, "MyElements")[0], "MyElements");
                // The first visible row shows SkyCaptain, with Top Ace in the label before it.
                Assert.Equal("SkyCaptain", first[2].Label);
                Assert.Equal("Top Ace", first[1].Label);

                // Four pushes down from Level Select reach Page Down, which moves the start index
                // from 0 to 15. The first visible row then reads Pilot25.
                for (int i = 0; i < 4; i++)
                    game.Push(new Vector2(0, -1));
                game.Press(Buttons.A);
                Assert.Equal(15, Run.Field<int>(list, "index"));
                // first still refers to the same label array, which now shows the row at index 15.
                Assert.Equal("Pilot25", first[2].Label);
                // One more push reaches Bottom, which moves the start index to 25.
                game.Push(new Vector2(0, -1));
                game.Press(Buttons.A);
                Assert.Equal(40 - 15, Run.Field<int>(list, "index"));
                // Two pushes up reach Page Up, which moves the start from 25 back to 10.
                game.Push(new Vector2(0, 1));
                game.Push(new Vector2(0, 1));
                game.Press(Buttons.A);
                Assert.Equal(10, Run.Field<int>(list, "index"));
                // One more push up reaches Top, which sets the start back to 0.
                game.Push(new Vector2(0, 1));
                game.Press(Buttons.A);
                Assert.Equal(0, Run.Field<int>(list, "index"));
                // B from Pilot Rank returns to the title.
                game.Press(Buttons.B);
                Assert.Equal(Screen.Title, game.Screen());
            }
        }

        [Fact]
        public void TheTableRanksByTotalKeepsEachNamesBestAndLeavesGuestsOut()
        {
            Leaderboard board = new Leaderboard("Test", false);
            board.SetScore(new Leaderboard.StoreableElement("Ace") { score1 = 500000, score2 = 500000 });
            board.SetScore(new Leaderboard.StoreableElement("Rookie") { score1 = 10 });
            // Composite adds the scores: Ace's 500000 + 500000 gives 1000000. The two Rookie
            // entries leave a single row with 10 + 20 = 30.
            board.SetScore(new Leaderboard.StoreableElement("Rookie") { score2 = 20 });
            // Guest's 2000000 would top the table, yet no Guest row appears among the first four.
            board.SetScore(new Leaderboard.StoreableElement("Guest") { score1 = 2000000 });
            // SetPlayerScore with a score of 1 leaves Ace's higher row in place.
            board.SetPlayerScore(new Leaderboard.StoreableElement("Ace") { score1 = 1 });
            Assert.Equal(new[] { "Ace", "SkyCaptain", "Rookie", "Empty" }, board.SaveData.Take(4).Select(r => r.name));
            Assert.Equal(1000000, board.SaveData[0].Composite);
            Assert.Equal(30, board.SaveData[2].Composite);
            Assert.Equal(1, board.SaveData.Count(r => r.name == "Rookie"));
        }

        [Fact]
        public void ImportMergesAnotherTableOverLaterFramesWithoutRepeatingNames()
        {
            Leaderboard local = new Leaderboard("Test", false);
            local.SetScore(new Leaderboard.StoreableElement("Maverick") { score1 = 100 });
            Leaderboard other = new Leaderboard("Test", true);
            // The other board is filled with AppendScore, in descending order.
            other.AppendScore(new Leaderboard.StoreableElement("Viper") { score1 = 1000000 });
            other.AppendScore(new Leaderboard.StoreableElement("Goose") { score1 = 500 });
            other.AppendScore(new Leaderboard.StoreableElement("Maverick") { score1 = 50 });

            // Import spreads the merge over several frames. UpdateImport is called until
            // HasChanged turns false, which the test expects after 102 calls.
            local.Import(other);
            int frames = 0;
            do
            {
                local.UpdateImport();
                frames++;
            }
            while (local.HasChanged);
            Assert.Equal(102, frames);
            // Maverick's local 100 outranks the imported 50, and only one Maverick row remains.
            Assert.Equal(new[] { "Viper", "SkyCaptain", "Goose", "Maverick", "Empty" }, local.SaveData.Take(5).Select(r => r.name));
            Assert.Equal(1, local.SaveData.Count(r => r.name == "Maverick"));
        }

        [Fact]
        public void AnAssignedTableOfAnotherLengthIsBroughtBackToFullSize()
        {
            Leaderboard board = new Leaderboard("Test", false);
            // An array MaxList + 5 long is cut back to MaxList on the next SetScore.
            board.SaveData = Enumerable.Repeat(Leaderboard.StoreableElement.Empty, Leaderboard.MaxList + 5).ToArray();
            board.SetScore(new Leaderboard.StoreableElement("Ace") { score1 = 10 });
            Assert.Equal(Leaderboard.MaxList, board.SaveData.Length);
            Assert.Equal("Ace", board.SaveData[0].name);

            // A 10-long array of default entries is grown back to MaxList on the next SetScore,
            // and ScratchData is resized with it.
            board.SaveData = new Leaderboard.StoreableElement[10];
            board.SetScore(new Leaderboard.StoreableElement("Ace") { score1 = 20 });
            Assert.Equal(Leaderboard.MaxList, board.SaveData.Length);
            Assert.Equal(Leaderboard.MaxList, board.ScratchData.Length);
            board.ClearList();
        }

        [Fact]
        public void TheTableSurvivesAWriteAndReadButADamagedOrOldSeasonFileIsDeleted()
        {
            StorageDevice device = new StorageDevice(Run.NewFolder());
            Leaderboard board = new Leaderboard("Test", false);
            // Round trip: the board is written to the device's Test container and read into a
            // second board, and the first three rows must print the same.
            board.SetPlayerScore(new Leaderboard.StoreableElement("Hollywood") { score3 = 42 });
            Assert.True(board.TryWrite(device));
            Leaderboard read = new Leaderboard("Test", true);
            Assert.True(read.TryRead(device));
            Assert.Equal(board.SaveData.Take(3).Select(r => r.ToString()), read.SaveData.Take(3).Select(r => r.ToString()));

            string file = Path.Combine(device.OpenContainer("Test").Path, "Leaderboard");
            // Each of the two byte arrays is written over the file in turn. Reading must delete
            // the file and leave the new board's SkyCaptain and Empty rows.
            foreach (byte[] damaged in new[] { new byte[] { 1, 0 }, new byte[] { 2, 0, 0, 0, 0, 0, 0, 0 } })
            {
                File.WriteAllBytes(file, damaged);
                Leaderboard seeded = new Leaderboard("Test", false);
                seeded.TryRead(device);
                Assert.False(File.Exists(file));
                Assert.Equal("SkyCaptain", seeded.SaveData[0].name);
                Assert.Equal("Empty", seeded.SaveData[1].name);
            }
        }

        [Fact]
        public void TheScoreWeighsAccuracyByShotsAndNeverGoesBelowZero()
        {
            // Expected values: 2 kills give 2000. 25 hits from 50 shots give 25000, while the same
            // half rate over 400 shots gives 50000, so accuracy counts for more as shots grow.
            Score score = new Score { TotalKills = 2, ShotsTaken = 50, ShotsHit = 25 };
            Assert.Equal(2000 + 25000, score.CurrentScore);
            score.ShotsTaken = 400;
            score.ShotsHit = 200;
            Assert.Equal(2000 + 50000, score.CurrentScore);
            // 3 deaths give -60000, which outweighs 52000, and CurrentScore stops at 0 instead of
            // going negative.
            score.Deaths = 3;
            Assert.Equal(-60000, score.DeathPoints);
            Assert.Equal(0, score.CurrentScore);
            // Reset clears the counts, leaving a score of 0.
            score.Reset();
            Assert.Equal(0, score.CurrentScore);
        }
    }
}
