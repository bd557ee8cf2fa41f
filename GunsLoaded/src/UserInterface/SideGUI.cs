/*
 * Builds and drives a row of on-screen status widgets: a score bar with name and score text, plus
 * shield, gun and missile bars, each with a caption, and one icon per missile slot. The
 * constructor places the fixed widgets, and SetupMissiles must then create the icon array, because
 * Update, FadeIn, FadeOut, Dispose and the Visible setter all walk it. Gameplay code pushes values
 * in through the Set methods and Reset, and Update advances every widget each frame. Visibility,
 * fading and disposal are applied to every widget together.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using ChiseDrive;
using ChiseDrive.Graphics;
using Color = Microsoft.Xna.Framework.Color;


namespace GunsLoaded.UserInterface
{
    class SideGUI
    {
        /// <summary>
        /// Passed unchanged to every FadeIn and FadeOut call, so all widgets fade at the same rate.
        /// </summary>
        private const float GUIFadeSpeed = 30f;

        ContentManager content;

        Color BaseGuiColor = Color.Blue;
        Color TextGuiColor = Color.Wheat;
        Color DimmedGuiColor = Color.DarkSlateBlue;
        /// <summary>
        /// All four channels, alpha included, are zero; missile slots that are empty are painted
        /// with this.
        /// </summary>
        Color DimmedMissileColor = new Color(0, 0, 0, 0);

        #region Objects

        // Missile icons, one per missile slot
        Sprite2D[] missileicons;

        SpriteBar2D missilebar;
        SpriteBar2D bulletbar;
        SpriteBar2D healthbar;
        SpriteLabel2D missilelabel;
        SpriteLabel2D bulletlabel;
        SpriteLabel2D healthlabel;
        Vector2 missilebarlocation;
        Vector2 bulletbarlocation;
        Vector2 healthbarlocation;

        SpriteBar2D scorebar;
        SpriteLabel2D name;
        SpriteLabel2D score;

        #endregion

        public SideGUI(ChiseDriveGame game)
        {
            content = game.Content;

            // The four bars share one texture and a length of 260, with centres 260 apart on x
            // (250, 510, 770, 1030) at y 80, forming one row; the score bar's centre also anchors
            // the name and score text.
            scorebar = new SpriteBar2D(content, "Interface/mainbar", SpriteBar2D.Direction.Horizontal);
            scorebar.Length = 260;
            Vector2 location = new Vector2(250, 80);
            scorebar.Center = location;
            scorebar.Color = BaseGuiColor;
            scorebar.Layer = 0.5f;

            healthbar = new SpriteBar2D(content, "Interface/mainbar", SpriteBar2D.Direction.Horizontal);
            healthbar.Length = 260;
            healthbarlocation = new Vector2(510, 80);
            healthbar.Center = healthbarlocation;
            healthbar.Color = BaseGuiColor;
            healthbar.Layer = 0.5f;
            // The score bar's visibility is left at its default here, while the shield, gun and
            // missile bars and all labels start hidden until Visible is set.
            healthbar.Visible = false;

            bulletbar = new SpriteBar2D(content, "Interface/mainbar", SpriteBar2D.Direction.Horizontal);

            bulletbar.Length = 260;
            bulletbarlocation = new Vector2(770, 80);
            bulletbar.Center = bulletbarlocation;
            bulletbar.Color = BaseGuiColor;
            bulletbar.Visible = false;

            missilebar = new SpriteBar2D(content, "Interface/mainbar", SpriteBar2D.Direction.Horizontal);
            missilebar.Length = 260;
            missilebarlocation = new Vector2(1030, 80);
            missilebar.Center = missilebarlocation;
            missilebar.Color = BaseGuiColor;
            missilebar.Visible = false;

            missilelabel = new SpriteLabel2D("Missiles", content, "Fonts/Calibri");
            missilelabel.Center = missilebarlocation;
            missilelabel.Color = TextGuiColor;
            missilelabel.Layer = 0;
            missilelabel.Visible = false;

            bulletlabel = new SpriteLabel2D("Guns", content, "Fonts/Calibri");
            bulletlabel.Center = bulletbarlocation;
            bulletlabel.Color = TextGuiColor;
            bulletlabel.Layer = 0;
            bulletlabel.Visible = false;

            healthlabel = new SpriteLabel2D("Shields", content, "Fonts/Calibri");
            healthlabel.Center = healthbarlocation;
            healthlabel.Color = TextGuiColor;
            healthlabel.Layer = 0;
            healthlabel.Visible = false;

            score = new SpriteLabel2D("Score", content, "Fonts/Calibri");
            // Offsets from the score bar's centre put the score text at x 324 and the name text at
            // x 158, both on y 80.
            score.Center = location + new Vector2(74, 0);
            score.Color = TextGuiColor;
            score.Layer = 0;
            score.Visible = false;

            name = new SpriteLabel2D("Name", content, "Fonts/Calibri");
            name.Center = location + new Vector2(-92, 0);
            name.Color = TextGuiColor;
            // Caps the name text so that long names stay within the score bar.
            name.MaxLength = 170;
            name.Layer = 0;
            name.Visible = false;

            // Starts the score bar's target at zero; nothing else in this class changes it.
            scorebar.PercentTarget = 0;
        }

        #region Methods

        /// <summary>
        /// Releases every widget; SetupMissiles must have run first, as the icon array is iterated
        /// without a null check.
        /// </summary>
        public void Dispose()
        {
            foreach (Sprite2D missile in missileicons)
            {
                missile.Dispose();
            }

            missilebar.Dispose();
            bulletbar.Dispose();
            healthbar.Dispose();

            missilelabel.Dispose();
            bulletlabel.Dispose();
            healthlabel.Dispose();

            scorebar.Dispose();
            score.Dispose();
            name.Dispose();
        }

        /// <summary>
        /// Starts a fade-out on every widget; it needs the icon array from SetupMissiles, like
        /// FadeIn below.
        /// </summary>
        public void FadeOut()
        {
            foreach (Sprite2D missile in missileicons)
            {
                missile.FadeOut(GUIFadeSpeed);
            }

            missilebar.FadeOut(GUIFadeSpeed);
            bulletbar.FadeOut(GUIFadeSpeed);
            healthbar.FadeOut(GUIFadeSpeed);

            missilelabel.FadeOut(GUIFadeSpeed);
            bulletlabel.FadeOut(GUIFadeSpeed);
            healthlabel.FadeOut(GUIFadeSpeed);

            scorebar.FadeOut(GUIFadeSpeed);
            score.FadeOut(GUIFadeSpeed);
            name.FadeOut(GUIFadeSpeed);
        }

        public void FadeIn()
        {
            foreach (Sprite2D missile in missileicons)
            {
                missile.FadeIn(GUIFadeSpeed);
            }

            missilebar.FadeIn(GUIFadeSpeed);
            bulletbar.FadeIn(GUIFadeSpeed);
            healthbar.FadeIn(GUIFadeSpeed);

            missilelabel.FadeIn(GUIFadeSpeed);
            bulletlabel.FadeIn(GUIFadeSpeed);
            healthlabel.FadeIn(GUIFadeSpeed);

            scorebar.FadeIn(GUIFadeSpeed);
            score.FadeIn(GUIFadeSpeed);
            name.FadeIn(GUIFadeSpeed);
        }

        /// <summary>
        /// Refills the gun and shield bars at player spawn
        /// </summary>
        public void Reset()
        {
            // Sets Percent directly, unlike the Set methods, which assign PercentTarget, so these
            // two bars show full at once on spawn.
            bulletbar.Percent = 1;
            healthbar.Percent = 1;
        }

        public bool Visible
        {
            // Reports the missile bar's state alone, which matches the rest only while visibility
            // is changed through this setter.
            get { return missilebar.Visible; }
            set
            {
                // Icons created by a later SetupMissiles call start hidden and are not covered by
                // an earlier assignment here.
                foreach (Sprite2D missile in missileicons)
                {
                    missile.Visible = value;
                }

                missilebar.Visible = value;
                bulletbar.Visible = value;
                healthbar.Visible = value;

                missilelabel.Visible = value;
                bulletlabel.Visible = value;
                healthlabel.Visible = value;

                scorebar.Visible = value;
                score.Visible = value;
                name.Visible = value;
            }
        }

        /// <summary>
        /// Allocates missile slots from max number available to the player
        /// REMARKS: call even if the max is zero to ensure
        /// that there are no icons initially assigned.
        /// </summary>
        /// <param name="max"></param>
        public void SetupMissiles(int max)
        {
            // Replaces any earlier array, so icons from a previous call are dropped without being
            // disposed; a max of zero gives an empty array that the loops over icons simply skip.
            missileicons = new Sprite2D[max];

            // Icons run left to right from 40 pixels inside the missile bar's left edge, 61 pixels
            // apart, one pixel above its centre. If the bar draws 260 wide, offset is 130, so icon
            // 0 sits at x 940 and icon 1 at x 1001, both at y 79.
            float offset = missilebar.DrawRectangle.Width * 0.5f;
            float icon_x = missilebarlocation.X - offset + 40;
            float icon_y = missilebarlocation.Y - 1;

            for (int icon = 0; icon < max; icon++)
            {
                missileicons[icon] = new Sprite2D(content, "Interface/missileicon");
                missileicons[icon].Center = new Vector2(icon_x + 61 * icon, icon_y);
                missileicons[icon].Color = DimmedMissileColor;
                missileicons[icon].Visible = false;
            }
        }

        /// <summary>
        /// Shows icon for each missile loaded, dims for each missing
        /// REMARKS: requires call to SetupMissiles prior to calling
        /// </summary>
        /// <param name="count">Number of loaded missiles</param>
        public void SetLoadedMissiles(int count)
        {
            // Catches a call made before SetupMissiles, when the array is still null.
            if (missileicons == null)
                throw new Exception("Please Call SetupMissiles prior to calling SetLoadedMissiles");

            // Icons with an index below count are lit and the rest are dimmed; with 4 slots and
            // count 2, icons 0 and 1 take the base colour and 2 and 3 the empty colour. A count
            // above the slot number lights all of them, and a negative count lights none.
            for (int i = 0; i < missileicons.Length; i++)
            {
                if (i < count)
                {
                    missileicons[i].Color = BaseGuiColor;
                }
                else
                {
                    missileicons[i].Color = DimmedMissileColor;
                }
            }

            if (count == 0)
            {
                missilelabel.Label = "Missiles";
            }
            else
            {
                missilelabel.Label = "Missiles";
            }
        }

        public void SetLoadedBullets(float percent)
        {
            // Only the target is set, so the bar's shown fill is left for its own Update to move.
            bulletbar.PercentTarget = percent;

            if (percent == 0)
            {
                bulletlabel.Label = "Guns";
            }
            else if (percent < 0.3f)
            {
                bulletlabel.Label = "Guns";
            }
            else
            {
                bulletlabel.Label = "Guns";
            }
        }

        public void SetHealthValue(float percent)
        {
            // The caption is chosen from the value as passed, before clamping, so a value above 1
            // or below 0 still lands in the top or bottom branch.
            if (percent > 0.6f)
            {
                healthlabel.Label = "Shields";
            }
            else if (percent > 0.3f)
            {
                healthlabel.Label = "Shields";
            }
            else
            {
                healthlabel.Label = "Shields";
            }

            // Bounds 0 and 1 keep the bar target within its fraction range whatever the caller
            // sends.
            Helper.Clamp(ref percent, 0f, 1f);
            healthbar.PercentTarget = percent;
        }

        public void SetScoreValue(int value)
        {
            // Formats the integer with the current culture's defaults.
            score.Label = value.ToString();
        }

        public void SetScoreName(string value)
        {
            // Long names are limited by the MaxLength set in the constructor.
            name.Label = value;
        }

        /// <summary>
        /// Updates every gui component (missile icons, bars x 4, labels x 5)
        /// </summary>
        /// <param name="elapsed">Time since last update, in seconds</param>
        public void Update(Time elapsed)
        {
            // Each frame's elapsed time is handed to every widget, which is what moves bars toward
            // their targets and advances fades; the icon array must exist first.
            foreach (Sprite2D missile in missileicons)
            {
                missile.Update(elapsed);
            }

            missilebar.Update(elapsed);
            bulletbar.Update(elapsed);
            healthbar.Update(elapsed);

            missilelabel.Update(elapsed);
            bulletlabel.Update(elapsed);
            healthlabel.Update(elapsed);

            scorebar.Update(elapsed);
            score.Update(elapsed);
            name.Update(elapsed);
        }

        #endregion
    }
}
