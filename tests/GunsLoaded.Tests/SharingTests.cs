/*
 * Tests NetworkSharing over the loopback network inside a running game. Each test first finds an
 * unused port and publishes it in an environment variable. It then drives one or two sharers by
 * stepping simulated 60 fps frames in a loop bounded by wall-clock time. Frame points
 * game.Leaderboard at the sharer's outgoing table before importing and updating, so two sharers on
 * one game take turns as that game's table. The tests then check the merged tables, or how a lone
 * sharer switches between searching and hosting.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GunsLoaded.UserInterface;
using Microsoft.Xna.Framework;
using Xunit;

namespace GunsLoaded.Tests
{
    public class SharingTests
    {
        static void UseFreePort()
        {
            // Port 0 makes the operating system pick a free port, and the listener is stopped at
            // once so that port is released again.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // The port number goes into GUNSLOADED_NET_PORT before any sharer is built or
            // downloading starts.
            Environment.SetEnvironmentVariable("GUNSLOADED_NET_PORT", ((IPEndPoint)probe.LocalEndpoint).Port.ToString());
            probe.Stop();
        }

        static NetworkSharing Sharer(GunsLoaded game, Leaderboard outgoing)
        {
            // Outgoing is the caller's table, while each sharer gets its own new Incoming table
            // built with the true flag.
            return new NetworkSharing(game) { Outgoing = outgoing, Incoming = new Leaderboard(GunsLoaded.Title, true) };
        }

        /// <summary>
        /// One frame of one console: its own table is the game's while its sharing runs.
        /// </summary>
        static void Frame(GunsLoaded game, NetworkSharing sharer, ref TimeSpan total)
        {
            TimeSpan frame = TimeSpan.FromSeconds(1.0 / 60.0);
            total += frame;
            game.Leaderboard = sharer.Outgoing;
            sharer.Outgoing.UpdateImport();
            sharer.Update(new GameTime(total, frame));
        }

        static bool Ranked(Leaderboard table, string name)
        {
            // Only the first MaxList - 1 rows count, so a name sitting in the final row is not
            // treated as ranked.
            return table.SaveData.Take(Leaderboard.MaxList - 1).Any(r => r.name == name);
        }

        [Fact]
        public void TwoConsolesSwapTheirTablesAndMergeTheOthersRowsButNotAnUnrankedPilot()
        {
            UseFreePort();
            using (GunsLoaded game = Run.Start(gamertag: "Alpha"))
            {
                Leaderboard alpha = new Leaderboard(GunsLoaded.Title, false);
                alpha.SetPlayerScore(new Leaderboard.StoreableElement("Alpha") { score1 = 5000 });
                Leaderboard bravo = new Leaderboard(GunsLoaded.Title, false);
                bravo.SetPlayerScore(new Leaderboard.StoreableElement("Bravo") { score2 = 7000 });
                // Charlie is looked up in Alpha's table with no score set, and the assertions
                // below expect him outside the first four rows of both tables.
                alpha.PlayerIndex("Charlie");
                NetworkSharing a = Sharer(game, alpha), b = Sharer(game, bravo);
                // StartDownload is static and is called once, after both sharers exist.
                NetworkSharing.StartDownload();

                TimeSpan total = TimeSpan.Zero;
                DateTime end = DateTime.Now.AddSeconds(60);
                // The loop ends when each table ranks the other console's pilot, or after 60
                // seconds, so a failed exchange ends in the assertions rather than a hang.
                while (DateTime.Now < end && !(Ranked(alpha, "Bravo") && Ranked(bravo, "Alpha")))
                {
                    // Both sharers share one game and one running total, so game time keeps rising
                    // across the two alternating consoles.
                    Frame(game, a, ref total);
                    Frame(game, b, ref total);
                    Thread.Sleep(2);
                }

                // Both tables must end with the same first four names in the same order.
                Assert.Equal(new[] { "SkyCaptain", "Bravo", "Alpha", "Empty" }, alpha.SaveData.Take(4).Select(r => r.name));
                Assert.Equal(new[] { "SkyCaptain", "Bravo", "Alpha", "Empty" }, bravo.SaveData.Take(4).Select(r => r.name));
                Assert.True(GunsMenu.RefreshLeaderboard);
            }
        }

        [Fact]
        public void OneConsoleAloneKeepsSearchingAndHostingInTurn()
        {
            UseFreePort();
            using (GunsLoaded game = Run.Start(gamertag: "Alpha"))
            {
                // A single sharer uses the game's own table, so no second console is there to
                // answer.
                NetworkSharing alone = Sharer(game, game.Leaderboard);
                NetworkSharing.StartDownload();
                TimeSpan total = TimeSpan.Zero;
                int hosted = 0;
                bool wasHosting = false;
                DateTime end = DateTime.Now.AddSeconds(30);
                while (DateTime.Now < end && hosted < 2)
                {
                    Frame(game, alone, ref total);
                    // Hosting is read by reflection, as the private session field being non-null.
                    bool hosting = Run.Field<object>(alone, "session") != null;
                    // Only a change from not hosting to hosting is counted, so two counts mean it
                    // hosted, stopped, and hosted again.
                    if (hosting && !wasHosting)
                        hosted++;
                    wasHosting = hosting;
                    Thread.Sleep(1);
                }
                Assert.Equal(2, hosted);
                Assert.Equal("Rank Updates are Disabled for Trial Mode", NetworkSharing.Status);
            }
        }
    }
}
