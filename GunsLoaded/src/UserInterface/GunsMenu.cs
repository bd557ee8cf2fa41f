/*
 * Builds and runs the menu screens (title, level select, leaderboard, score summary, guest
 * warning, purchase, credits and pause) as lists of 2D sprites and labels drawn over a slowly
 * turning ship. The static Initialize must run before any instance is made, because the
 * constructor and OpenScreen use the static Game, Inputs, LeaderboardList and BackgroundShip. Each
 * screen change runs CloseScreen, which hides and clears every list, and then OpenScreen, which
 * rebuilds them; SetBackTarget is often called after that. Update runs once per frame: it
 * refreshes labels that depend on sign-in, unlock or trial state, and polls all four pads. Up and
 * Down go to SelectedButton, A goes to DoAction, which acts on the selected button's label text,
 * and B goes to BackTarget. It then moves the camera, the ship and the cycling control tips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChiseDrive;
using ChiseDrive.Cameras;
using ChiseDrive.Graphics;
using ChiseDrive.Input;
using ChiseDrive.Units;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace GunsLoaded.UserInterface
{
    /// <summary>
    /// Only one screen's sprites exist per instance at a time, held in Buttons, Tips and
    /// ScreenComponents. The static fields (Game, LeaderboardList, BackgroundShip,
    /// CurrentController, angle and the inputs) are shared by every instance.
    /// </summary>
    public class GunsMenu
    {
        /// <summary>
        /// These strings are the button text, the case labels in DoAction, the labels compared in
        /// Update's icon fades and the leaderboard column headers. Editing one changes all of those
        /// matches at once.
        /// </summary>
        const string Mission1 = "Lone Wolf";
        const string Mission2 = "Tango Garden";
        const string Mission3 = "Reflex Point";

        /// <summary>
        /// Index into Buttons of the highlighted button. OpenScreen writes it directly to reset it
        /// to 0, which skips the property setter's recoloring; each screen colors its first button
        /// active itself.
        /// </summary>
        int selected;
        /// <summary>
        /// Static, so the same leaderboard rows are reused across screens and instances. It is
        /// shown only by the leaderboard screen and hidden by every CloseScreen.
        /// </summary>
        static ScoreList LeaderboardList;
        static Unit BackgroundShip;
        /// <summary>
        /// Update sets this to the pad whose instruction is being handled before acting on it.
        /// Every gamer lookup (sign-in, Live status, gamertag, purchase rights) follows the last
        /// pad that sent input.
        /// </summary>
        public static PlayerIndex CurrentController;
        static GunsLoaded Game;
        /// <summary>
        /// Screen that B returns to. OpenScreen resets it to None, in which case B does nothing.
        /// </summary>
        public Screen BackTarget;
        Sprite2D Mission1Icon;
        Sprite2D Mission2Icon;
        Sprite2D Mission3Icon;
        /// <summary>
        /// Made once per instance in the constructor, so it exists before the leaderboard screen
        /// adds it. Update rewrites its text from NetworkSharing.Status every frame, whether or not
        /// it is shown.
        /// </summary>
        SpriteLabel2D ScoreStatus;
        /// <summary>
        /// Only the purchase screen assigns this, and CloseScreen does not null it. OpenScreen
        /// therefore hides it on every later screen, and Update shows or hides it while the
        /// purchase screen is open.
        /// </summary>
        SpriteLabel2D SignInHint;
        /// <summary>
        /// Screen now open. It is None between CloseScreen and the next OpenScreen, and Update keys
        /// its per-screen logic off it.
        /// </summary>
        Screen current;
        /// <summary>
        /// Level picked while the pad was not signed in to Live. It is loaded later, either by the
        /// Ok button or by Update once the pad signs in.
        /// </summary>
        string PendingLevel;

        /// <summary>
        /// One-shot request: when set and the list has a leaderboard, the next Update redraws the
        /// list at its current index with the gamer's highlight and then clears the flag.
        /// </summary>
        public static bool RefreshLeaderboard { get; set; }
        public static SoundBank MenuSounds { get; set; }

        /// <summary>
        /// Moving the highlight goes through here so the colors stay in step. Values past either
        /// end are clamped, not wrapped: with 4 buttons, Down from 3 asks for 4, the range test
        /// skips the lock check and the clamp gives 3 again. Update then sees no change and plays
        /// no Scroll cue.
        /// </summary>
        int SelectedButton
        {
            get { return selected; }
            set
            {
                // Screens with no buttons, such as Credits, would otherwise index an empty list
                // below.
                if (Buttons.Count == 0)
                    return;

                // Moving onto a button labeled Locked is refused with a cue, and the highlight
                // stays where it was. The range test comes first so out-of-range values fall
                // through to the clamp.
                if (Buttons.Count > value && value >= 0 && Buttons[value].Text.Label == "Locked")
                {
                    MenuSounds.PlayCue("NoAction");
                    return;
                }

                // The old button is recolored before the index changes. Otherwise two buttons
                // would keep the active color.
                Buttons[selected].Color = InactiveButtonColor;
                selected = value;
                Helper.Clamp(ref selected, 0, Buttons.Count - 1);
                Buttons[selected].Color = ActiveButtonColor;
            }
        }

        /// <summary>
        /// Call once at startup, before the constructor, which needs Game.Content. It creates one
        /// input reader per pad slot in the fixed Inputs array, the shared leaderboard rows and the
        /// background ship loaded from content.
        /// </summary>
        public static void Initialize(GunsLoaded game)
        {
            Game = game;
            Inputs[0] = new MenuInput(PlayerIndex.One);
            Inputs[1] = new MenuInput(PlayerIndex.Two);
            Inputs[2] = new MenuInput(PlayerIndex.Three);
            Inputs[3] = new MenuInput(PlayerIndex.Four);
            LeaderboardList = new ScoreList(Game);
            BackgroundShip = new Unit(game, game.Content.Load<UnitSettings>("Units/MenuFirebug"));
        }

        /// <summary>
        /// List order is the Up/Down order, and selected indexes into it. Each screen case adds its
        /// buttons top to bottom.
        /// </summary>
        List<Button> Buttons = new List<Button>();
        /// <summary>
        /// Tips appear only on the title screen, and Update cycles them in list order.
        /// </summary>
        List<Tip> Tips = new List<Tip>();
        /// <summary>
        /// Every other sprite or label of the open screen. CloseScreen hides and drops all of them,
        /// so anything added here lives exactly as long as the screen.
        /// </summary>
        List<Drawable2D> ScreenComponents = new List<Drawable2D>();
        Cooldown rebuildScoreList = new Cooldown(Time.FromFrames(30));

        /// <summary>
        /// ScoreStatus is built before OpenScreen because the leaderboard case adds it to
        /// ScreenComponents.
        /// </summary>
        public GunsMenu(Screen screen)
        {
            ScoreStatus = new SpriteLabel2D("", Game.Content, "Fonts/Calibri");
            ScoreStatus.Layer = 0.4f;
            ScoreStatus.Center = new Vector2(200, 625);
            ScoreStatus.Color = TextGuiColor;
            OpenScreen(screen);
        }

        /// <summary>
        /// Only tears down the open screen. The static ship, leaderboard rows and inputs remain for
        /// the next instance.
        /// </summary>
        public void Dispose()
        {
            CloseScreen();
        }

        /// <summary>
        /// True only if a gamer is signed in on CurrentController and the gamertag equals name
        /// exactly, compared as a case-sensitive string.
        /// </summary>
        bool ActiveControllerIsSame(string name)
        {
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController] != null && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController].Gamertag == name)
                return true;

            return false;
        }

        /// <summary>
        /// Assumes the lists are empty, so every caller runs CloseScreen first; otherwise the new
        /// screen's parts are appended to the old ones. BackTarget is reset to None here, so
        /// callers must call SetBackTarget after OpenScreen or their target is overwritten.
        /// </summary>
        void OpenScreen(Screen screen)
        {
            // The ship is re-shown on every screen open, so its lighting is flagged for a refresh.
            BackgroundShip.Body.ForceLightUpdate = true;
            SetBackTarget(Screen.None);
            selected = 0;
            current = screen;
            switch (screen)
            {
                // Two-button popup over a backdrop. The backdrop gets layer 1, and the buttons get
                // 0.5 with text at 0.4 from the loop at the end of this method.
                case Screen.Pause:
                    {
                        var resume = new Button();
                        var quit = new Button();

                        resume.Background = new Sprite2D(Game.Content, "Interface/button");
                        resume.Text = new SpriteLabel2D("Resume", Game.Content, "Fonts/Calibri");
                        resume.Position = new Vector2(440, 350);
                        resume.Color = ActiveButtonColor;
                        resume.Layer = 0.5f;

                        quit.Background = new Sprite2D(Game.Content, "Interface/button");
                        quit.Text = new SpriteLabel2D("Quit Level", Game.Content, "Fonts/Calibri");
                        quit.Position = new Vector2(440, 400);
                        quit.Color = InactiveButtonColor;
                        resume.Layer = 0.5f;

                        var backdrop = new Sprite2D(Game.Content, "Interface/popupbackdrop");
                        backdrop.Center = new Vector2(640, 350);
                        backdrop.Color = BackDropColor;
                        backdrop.Layer = 1;
                        ScreenComponents.Add(backdrop);

                        Buttons.Add(resume);
                        Buttons.Add(quit);
                        break;
                    }
                // Four buttons plus four control tips. The tips are built here but hidden at the
                // end of the method, and only Update's angle-driven fades make them visible.
                case Screen.Title:
                    {
                        Button start = new Button();
                        Button scores = new Button();
                        Button credits = new Button();
                        Button exit = new Button();

                        start.Background = new Sprite2D(Game.Content, "Interface/button");
                        start.Text = new SpriteLabel2D("Play", Game.Content, "Fonts/Calibri");
                        start.Position = new Vector2(300, 300);
                        start.Color = ActiveButtonColor;

                        scores.Background = new Sprite2D(Game.Content, "Interface/button");
                        scores.Text = new SpriteLabel2D("Pilot Rank", Game.Content, "Fonts/Calibri");
                        scores.Position = new Vector2(300, 350);
                        scores.Color = InactiveButtonColor;

                        credits.Background = new Sprite2D(Game.Content, "Interface/button");
                        credits.Text = new SpriteLabel2D("Credits", Game.Content, "Fonts/Calibri");
                        credits.Position = new Vector2(300, 400);
                        credits.Color = InactiveButtonColor;

                        exit.Background = new Sprite2D(Game.Content, "Interface/button");
                        exit.Text = new SpriteLabel2D("Exit Game", Game.Content, "Fonts/Calibri");
                        exit.Position = new Vector2(300, 450);
                        exit.Color = InactiveButtonColor;

                        Buttons.Add(start);
                        Buttons.Add(scores);
                        Buttons.Add(credits);
                        Buttons.Add(exit);
                        // Goes through the setter so Buttons[0] gets the active color. "Play" is
                        // never Locked, so the setter accepts it.
                        SelectedButton = 0;

                        // Tip order matters: Update fades Tips[n] out and Tips[n+1] in, wrapping
                        // from the last tip back to the first.
                        Tip T1 = new Tip();
                        T1.Background = new Sprite2D(Game.Content, "Interface/InstructionPane");
                        T1.Text = new SpriteLabel2D("Heavy Vulcan Cannon", Game.Content, "Fonts/Calibri");
                        T1.ButtonIcon = new Sprite2D(Game.Content, "Interface/xboxControllerLeftTrigger");
                        T1.Position = new Vector2(750, 600);
                        T1.Color = InactiveButtonColor;

                        Tip T2 = new Tip();
                        T2.Background = new Sprite2D(Game.Content, "Interface/InstructionPane");
                        T2.Text = new SpriteLabel2D("Plasma Rockets", Game.Content, "Fonts/Calibri");
                        T2.ButtonIcon = new Sprite2D(Game.Content, "Interface/xboxControllerRightTrigger");
                        T2.Position = new Vector2(950, 400);
                        T2.Color = InactiveButtonColor;

                        Tip T3 = new Tip();
                        T3.Background = new Sprite2D(Game.Content, "Interface/InstructionPane");
                        T3.Text = new SpriteLabel2D("Time Flux Modulator", Game.Content, "Fonts/Calibri");
                        T3.ButtonIcon = new Sprite2D(Game.Content, "Interface/xboxControllerRightThumbstick");
                        T3.Position = new Vector2(950, 450);
                        T3.Color = InactiveButtonColor;

                        Tip T4 = new Tip();
                        T4.Background = new Sprite2D(Game.Content, "Interface/InstructionPane");
                        T4.Text = new SpriteLabel2D("Ion Fusion Drive", Game.Content, "Fonts/Calibri");
                        T4.ButtonIcon = new Sprite2D(Game.Content, "Interface/xboxControllerLeftThumbstick");
                        T4.Position = new Vector2(950, 350);
                        T4.Color = InactiveButtonColor;

                        Tips.Add(T1);
                        Tips.Add(T2);
                        Tips.Add(T3);
                        Tips.Add(T4);
                        break;
                    }
                // Has no buttons, so DoAction returns at once and only B (set to Title by the
                // caller) leaves this screen.
                case Screen.Credits:
                    {
                        Sprite2D box = new Sprite2D(Game.Content, "Interface/xboxboxart");
                        box.Center = new Vector2(300, 350);
                        box.Layer = 0.45f;
                        ScreenComponents.Add(box);

                        SpriteLabel2D arcade = new SpriteLabel2D("Also by MelmeLia", Game.Content, "Fonts/Estrangelo Edessa");
                        arcade.Center = new Vector2(300, 550);
                        arcade.Color = TextGuiColor;
                        arcade.Layer = 0.4f;
                        ScreenComponents.Add(arcade);

                        // Each line adds LineGap and each new section adds SectionGap to offset.
                        // Starting from +100 the centers run 100, 140, 200, 240, 300, 340, 380,
                        // 440, 480, 540, 580, 620.
                        const float SectionGap = 60;
                        const float LineGap = 40;
                        float offset = 0;
                        #region Guns Loaded Credits
                        SpriteLabel2D Title1 = new SpriteLabel2D("Guns Loaded",Game.Content, "Fonts/Estrangelo Edessa Title");
                        Title1.Color = TextGuiBold;
                        Title1.Center = new Vector2(800, offset += 100);
                        Title1.Layer = 0.4f;
                        ScreenComponents.Add(Title1);

                        SpriteLabel2D Title1Line1 = new SpriteLabel2D("http://games.ixmeria.example", Game.Content, "Fonts/Estrangelo Edessa");
                        Title1Line1.Color = TextGuiColor;
                        Title1Line1.Center = new Vector2(800, offset += LineGap);
                        Title1Line1.Layer = 0.4f;
                        ScreenComponents.Add(Title1Line1);

                        SpriteLabel2D Title1Line2 = new SpriteLabel2D("Design * Programming * Art", Game.Content, "Fonts/Estrangelo Edessa");
                        Title1Line2.Color = TextGuiBold;
                        Title1Line2.Center = new Vector2(800, offset += SectionGap);
                        Title1Line2.Layer = 0.4f;
                        ScreenComponents.Add(Title1Line2);

                        SpriteLabel2D Title1Line2Name = new SpriteLabel2D("MelmeLia", Game.Content, "Fonts/Estrangelo Edessa");
                        Title1Line2Name.Color = TextGuiColor;
                        Title1Line2Name.Center = new Vector2(800, offset += LineGap);
                        Title1Line2Name.Layer = 0.4f;
                        ScreenComponents.Add(Title1Line2Name);

                        SpriteLabel2D Title1Line3 = new SpriteLabel2D("Death to My Complacency", Game.Content, "Fonts/Estrangelo Edessa");
                        Title1Line3.Color = TextGuiBold;
                        Title1Line3.Center = new Vector2(800, offset += SectionGap);
                        Title1Line3.Layer = 0.4f;
                        ScreenComponents.Add(Title1Line3);

                        SpriteLabel2D Title1Line3Name = new SpriteLabel2D("by Sample Artist of Example Band", Game.Content, "Fonts/Estrangelo Edessa");
                        Title1Line3Name.Color = TextGuiColor;
                        Title1Line3Name.Center = new Vector2(800, offset += LineGap);
                        Title1Line3Name.Layer = 0.4f;
                        ScreenComponents.Add(Title1Line3Name);

                        SpriteLabel2D Title1Line3URL = new SpriteLabel2D("http://band.example", Game.Content, "Fonts/Estrangelo Edessa");
                        Title1Line3URL.Color = TextGuiColor;
                        Title1Line3URL.Center = new Vector2(800, offset += LineGap);
                        Title1Line3URL.Layer = 0.4f;
                        ScreenComponents.Add(Title1Line3URL);

                        SpriteLabel2D Title1Line4 = new SpriteLabel2D("The Anthem", Game.Content, "Fonts/Estrangelo Edessa");
                        Title1Line4.Color = TextGuiBold;
                        Title1Line4.Center = new Vector2(800, offset += SectionGap);
                        Title1Line4.Layer = 0.4f;
                        ScreenComponents.Add(Title1Line4);

                        SpriteLabel2D Title1Line4Name = new SpriteLabel2D("by Sample Composer", Game.Content, "Fonts/Estrangelo Edessa");
                        Title1Line4Name.Color = TextGuiColor;
                        Title1Line4Name.Center = new Vector2(800, offset += LineGap);
                        Title1Line4Name.Layer = 0.4f;
                        ScreenComponents.Add(Title1Line4Name);

                        SpriteLabel2D Title1Line5 = new SpriteLabel2D("Invasion Medley", Game.Content, "Fonts/Estrangelo Edessa");
                        Title1Line5.Color = TextGuiBold;
                        Title1Line5.Center = new Vector2(800, offset += SectionGap);
                        Title1Line5.Layer = 0.4f;
                        ScreenComponents.Add(Title1Line5);

                        SpriteLabel2D Title1Line5Name = new SpriteLabel2D("by Sample Composer", Game.Content, "Fonts/Estrangelo Edessa");
                        Title1Line5Name.Color = TextGuiColor;
                        Title1Line5Name.Center = new Vector2(800, offset += LineGap);
                        Title1Line5Name.Layer = 0.4f;
                        ScreenComponents.Add(Title1Line5Name);

                        SpriteLabel2D Title1Line5URL = new SpriteLabel2D("http://composer.example", Game.Content, "Fonts/Estrangelo Edessa");
                        Title1Line5URL.Color = TextGuiColor;
                        Title1Line5URL.Center = new Vector2(800, offset += LineGap);
                        Title1Line5URL.Layer = 0.4f;
                        ScreenComponents.Add(Title1Line5URL);
                        #endregion

                        Sprite2D backdrop = new Sprite2D(Game.Content, "Interface/largebackdrop");
                        backdrop.Center = new Vector2(640, 360);
                        backdrop.Layer = 0.6f;
                        backdrop.Color = BackDropColor;
                        ScreenComponents.Add(backdrop);
                        break;
                    }
                // The labels set here are provisional: while this screen is current, Update
                // rewrites each one every frame to the mission name or "Locked" from the unlock
                // settings.
                case Screen.LevelSelect:
                    {
                        Button mission1 = new Button();
                        Button mission2 = new Button();
                        Button mission3 = new Button();

                        mission1.Background = new Sprite2D(Game.Content, "Interface/button");
                        mission1.Text = new SpriteLabel2D(Mission1, Game.Content, "Fonts/Calibri");
                        mission1.Position = new Vector2(400, 290);
                        mission1.Color = ActiveButtonColor;

                        mission2.Background = new Sprite2D(Game.Content, "Interface/button");
                        mission2.Text = new SpriteLabel2D(Mission2, Game.Content, "Fonts/Calibri");
                        mission2.Position = new Vector2(400, 340);
                        mission2.Color = InactiveButtonColor;

                        mission3.Background = new Sprite2D(Game.Content, "Interface/button");
                        mission3.Text = new SpriteLabel2D(Mission3, Game.Content, "Fonts/Calibri");
                        mission3.Position = new Vector2(400, 390);
                        mission3.Color = InactiveButtonColor;

                        Buttons.Add(mission1);
                        Buttons.Add(mission2);
                        Buttons.Add(mission3);

                        // All three icons share one center. Only Mission1Icon starts visible (set
                        // at the end of OpenScreen), and Update's fades swap which one shows as
                        // the highlight moves.
                        Mission1Icon = new Sprite2D(Game.Content, "Interface/level1icon");
                        Mission1Icon.Center = new Vector2(800, 340);
                        Mission1Icon.Layer = 0.5f;

                        Mission2Icon = new Sprite2D(Game.Content, "Interface/level2icon");
                        Mission2Icon.Center = new Vector2(800, 340);
                        Mission2Icon.Layer = 0.5f;

                        Mission3Icon = new Sprite2D(Game.Content, "Interface/level3icon");
                        Mission3Icon.Center = new Vector2(800, 340);
                        Mission3Icon.Layer = 0.5f;

                        Sprite2D backdrop = new Sprite2D(Game.Content, "Interface/largebackdrop");
                        backdrop.Center = new Vector2(640, 360);
                        backdrop.Layer = 0.6f;
                        backdrop.Color = BackDropColor;

                        ScreenComponents.Add(Mission1Icon);
                        ScreenComponents.Add(Mission2Icon);
                        ScreenComponents.Add(Mission3Icon);
                        ScreenComponents.Add(backdrop);

                        break;
                    }
                // Leaderboard must be assigned before FillList, which reads SaveData from it. The
                // list is first shown from the top with no highlight (-1), then a download starts
                // and ZoomToScore moves the window to the signed-in gamer's row if there is one.
                case Screen.LeaderBoard:
                    {
                        LeaderboardList.Visible = true;
                        LeaderboardList.Leaderboard = Game.Leaderboard;
                        LeaderboardList.FillList(0, -1);

                        NetworkSharing.StartDownload();
                        ZoomToScore();

                        Button Level = new Button();
                        Button Zoom = new Button();
                        Button Top = new Button();
                        Button PageUp = new Button();
                        Button PageDown = new Button();
                        Button Bottom = new Button();

                        Level.Background = new Sprite2D(Game.Content, "Interface/button");
                        Level.Text = new SpriteLabel2D("Level Select", Game.Content, "Fonts/Calibri");
                        Level.Position = new Vector2(180, 200);
                        Level.Color = ActiveButtonColor;
                        Buttons.Add(Level);

                        selected = 0;

                        Zoom.Background = new Sprite2D(Game.Content, "Interface/button");
                        Zoom.Text = new SpriteLabel2D("Zoom to Score", Game.Content, "Fonts/Calibri");
                        Zoom.Position = new Vector2(180, 300);
                        Zoom.Color = InactiveButtonColor;
                        Buttons.Add(Zoom);

                        Top.Background = new Sprite2D(Game.Content, "Interface/button");
                        Top.Text = new SpriteLabel2D("Top", Game.Content, "Fonts/Calibri");
                        Top.Position = new Vector2(180, 350);
                        Top.Color = InactiveButtonColor;
                        Buttons.Add(Top);

                        PageUp.Background = new Sprite2D(Game.Content, "Interface/button");
                        PageUp.Text = new SpriteLabel2D("Page Up", Game.Content, "Fonts/Calibri");
                        PageUp.Position = new Vector2(180, 400);
                        PageUp.Color = InactiveButtonColor;
                        Buttons.Add(PageUp);

                        PageDown.Background = new Sprite2D(Game.Content, "Interface/button");
                        PageDown.Text = new SpriteLabel2D("Page Down", Game.Content, "Fonts/Calibri");
                        PageDown.Position = new Vector2(180, 450);
                        PageDown.Color = InactiveButtonColor;
                        Buttons.Add(PageDown);

                        Bottom.Background = new Sprite2D(Game.Content, "Interface/button");
                        Bottom.Text = new SpriteLabel2D("Bottom", Game.Content, "Fonts/Calibri");
                        Bottom.Position = new Vector2(180, 500);
                        Bottom.Color = InactiveButtonColor;
                        Buttons.Add(Bottom);

                        SpriteLabel2D BoardLabel = new SpriteLabel2D("Pilot Ratings", Game.Content, "Fonts/Estrangelo Edessa Title");
                        BoardLabel.Layer = 0.4f;
                        BoardLabel.Center = new Vector2(640, 100);
                        BoardLabel.Color = TextGuiBold;
                        ScreenComponents.Add(BoardLabel);

                        Sprite2D backdrop = new Sprite2D(Game.Content, "Interface/largebackdrop");
                        backdrop.Center = new Vector2(640, 360);
                        backdrop.Layer = 0.6f;
                        backdrop.Color = BackDropColor;
                        // ScoreStatus is the same label object every time this screen opens, so
                        // adding it here makes CloseScreen hide it again later.
                        ScreenComponents.Add(ScoreStatus);
                        ScreenComponents.Add(backdrop);
                        break;
                    }
                // Summary after a level. Six stat rows sit 50 apart at y 250 to 500, then an extra
                // 50 gap puts the bold total at y 600 (offset 350 plus the base 250 in
                // AddScoreLine).
                case Screen.ScoreLevel:
                    {
                        const float SectionGap = 50;
                        Vector2 offset = new Vector2();

                        Button rank = new Button();
                        rank.Background = new Sprite2D(Game.Content, "Interface/button");
                        rank.Text = new SpriteLabel2D("Update Rank", Game.Content, "Fonts/Calibri");

                        // The button reads Continue, which does not save, when the score belongs
                        // to Guest, to a gamer other than the one on CurrentController, or to that
                        // gamer while not on Live. Update can later switch it to Update Rank once
                        // the same gamer is on Live.
                        if (GunsLoaded.Score.PlayerName == "Guest" || !ActiveControllerIsSame(GunsLoaded.Score.PlayerName) || (!ActiveControllerIsValid() && ActiveControllerIsSame(GunsLoaded.Score.PlayerName)))
                        {
                            rank.Text.Label = "Continue";
                            // The label was centered for its first text, so it is re-centered
                            // after the text changes.
                            rank.Text.Recenter();
                        }

                        rank.Position = new Vector2(1100, 600);
                        rank.Color = ActiveButtonColor;

                        Sprite2D backdrop = new Sprite2D(Game.Content, "Interface/largebackdrop");
                        backdrop.Center = new Vector2(640, 360);
                        backdrop.Layer = 0.6f;
                        backdrop.Color = BackDropColor;

                        SpriteLabel2D Title = new SpriteLabel2D(GunsLoaded.Score.PlayerName,Game.Content, "Fonts/Estrangelo Edessa Title");
                        Title.Center = new Vector2(400, 150);
                        Title.Layer = 0.4f;
                        Title.Color = TextGuiBold;

                        SpriteLabel2D TotalScore = new SpriteLabel2D("Score", Game.Content, "Fonts/Estrangelo Edessa");
                        TotalScore.Center = new Vector2(900, 200);
                        TotalScore.Layer = 0.4f;
                        TotalScore.Color = TextGuiColor;

                        AddScoreLine("Boss Defeated", GunsLoaded.Score.BossKills > 0 ? "Yes" : "No", GunsLoaded.Score.BossKillPoints.ToString(), offset, false);
                        offset.Y += SectionGap;

                        AddScoreLine("Total Kills", ((int)GunsLoaded.Score.TotalKills).ToString(), GunsLoaded.Score.KillPoints.ToString(), offset, false);
                        offset.Y += SectionGap;

                        AddScoreLine("Damage Done", ((int)GunsLoaded.Score.DamageDone).ToString(), GunsLoaded.Score.DamageDonePoints.ToString(), offset, false);
                        offset.Y += SectionGap;

                        AddScoreLine("Damage Taken", ((int)GunsLoaded.Score.DamageTaken).ToString(), GunsLoaded.Score.DamageTakenPoints.ToString(), offset, false);
                        offset.Y += SectionGap;

                        // Accuracy is a fraction; 0.876 becomes 87.6, is cast down to 87 and is
                        // shown as "87%".
                        AddScoreLine("Accuracy", ((int)(GunsLoaded.Score.Accuracy*100.0f)).ToString() + "%", GunsLoaded.Score.AccuracyPoints.ToString(), offset, false);
                        offset.Y += SectionGap;

                        AddScoreLine("Deaths", GunsLoaded.Score.Deaths.ToString(), GunsLoaded.Score.DeathPoints.ToString(), offset, false);
                        offset.Y += SectionGap + 50;

                        AddScoreLine("", "Total", GunsLoaded.Score.CurrentScore.ToString(), offset, true);

                        ScreenComponents.Add(Title);
                        ScreenComponents.Add(TotalScore);
                        ScreenComponents.Add(backdrop);
                        Buttons.Add(rank);
                        break;
                    }
                // Reached from level select when the pad is not on Live. Ok loads PendingLevel
                // anyway, Sign In opens the sign-in guide, and Update loads PendingLevel by itself
                // as soon as the pad is on Live.
                case Screen.GuestScore:
                    {
                        Button ok = new Button();
                        ok.Background = new Sprite2D(Game.Content, "Interface/button");
                        ok.Text = new SpriteLabel2D("Ok", Game.Content, "Fonts/Calibri");
                        ok.Position = new Vector2(640, 420);
                        ok.Color = ActiveButtonColor;
                        Buttons.Add(ok);

                        Button login = new Button();
                        login.Background = new Sprite2D(Game.Content, "Interface/button");
                        login.Text = new SpriteLabel2D("Sign In", Game.Content, "Fonts/Calibri");
                        login.Position = new Vector2(640, 470);
                        login.Color = InactiveButtonColor;
                        Buttons.Add(login);

                        SpriteLabel2D title = new SpriteLabel2D("You are currently not signed into Xbox LIVE or using a Guest account.", Game.Content, "Fonts/Calibri");
                        title.Center = new Vector2(640, 300);
                        title.Color = TextGuiBold;
                        ScreenComponents.Add(title);

                        SpriteLabel2D score = new SpriteLabel2D("Your score will not be applied to a ranking.", Game.Content, "Fonts/Calibri");
                        score.Center = new Vector2(640, 330);
                        score.Color = TextGuiBold;
                        ScreenComponents.Add(score);

                        Sprite2D backdrop = new Sprite2D(Game.Content, "Interface/largebackdrop");
                        backdrop.Center = new Vector2(640,360);
                        backdrop.Layer = 0.7f;
                        backdrop.Color = BackDropColor;
                        ScreenComponents.Add(backdrop);

                        break;
                    }
                // While this screen is open, Update relabels the first button between "Purchase
                // Game" and "Sign In" from the pad's purchase rights. It closes the screen and
                // unpauses once the game is no longer in trial mode.
                case Screen.PurchaseGame:
                    {
                        Button purchase = new Button();
                        purchase.Background = new Sprite2D(Game.Content, "Interface/button");
                        purchase.Text = new SpriteLabel2D("Purchase Game", Game.Content, "Fonts/Calibri");
                        purchase.Position = new Vector2(1100, 550);
                        purchase.Color = ActiveButtonColor;
                        Buttons.Add(purchase);

                        Button exit = new Button();
                        exit.Background = new Sprite2D(Game.Content, "Interface/button");
                        exit.Text = new SpriteLabel2D("Exit Game", Game.Content, "Fonts/Calibri");
                        exit.Position = new Vector2(1100, 600);
                        exit.Color = InactiveButtonColor;
                        Buttons.Add(exit);

                        // Starts hidden. Update shows it only when a signed-in profile lacks the
                        // right to purchase.
                        SignInHint = new SpriteLabel2D("You are not signed into a profile that can purchase content.  Would you like to sign in now?", Game.Content, "Fonts/Calibri");
                        SignInHint.Center = new Vector2(560, 630);
                        SignInHint.Color = TextGuiColor;
                        SignInHint.Layer = 0;
                        SignInHint.Visible = false;
                        ScreenComponents.Add(SignInHint);

                        Sprite2D title = new Sprite2D(Game.Content, "Interface/purchasscreen");
                        title.Center = new Vector2(640, 360);
                        title.Layer = 0.6f;
                        title.Color = Color.White;
                        ScreenComponents.Add(title);

                        Sprite2D backdrop = new Sprite2D(Game.Content, "Interface/largebackdrop");
                        backdrop.Center = new Vector2(640, 360);
                        backdrop.Layer = 0.7f;
                        backdrop.Color = BackDropColor;
                        ScreenComponents.Add(backdrop);

                        break;
                    }
            }

            // Everything the case added is shown. Parts added afterwards by SetBackTarget set
            // their own visibility because this loop has already run.
            foreach (Drawable2D D in ScreenComponents)
                D.Visible = true;

            // Tips start hidden at layer 0.5 (icon 0.45, text 0.4 through Tip.Layer) and appear
            // only through fades.
            foreach (var T in Tips)
            {
                T.Layer = 0.5f;
                T.ButtonIcon.Visible = false;
                T.Background.Visible = false;
                T.Text.Visible = false;
            }

            foreach (var B in Buttons)
            {
                B.Layer = 0.5f;
                B.Background.Visible = true;
                B.Text.Visible = true;
            }

            // Needed on every screen because the field outlives the purchase screen that created
            // it.
            if (SignInHint != null)
                SignInHint.Visible = false;

            // The ship is reactivated and given MaxHealth 1000 with a heal of 1000 on every open,
            // whatever happened to it before.
            BackgroundShip.Active = true;
            BackgroundShip.Visible = true;
            BackgroundShip.MaxHealth = 1000;
            BackgroundShip.TakeHealing(1000, ID.None);

            // The icons are non-null only on level select, since CloseScreen nulls them. The
            // visible one matches the reset selection of 0.
            if (Mission1Icon != null)
                Mission1Icon.Visible = true;
            if (Mission2Icon != null)
                Mission2Icon.Visible = false;
            if (Mission3Icon != null)
                Mission3Icon.Visible = false;

        }

        static void PopupMessage(string message)
        {
        }

        /// <summary>
        /// Adds the B-button icon and "Close" label to ScreenComponents so they are cleared with
        /// the screen. They set Visible themselves because OpenScreen's show loop ran before this
        /// call.
        /// </summary>
        void SetBackTarget(Screen target)
        {
            BackTarget = target;
            if (BackTarget != Screen.None)
            {
                Sprite2D BackButton = new Sprite2D(Game.Content, "Interface/xboxControllerButtonB");
                BackButton.Center = new Vector2(1075, 640);
                BackButton.Layer = 0.5f;
                BackButton.Visible = true;

                SpriteLabel2D BackLabel = new SpriteLabel2D("Close", Game.Content, "Fonts/Calibri");
                BackLabel.Center = new Vector2(1125, 640);
                BackLabel.Layer = 0.5f;
                BackLabel.Visible = true;

                ScreenComponents.Add(BackButton);
                ScreenComponents.Add(BackLabel);
            }
        }

        /// <summary>
        /// One row of three labels at x 450, 700 and 900, with base y 250 moved by offset. For
        /// example, offset (0, 100) puts the row at y 350. bold picks the highlight color for all
        /// three.
        /// </summary>
        void AddScoreLine(string title, string value, string bonus, Vector2 offset, bool bold)
        {
            Vector2 TitlePos = new Vector2(450,250);
            Vector2 ValuePos = new Vector2(700,250);
            Vector2 BonusPos = new Vector2(900,250);

            SpriteLabel2D Title = new SpriteLabel2D(title, Game.Content, "Fonts/Estrangelo Edessa");
            SpriteLabel2D Value = new SpriteLabel2D(value, Game.Content, "Fonts/Estrangelo Edessa");
            SpriteLabel2D Bonus = new SpriteLabel2D(bonus, Game.Content, "Fonts/Estrangelo Edessa");

            Title.Center = TitlePos + offset;
            Value.Center = ValuePos + offset;
            Bonus.Center = BonusPos + offset;

            Title.Layer = 0.4f;
            Value.Layer = 0.4f;
            Bonus.Layer = 0.4f;

            Title.Color = bold ? TextGuiBold : TextGuiColor;
            Value.Color = bold ? TextGuiBold : TextGuiColor;
            Bonus.Color = bold ? TextGuiBold : TextGuiColor;

            ScreenComponents.Add(Title);
            ScreenComponents.Add(Value);
            ScreenComponents.Add(Bonus);
        }

        /// <summary>
        /// Cancels the leaderboard download on every close, even when none was started. Screen
        /// state is left empty, so an OpenScreen must follow before the menu shows anything.
        /// </summary>
        void CloseScreen()
        {
            NetworkSharing.CancelDownload();

            current = Screen.None;
            foreach (Button B in Buttons)
            {
                B.Background.Visible = false;
                B.Text.Visible = false;
            }
            Buttons.Clear();

            foreach (Tip T in Tips)
            {
                T.ButtonIcon.Visible = false;
                T.Background.Visible = false;
                T.Text.Visible = false;
            }
            Tips.Clear();

            foreach (Drawable2D D in ScreenComponents)
                D.Visible = false;
            ScreenComponents.Clear();

            // The leaderboard rows are not part of ScreenComponents, so they are hidden
            // separately.
            LeaderboardList.Visible = false;

            // Nulling the icons turns off Update's icon-fade block on every screen except level
            // select.
            Mission1Icon = null;
            Mission2Icon = null;
            Mission3Icon = null;

            // Hidden here and brought back by the next OpenScreen.
            BackgroundShip.Active = false;
            BackgroundShip.Visible = false;
        }

        /// <summary>
        /// True only if a gamer is signed in on CurrentController and is connected to Live.
        /// </summary>
        bool ActiveControllerIsValid()
        {
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController] != null &&
                Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController].IsSignedInToLive)
                return true;
            return false;
        }

        /// <summary>
        /// Acts on the selected button's current label text, so the relabeling in Update changes
        /// what A does. A button labeled "Locked" matches no case and only plays the Select cue.
        /// idx is the signed-in gamer's leaderboard slot, or -1, and is used as the highlight row
        /// when paging.
        /// </summary>
        void DoAction()
        {
            if (Buttons.Count == 0)
                return;

            int idx = -1;
            string Gamertag = null;
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController] != null)
                Gamertag = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController].Gamertag;

            if (Gamertag != null)
                idx = Game.Leaderboard.PlayerIndex(Gamertag);


            MenuSounds.PlayCue("Select");
            // Read before the switch, because most cases call CloseScreen, which empties Buttons.
            string button = Buttons[SelectedButton].Text.Label;
            switch (button)
            {
                // Pattern used by most navigation cases: close, open the target, then set B to
                // return to Title. SetBackTarget must follow OpenScreen, which resets it.
                case "Credits":
                    {
                        CloseScreen();
                        OpenScreen(Screen.Credits);
                        SetBackTarget(Screen.Title);
                        break;
                    }
                // Returns at once so nothing else runs after the exit request.
                case "Exit Game":
                    {
                        Game.Exit();
                        return;
                    }
                case "Play":
                    {
                        CloseScreen();
                        OpenScreen(Screen.LevelSelect);
                        SetBackTarget(Screen.Title);
                        return;
                    }
                case "Pilot Rank":
                    {
                        CloseScreen();
                        OpenScreen(Screen.LeaderBoard);
                        SetBackTarget(Screen.Title);
                        break;
                    }
                // Without Live, the level is stored and the guest warning is shown, with B going
                // back to level select. Otherwise the level loads straight away. The other two
                // missions follow the same path.
                case Mission1:
                {
                    CloseScreen();
                    if (!ActiveControllerIsValid())
                    {
                        PendingLevel = GunsLoaded.Level1;
                        OpenScreen(Screen.GuestScore);
                        SetBackTarget(Screen.LevelSelect);
                    }
                    else
                        Game.LoadLevel(GunsLoaded.Level1);
                    break;
                }
                case Mission2:
                    {
                        CloseScreen();
                        if (!ActiveControllerIsValid())
                        {
                            PendingLevel = GunsLoaded.Level2;
                            OpenScreen(Screen.GuestScore);
                            SetBackTarget(Screen.LevelSelect);
                        }
                        else
                            Game.LoadLevel(GunsLoaded.Level2);
                        break;
                    }
                case Mission3:
                    {
                        CloseScreen();
                        if (!ActiveControllerIsValid())
                        {
                            PendingLevel = GunsLoaded.Level3;
                            OpenScreen(Screen.GuestScore);
                            SetBackTarget(Screen.LevelSelect);
                        }
                        else
                            Game.LoadLevel(GunsLoaded.Level3);
                        break;
                    }
                    case "Continue":
                    {
                        CloseScreen();
                        OpenScreen(Screen.Title);
                        break;
                    }
                    // Loads whatever PendingLevel was stored when this guest warning was opened.
                    case "Ok":
                    {
                        CloseScreen();
                        Game.LoadLevel(PendingLevel);
                        break;
                    }
                    // Looks up the stored entry for the score's player name and puts this run's
                    // CurrentScore into the column of the level just played, then writes the entry
                    // back and saves. A level value that matches none of the three cases leaves
                    // the entry unchanged. The leaderboard then opens with B going to Title.
                    case "Update Rank":
                    {
                        CloseScreen();
                        Leaderboard.StoreableElement entry = Game.Leaderboard.PlayerScore(GunsLoaded.Score.PlayerName);
                        switch(GunsLoaded.Score.Level)
                        {
                            case GunsLoaded.Level1:
                            {
                                entry.score1 = GunsLoaded.Score.CurrentScore;
                                break;
                            }
                            case GunsLoaded.Level2:
                            {
                                entry.score2 = GunsLoaded.Score.CurrentScore;
                                break;
                            }
                            case GunsLoaded.Level3:
                            {
                                entry.score3 = GunsLoaded.Score.CurrentScore;
                                break;
                            }
                        }

                        Game.Leaderboard.SetPlayerScore(entry);
                        Game.SaveLeaderboard();
                        OpenScreen(Screen.LeaderBoard);
                        SetBackTarget(Screen.Title);
                        break;
                    }
                    case "Resume":
                        {
                            CloseScreen();
                            Game.Pause(false);
                            break;
                        }
                    case "Sign In":
                        {
                            // The guide cannot be opened while it is already showing, so the
                            // request is skipped then. The arguments ask for one sign-in pane
                            // limited to online profiles.
                            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
                                Microsoft.Xna.Framework.GamerServices.Guide.ShowSignIn(1, true);
                            break;
                        }
                    case "Purchase Game":
                        {
                            // Opens the marketplace only for a signed-in gamer on
                            // CurrentController whose privileges allow purchasing, and only when
                            // the guide is not already up.
                            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController] != null && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController].Privileges.AllowPurchaseContent)
                                Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(CurrentController);
                            break;
                        }
                    case "Quit Level":
                        {
                            CloseScreen();
                            Game.LevelFailed();
                            break;
                        }
                case "Level Select":
                    {
                        CloseScreen();
                        OpenScreen(Screen.LevelSelect);
                        SetBackTarget(Screen.Title);
                        break;
                    }
                // Re-centers on the signed-in gamer's row, or redraws at the current index if no
                // one is signed in.
                case "Zoom to Score":
                    {
                        ZoomToScore();
                        break;
                    }
                case "Top":
                    LeaderboardList.FillList(0, idx);
                    break;
                // Counts filled slots from the start until the first Empty one, then backs up one
                // page so the last filled row ends the window. With 40 filled slots, index is 40
                // and the window starts at 25. With fewer than 15, the negative start is clamped
                // to 0 in FillList.
                case "Bottom":
                    {
                        int index = 0;
                        for (index = 0; index < Game.Leaderboard.SaveData.Length && Game.Leaderboard.SaveData[index] != Leaderboard.StoreableElement.Empty; index++)
                            ;
                        LeaderboardList.FillList(index - ScoreList.MaxList, idx);
                        break;
                    }
                // Moves the window by a full page from its current start. FillList clamps the
                // result to [0, SaveData.Length - 15], so paging past either end stops there.
                case "Page Up":
                    LeaderboardList.FillList(LeaderboardList.Index - ScoreList.MaxList, idx);
                    break;
                case "Page Down":
                    LeaderboardList.FillList(LeaderboardList.Index + ScoreList.MaxList, idx);
                    break;
            }
            return;
        }

        /// <summary>
        /// Picks the window start for slot index and highlights slot gamer. Any index below 15,
        /// including -1, starts at the top. For 15 or more, diff = index - 15 is never negative, so
        /// the clamp to [-3, 0] gives 0 and the window starts at the slot itself. The final clamp
        /// keeps a full page within SaveData.
        /// </summary>
        void ZoomToScore(int index, int gamer)
        {
            if (index < ScoreList.MaxList)
                index = 0;
            else
            {
                int diff = index - ScoreList.MaxList;
                Helper.Clamp(ref diff, -3, 0);
                index += diff;
            }

            Helper.Clamp(ref index, 0, Game.Leaderboard.SaveData.Length - ScoreList.MaxList);
            LeaderboardList.FillList(index, gamer);
        }

        /// <summary>
        /// Keeps the given window start and only works out which slot to highlight, namely the
        /// signed-in gamer's, or -1 when no gamer is signed in.
        /// </summary>
        void ZoomToScore(int index)
        {
            int idx = -1;
            string Gamertag = null;
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController] != null)
                Gamertag = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController].Gamertag;
            if (Gamertag != null)
                idx = Game.Leaderboard.PlayerIndex(Gamertag);

            ZoomToScore(index, idx);
        }

        /// <summary>
        /// A signed-in gamer's slot is used both as the window position and as the highlight.
        /// Without a gamer, the list stays where it is.
        /// </summary>
        void ZoomToScore()
        {
            string Gamertag = null;
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController] != null)
                Gamertag = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController].Gamertag;
            if (Gamertag != null)
            {
                int idx = Game.Leaderboard.PlayerIndex(Gamertag);
                ZoomToScore(idx, idx);
            }
            else
                ZoomToScore(LeaderboardList.Index);
        }

        /// <summary>
        /// Per-frame order: state-driven labels, then input and actions, then a pending leaderboard
        /// refresh, then camera, sprite, ship and tip animation. An action that switches screens in
        /// this frame is followed by updating the new screen's sprites.
        /// </summary>
        public void Update(ChiseDrive.Time elapsed)
        {
            ScoreStatus.Label = NetworkSharing.Status;

            // Rewritten every frame so unlocks show up at once. Each frame resets all three colors
            // and then reapplies the active color to selected, so a highlighted button that has
            // just become Locked still looks selected.
            if (current == Screen.LevelSelect && Buttons.Count > 2)
            {
                Buttons[0].Text.Label = Game.Settings.Level1Unlocked ? Mission1 : "Locked";
                Buttons[1].Text.Label = Game.Settings.Level2Unlocked ? Mission2 : "Locked";
                Buttons[2].Text.Label = Game.Settings.Level3Unlocked ? Mission3 : "Locked";
                Buttons[0].Color = Game.Settings.Level1Unlocked ? InactiveButtonColor : DisabledButtonColor;
                Buttons[1].Color = Game.Settings.Level2Unlocked ? InactiveButtonColor : DisabledButtonColor;
                Buttons[2].Color = Game.Settings.Level3Unlocked ? InactiveButtonColor : DisabledButtonColor;

                Buttons[0].Text.Recenter();
                Buttons[1].Text.Recenter();
                Buttons[2].Text.Recenter();
                Buttons[selected].Color = ActiveButtonColor;
            }

            // Leaves the guest warning on its own as soon as the pad is on Live, loading the level
            // the player picked.
            if (current == Screen.GuestScore && ActiveControllerIsValid())
            {
                CloseScreen();
                Game.LoadLevel(PendingLevel);
            }

            // Upgrades Continue to Update Rank once the gamer who owns the score is signed in to
            // Live on the current pad.
            if (current == Screen.ScoreLevel && Buttons.Count > 0 && Buttons[0].Text.Label == "Continue" && ActiveControllerIsValid() && ActiveControllerIsSame(GunsLoaded.Score.PlayerName))
                Buttons[0].Text.Label = "Update Rank";

            // Leaving trial mode closes the purchase screen and unpauses. Otherwise the first
            // button tracks the pad's state, as described in the branches below.
            if (current == Screen.PurchaseGame)
            {
                if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                {
                    CloseScreen();
                    Game.Pause(false);
                }
                else
                {
                    // Signed in with purchase rights: the button reads Purchase Game and the hint
                    // is hidden. Signed in without rights: it reads Sign In and the hint shows.
                    // Not signed in: it reads Sign In and the hint is left as it was.
                    if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController] != null)
                    {
                        if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[CurrentController].Privileges.AllowPurchaseContent)
                        {
                            if (Buttons.Count > 0 && Buttons[0].Text.Label == "Sign In")
                            {
                                SignInHint.Visible = false;
                                Buttons[0].Text.Label = "Purchase Game";
                                Buttons[0].Text.Recenter();
                            }
                        }
                        else if (Buttons.Count > 0 && Buttons[0].Text.Label == "Purchase Game")
                        {
                            SignInHint.Visible = true;
                            Buttons[0].Text.Label = "Sign In";
                            Buttons[0].Text.Recenter();
                        }
                    }
                    else if (Buttons.Count > 0 && Buttons[0].Text.Label == "Purchase Game")
                    {
                        Buttons[0].Text.Label = "Sign In";
                        Buttons[0].Text.Recenter();
                    }
                }
            }



            // Every pad is polled, so any controller can drive the menu. All queued instructions
            // of each pad are handled in this frame.
            foreach (MenuInput I in Inputs)
            {
                var Instructions = I.GetInput();
                while (!Instructions.IsEmpty)
                {
                    CurrentController = I.PlayerIndex;
                    Instruction Command = Instructions.Pop();
                    // Captured before the command runs so a change of highlight can be detected
                    // afterwards for the icon fades and the Scroll cue.
                    int prev = SelectedButton;
                    switch (Command.Type)
                    {
                        case "Up":
                            {
                                SelectedButton--;
                                break;
                            }
                        case "Down":
                            {
                                SelectedButton++;
                                break;
                            }
                        case "A":
                            {
                                DoAction();
                                break;
                            }
                        // The target is copied because OpenScreen resets BackTarget to None. Only
                        // a return to level select gets a new back target (Title), so B from Title
                        // does nothing.
                        case "B":
                            if (BackTarget != Screen.None)
                            {
                                Screen target = BackTarget;
                                MenuSounds.PlayCue("Close");
                                CloseScreen();
                                OpenScreen(BackTarget);
                                if (target == Screen.LevelSelect)
                                    SetBackTarget(Screen.Title);
                            }
                            break;

                    }
                    // All three icons exist only on level select. The icon of the previous mission
                    // fades out and the icon of the newly selected mission fades in; a Locked
                    // label matches no mission, so no icon fades in.
                    if (Mission1Icon != null && Mission2Icon != null && Mission3Icon != null)
                    {
                        if (prev != SelectedButton)
                        {
                            if (Buttons[prev].Text.Label == Mission1)
                            {
                                Mission1Icon.FadeOut(FadeTime);
                            }
                            if (Buttons[prev].Text.Label == Mission2)
                            {
                                Mission2Icon.FadeOut(FadeTime);
                            }
                            if (Buttons[prev].Text.Label == Mission3)
                            {
                                Mission3Icon.FadeOut(FadeTime);
                            }

                            if (Buttons[SelectedButton].Text.Label == Mission1)
                            {
                                Mission1Icon.FadeIn(FadeTime);
                            }
                            if (Buttons[SelectedButton].Text.Label == Mission2)
                            {
                                Mission2Icon.FadeIn(FadeTime);
                            }
                            if (Buttons[SelectedButton].Text.Label == Mission3)
                            {
                                Mission3Icon.FadeIn(FadeTime);
                            }
                        }
                    }

                    if (prev != SelectedButton)
                    {
                        MenuSounds.PlayCue("Scroll");
                    }
                }
            }

            // Handled after input, so a zoom requested from outside is applied in this frame at
            // the list's current start.
            if (LeaderboardList.Leaderboard != null && RefreshLeaderboard)
            {
                ZoomToScore(LeaderboardList.Index);
                RefreshLeaderboard = false;
            }

            // The same fixed shot at CameraPosition looking at CameraFocus is applied every frame,
            // which keeps the menu camera in place.
            CameraShot cs = new CameraShot(CameraPosition, CameraFocus, 25);
            Game.Camera.ShotTransition(cs, 0);

            for (int i = 0; i < Buttons.Count; i++)
            {
                Buttons[i].Background.Update(elapsed);
                Buttons[i].Text.Update(elapsed);
            }

            for (int i = 0; i < ScreenComponents.Count; i++)
                ScreenComponents[i].Update(elapsed);

            // The previous angle is kept so the tip logic below can detect which thresholds were
            // crossed in this frame.
            float prevAngle = angle;

            // The step scales with elapsed time, and Radianize keeps the angle in its wrapped
            // range so it can be compared with the thresholds.
            angle += AngleIncrement * elapsed;
            angle = Helper.Radianize(angle);

            // The ship is re-placed and turned about the vertical axis each frame from the static
            // angle. That angle is never reset, so the spin carries on across screens and menu
            // instances.
            BackgroundShip.Position = ShipPosition;
            BackgroundShip.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, angle);
            BackgroundShip.ApplyTransform();
            BackgroundShip.Update(elapsed);

            // Eight thresholds sit 45 degrees apart, starting at -1.2 rad. Only an upward crossing
            // of an odd one (i = 1, 3, 5, 7) swaps tips: idx = i*4/8 gives 0, 1, 2, 3. For
            // example, crossing i = 3 (about 1.156 rad) fades Tips[1] out and Tips[2] in, and
            // crossing i = 7 fades Tips[3] out and Tips[0] in.
            if (Tips.Count > 0)
            {
                for (int i = 0; i < 8; i ++)
                {
                    // we want to fade when passing -90 and 90
                    float thold = Helper.Radianize((AngleThreshold * i) - 1.2f);
                    if (angle > thold && prevAngle < thold)
                    {
                        // Integer division, so i = 1 gives idx 0 and i = 7 gives idx 3. The even
                        // thresholds are never used.
                        int idx = (i * 4) / 8;
                        
                        if (i % 2 == 1)
                        {
                            Tips[idx].Background.FadeOut(FadeTime);
                            Tips[idx].ButtonIcon.FadeOut(FadeTime);
                            Tips[idx].Text.FadeOut(FadeTime);

                            int idx2 = idx + 1;
                            // Wraps to the first tip after the last, so with four tips the cycle
                            // goes 0, 1, 2, 3, 0.
                            if (idx2 == Tips.Count)
                                idx2 = 0;


                            Tips[idx2].Background.FadeIn(FadeTime);
                            Tips[idx2].ButtonIcon.FadeIn(FadeTime);
                            Tips[idx2].Text.FadeIn(FadeTime);
                        }

                    }
                }

                // Tips are separate from Buttons and ScreenComponents, so their fades advance only
                // here.
                foreach (var T in Tips)
                {
                    T.Background.Update(elapsed);
                    T.Text.Update(elapsed);
                    T.ButtonIcon.Update(elapsed);
                }
            }
        }

        /// <summary>
        /// Highlighted button tint. The setter of SelectedButton and the level-select refresh both
        /// apply it.
        /// </summary>
        static readonly Color ActiveButtonColor = Color.LightBlue;
        static readonly Color InactiveButtonColor = Color.DarkSlateBlue;
        /// <summary>
        /// Used only for mission buttons whose level is still locked.
        /// </summary>
        static readonly Color DisabledButtonColor = Color.DarkGray;
        static readonly Color TextGuiColor = Color.Wheat;
        static readonly Color TextGuiBold = Color.Yellow;
        static readonly Color BackDropColor = Color.DarkSlateGray;
        /// <summary>
        /// Shared fade length for the mission icons and the title tips.
        /// </summary>
        static Time FadeTime = Time.FromFrames(10);
        /// <summary>
        /// One reader per pad slot, filled in Initialize. Update walks all four in this order each
        /// frame.
        /// </summary>
        static MenuInput[] Inputs = new MenuInput[4];
        static float AngleIncrement = 0.006544985f;
        static float AngleThreshold = MathHelper.PiOver4;
        /// <summary>
        /// Static start angle, which is also the offset used for the tip thresholds in Update.
        /// </summary>
        static float angle = -1.2f;
        static Vector3 CameraPosition = new Vector3(0, 1, 30);
        static Vector3 CameraFocus = Vector3.Zero;
        static Vector3 ShipPosition = new Vector3(3, -3, 0);

        /// <summary>
        /// Pairs a background sprite with a label that share one center. Color tints only the
        /// background, and Layer puts the text 0.1 below the background's value.
        /// </summary>
        class Button
        {
            public Sprite2D Background;
            public SpriteLabel2D Text;

            public Vector2 Position
            {
                get { return Background.Center; }
                set
                {
                    Background.Center = value;
                    Text.Center = value;
                }
            }

            public Color Color
            {
                get { return Background.Color; }
                set { Background.Color = value; }
            }

            public float Layer
            {
                get { return Background.Layer; }
                set
                {
                    Background.Layer = value;
                    Text.Layer = value - 0.1f;
                }
            }
        }

        /// <summary>
        /// Adds a controller icon: Position puts the text 50 to the right and the icon 80 to the
        /// left, so (750, 600) gives text at (800, 600) and icon at (670, 600). These members hide
        /// Button's with new and are not virtual, so a Tip reached through a Button variable uses
        /// Button's versions and leaves the icon out.
        /// </summary>
        class Tip : Button
        {
            public Sprite2D ButtonIcon;

            public new Vector2 Position
            {
                get { return Background.Center; }
                set
                {
                    Background.Center = value;
                    Text.Center = value + TextOffset;
                    ButtonIcon.Center = value + IconOffset;
                }
            }

            public new float Layer
            {
                get { return Background.Layer; }
                set
                {
                    Background.Layer = value;
                    ButtonIcon.Layer = value - 0.05f;
                    Text.Layer = value - 0.1f;
                }
            }

            static Vector2 TextOffset = new Vector2(50, 0);
            static Vector2 IconOffset = new Vector2(-80, 0);
        }

        /// <summary>
        /// One leaderboard row of seven labels (rank, title, name, three mission scores and total),
        /// each built with MaxLength 170.
        /// </summary>
        class ScoreElement
        {
            SpriteLabel2D[] MyElements = new SpriteLabel2D[7];

            public ScoreElement(GunsLoaded game)
            {
                for (int i = 0; i < MyElements.Length; i++)
                {
                    MyElements[i] = new SpriteLabel2D("Default", game.Content, "Fonts/Calibri");
                    MyElements[i].MaxLength = 170;
                }
            }

            /// <summary>
            /// Arguments go into the labels in column order. An empty string blanks that column.
            /// </summary>
            public void SetValues(string rank, string title, string name, string score1, string score2, string score3, string composite)
            {
                MyElements[0].Label = rank;
                MyElements[1].Label = title;
                MyElements[2].Label = name;
                MyElements[3].Label = score1;
                MyElements[4].Label = score2;
                MyElements[5].Label = score3;
                MyElements[6].Label = composite;
            }

            /// <summary>
            /// Setting this lays the columns out from value by adding the step widths one after
            /// another to a -500 start: x offsets -425, -355, -265, -85, 55, 195 and 335. The
            /// getter returns the fifth label's center, which is value plus (55, 0), not the value
            /// that was set.
            /// </summary>
            public Vector2 Position
            {
                get { return MyElements[4].Center; }
                set
                {
                    Vector2 pos = Offset;
                    for (int i = 0; i < MyElements.Length; i++)
                    {
                        pos.X += Offsets[i];
                        MyElements[i].Center = value + pos;
                    }
                }
            }

            public Color Color
            {
                set
                {
                    foreach (SpriteLabel2D label in MyElements)
                        label.Color = value;
                }
            }

            public void FadeIn(Time time)
            {
                foreach (SpriteLabel2D label in MyElements)
                    label.FadeIn(time);
            }

            public void FadeOut(Time time)
            {
                foreach (SpriteLabel2D label in MyElements)
                    label.FadeOut(time);
            }

            public bool Visible
            {
                set
                {
                    foreach (SpriteLabel2D label in MyElements)
                        label.Visible = value;
                }
            }

            static Vector2 Offset = new Vector2(-500, 0);
            static float[] Offsets = new float[] { 75, 70, 90, 180, 140, 140, 140 };
            static Vector2 PositionIncrement = new Vector2(150, 0);

            enum Elements
            {
                Rank,
                Title,
                Name,
                Score1,
                Score2,
                Score3,
                Composite,
            }
        }

        /// <summary>
        /// Shows a window of 15 consecutive slots of Leaderboard.SaveData under a header row. Index
        /// is the first slot shown.
        /// </summary>
        class ScoreList
        {
            public const int MaxList = 15;

            ScoreElement Titles;
            int index;

            public Leaderboard Leaderboard { get; set; }

            ScoreElement[] MyElements = new ScoreElement[MaxList];

            /// <summary>
            /// The header sits one step above the first row at (750, 175), and the rows run down in
            /// steps of 25 from y 200 to y 550 for the 15th row.
            /// </summary>
            public ScoreList(GunsLoaded game)
            {
                Vector2 start = new Vector2(750, 200);
                Vector2 step = new Vector2(0, 25);

                Titles = new ScoreElement(game);
                Titles.Position = start - step;
                Titles.Color = TextGuiBold;
                Titles.SetValues("Rank", "Rating", "Pilot Name", Mission1, Mission2, Mission3, "Total Score");

                for (int i = 0; i < MyElements.Length; i++)
                {
                    MyElements[i] = new ScoreElement(game);
                    MyElements[i].Position = start + step * i;
                    MyElements[i].Color = TextGuiColor;
                }
            }

            /// <summary>
            /// rank is the zero-based slot. Slots below Leaderboard.TopAce are Top Ace, then below
            /// Leaderboard.Ace are Ace, below 2000 are Veteran, and all others are Rookie.
            /// </summary>
            string GetTitle(int rank)
            {
                string title;
                if (rank < Leaderboard.TopAce)
                    title = "Top Ace";
                else if (rank < Leaderboard.Ace)
                    title = "Ace";
                else if (rank < 2000)
                    title = "Veteran";
                else
                    title = "Rookie";
                return title;
            }

            public int Index
            {
                get { return index; }
            }

            /// <summary>
            /// The start is clamped to [0, SaveData.Length - 15], and the loop also stops at the
            /// end of SaveData. Filled slots show a one-based rank, so slot 30 shows as 31. The
            /// slot equal to highlight is drawn bold, and Empty slots blank their row.
            /// </summary>
            public void FillList(int first, int highlight)
            {
                index = first;
                Helper.Clamp(ref index, 0, Leaderboard.SaveData.Length - MaxList);

                for (int i = 0; i < MyElements.Length && index + i < Leaderboard.SaveData.Length; i++)
                {
                    Leaderboard.StoreableElement entry = Leaderboard.SaveData[index + i];
                    if (entry != Leaderboard.StoreableElement.Empty)
                    {
                        int rank = index + i + 1;
                        if (index + i == highlight)
                            MyElements[i].Color = TextGuiBold;
                        else
                            MyElements[i].Color = TextGuiColor;

                        // A rank equal to Leaderboard.MaxList is shown as "????" instead of its
                        // number.
                        string rankText = rank == Leaderboard.MaxList ? "????" : rank.ToString();
                        MyElements[i].SetValues(rankText, GetTitle(index + i), entry.name, entry.score1.ToString(), entry.score2.ToString(), entry.score3.ToString(), entry.Composite.ToString());
                    }
                    else
                    {
                        MyElements[i].SetValues("", "", "", "", "", "", "");
                    }
                }
            }

            /// <summary>
            /// Shows or hides the header and all 15 rows together.
            /// </summary>
            public bool Visible
            {
                set
                {
                    Titles.Visible = value;
                    foreach (ScoreElement element in MyElements)
                        element.Visible = value;
                }
            }
        }

        /// <summary>
        /// Names each screen OpenScreen can build. None marks that no screen is open, and as a back
        /// target it means B does nothing.
        /// </summary>
        public enum Screen
        {
            None,
            Title,
            LevelSelect,
            ScoreLevel,
            LeaderBoard,
            PurchaseGame,
            SignIn,
            GuestScore,
            Credits,
            Pause,
        }
    }
}
