/*
 * Builds and drives the cockpit HUD: a centred background frame, a crosshair, two vertical side
 * bars for missiles and guns, two horizontal bars for throttle and boost, a text label on each
 * bar, and a column of missile icons. The constructor loads and places every sprite except the
 * missile icons, which SetupMissiles creates once the launcher size is known. The Set methods push
 * gameplay values into bars, icon colours and label text. Update advances every sprite each frame,
 * and FadeIn, FadeOut and Dispose apply the same action to the whole set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ChiseDrive;
using ChiseDrive.Graphics;

namespace GunsLoaded.UserInterface
{
    /// <summary>
    /// Holds every HUD sprite in fields so the fade, update and dispose passes can reach each one
    /// by name.
    /// </summary>
    class GUI
    {
        /// <summary>
        /// Passed as the speed to every FadeIn and FadeOut call, and also reused as a 30-pixel
        /// horizontal inset when the two side bars are placed.
        /// </summary>
        const float GUIFadeSpeed = 30;
        
        /// <summary>
        /// Colour for all four bar labels, kept apart from the bar colours so the text stays
        /// readable over lit or dimmed bars.
        /// </summary>
        Color TextGuiColor = Color.Wheat;
        /// <summary>
        /// Colour of lit elements, read in the constructor and again by SetLoadedMissiles for
        /// loaded icons, so changing it later recolours only missile icons.
        /// </summary>
        public Color BaseGuiColor { get; set; }
        /// <summary>
        /// Colour of missile icons for empty slots, applied by SetupMissiles and SetLoadedMissiles.
        /// </summary>
        public Color DimmedGuiColor { get; set; }

        ContentManager content = null;

        /// <summary>
        /// Inner layout box derived from the background sprite's drawn bounds; the bar positions
        /// are measured from it.
        /// </summary>
        Rectangle mainhudrect = Rectangle.Empty;

        Sprite2D mainhud = null;
        public Vector2 Crosshair { set { crosshair.Center = value; } }
        Sprite2D crosshair = null;
        /// <summary>
        /// Stays null until SetupMissiles runs; Dispose, FadeOut, FadeIn and Update all loop over
        /// it, so SetupMissiles must be called first.
        /// </summary>
        Sprite2D[] missileicons = null;
        SpriteBar2D missilebar = null;
        Vector2 missilebarlocation;
        SpriteBar2D bulletbar = null;
        Vector2 bulletbarlocation;
        SpriteBar2D throttlebar = null;
        Vector2 throttlebarlocation;
        SpriteBar2D boostbar = null;
        Vector2 boostbarlocation;

        SpriteLabel2D missilelabel = null;
        SpriteLabel2D bulletlabel = null;
        SpriteLabel2D throttlelabel = null;
        SpriteLabel2D boostlabel = null;

        // Constructor
        public GUI(ChiseDriveGame game)
        {
            BaseGuiColor = Color.Blue;
            DimmedGuiColor = Color.DarkSlateBlue;
            content = game.Content;
                        
            mainhud = new Sprite2D(content, "Interface/mainhudbackground");
            mainhud.FadeIn(GUIFadeSpeed);
            // Centres the frame on the preferred back-buffer size, so its DrawRectangle read next
            // is already in screen position.
            mainhud.Center = new Vector2(game.Settings.PreferredWidth / 2.0f, game.Settings.PreferredHeight / 2.0f);
            mainhud.Color = BaseGuiColor;

            mainhudrect = mainhud.DrawRectangle;
            int padding = 20;

            // Insets the box by 20 pixels on every side; a 1280x720 rectangle at 0,0 would become
            // 1240x680 at 20,20.
            mainhudrect.X += padding;
            mainhudrect.Y += padding;
            mainhudrect.Width -= padding * 2;
            mainhudrect.Height -= padding * 2;

            crosshair = new Sprite2D(content, "Interface/crosshair");
            crosshair.FadeIn(GUIFadeSpeed);
            crosshair.Color = BaseGuiColor;

            missilebar = new SpriteBar2D(content, "Interface/sidebar", SpriteBar2D.Direction.VERTICAL_UP);
            missilebar.Length = 650;
            // The missile bar sits 30 pixels inside the left edge of the inset box, vertically
            // centred. It grows upward.
            missilebarlocation = new Vector2(mainhudrect.X + GUIFadeSpeed, mainhudrect.Y + (mainhudrect.Height / 2));
            missilebar.Center = missilebarlocation;
            missilebar.Color = BaseGuiColor;
            missilebar.FadeIn(GUIFadeSpeed);

            bulletbar = new SpriteBar2D(content, "Interface/sidebar", SpriteBar2D.Direction.VERTICAL_UP);
            bulletbar.Length = 650;
            // Mirrors the missile bar, 30 pixels inside the right edge of the inset box.
            bulletbarlocation = new Vector2(mainhudrect.X + mainhudrect.Width - GUIFadeSpeed, mainhudrect.Y + (mainhudrect.Height / 2));
            bulletbar.Center = bulletbarlocation;
            bulletbar.Color = BaseGuiColor;
            bulletbar.FadeIn(GUIFadeSpeed);

            throttlebar = new SpriteBar2D(content, "Interface/mainbar", SpriteBar2D.Direction.HORIZONTAL_RIGHT);
            throttlebar.Length = 300;
            // The horizontal bars are centred in x on the inset box, but their y values are fixed
            // screen coordinates: 680 for throttle and 40 for boost.
            throttlebarlocation = new Vector2(mainhudrect.X + (mainhudrect.Width / 2), 680);
            throttlebar.Center = throttlebarlocation;
            throttlebar.Color = BaseGuiColor;
            throttlebar.FadeIn(GUIFadeSpeed);

            boostbar = new SpriteBar2D(content, "Interface/mainbar", SpriteBar2D.Direction.HORIZONTAL_RIGHT);
            boostbar.Length = 300;
            boostbarlocation = new Vector2(mainhudrect.X + (mainhudrect.Width / 2), 40);
            boostbar.Center = boostbarlocation;
            boostbar.Color = BaseGuiColor;
            boostbar.FadeIn(GUIFadeSpeed);

            // Each label is centred on its bar's stored location; the two side labels are set
            // Vertical to run along their bars.
            missilelabel = new SpriteLabel2D("Missiles", content, "Fonts/Calibri");
            missilelabel.Vertical = true;
            missilelabel.Center = missilebarlocation;
            missilelabel.Color = TextGuiColor;
            missilelabel.FadeIn(GUIFadeSpeed);

            bulletlabel = new SpriteLabel2D("Guns", content, "Fonts/Calibri");
            bulletlabel.Vertical = true;
            bulletlabel.Center = bulletbarlocation;
            bulletlabel.Color = TextGuiColor;
            bulletlabel.FadeIn(GUIFadeSpeed);

            throttlelabel = new SpriteLabel2D("Throttle", content, "Fonts/Calibri");
            throttlelabel.Center = throttlebarlocation;
            throttlelabel.Color = TextGuiColor;
            throttlelabel.FadeIn(GUIFadeSpeed);

            boostlabel = new SpriteLabel2D("Boost", content, "Fonts/Calibri");
            boostlabel.Center = boostbarlocation;
            boostlabel.Color = TextGuiColor;
            boostlabel.FadeIn(GUIFadeSpeed);
        }

        /// <summary>
        /// Releases every sprite; it walks missileicons, so it needs SetupMissiles to have run.
        /// </summary>
        public void Dispose()
        {
            mainhud.Dispose();
            crosshair.Dispose();

            foreach (Sprite2D icon in missileicons)
            {
                icon.Dispose();
            }

            missilebar.Dispose();
            bulletbar.Dispose();
            throttlebar.Dispose();
            boostbar.Dispose();

            missilelabel.Dispose();
            bulletlabel.Dispose();
            throttlelabel.Dispose();
            boostlabel.Dispose();
        }

        /// <summary>
        /// Starts a fade-out on every element at GUIFadeSpeed; the fade itself advances only
        /// through later Update calls.
        /// </summary>
        public void FadeOut()
        {
            mainhud.FadeOut(GUIFadeSpeed);
            crosshair.FadeOut(GUIFadeSpeed);

            foreach (Sprite2D icon in missileicons)
            {
                icon.FadeOut(GUIFadeSpeed);
            }

            missilebar.FadeOut(GUIFadeSpeed);
            bulletbar.FadeOut(GUIFadeSpeed);
            throttlebar.FadeOut(GUIFadeSpeed);
            boostbar.FadeOut(GUIFadeSpeed);

            missilelabel.FadeOut(GUIFadeSpeed);
            bulletlabel.FadeOut(GUIFadeSpeed);
            throttlelabel.FadeOut(GUIFadeSpeed);
            boostlabel.FadeOut(GUIFadeSpeed);
        }

        /// <summary>
        /// Restarts the fade-in on every element, the reverse of FadeOut.
        /// </summary>
        public void FadeIn()
        {
            mainhud.FadeIn(GUIFadeSpeed);
            crosshair.FadeIn(GUIFadeSpeed);

            foreach (Sprite2D icon in missileicons)
            {
                icon.FadeIn(GUIFadeSpeed);
            }

            missilebar.FadeIn(GUIFadeSpeed);
            bulletbar.FadeIn(GUIFadeSpeed);
            throttlebar.FadeIn(GUIFadeSpeed);
            boostbar.FadeIn(GUIFadeSpeed);

            missilelabel.FadeIn(GUIFadeSpeed);
            bulletlabel.FadeIn(GUIFadeSpeed);
            throttlelabel.FadeIn(GUIFadeSpeed);
            boostlabel.FadeIn(GUIFadeSpeed);
        }


        /// <summary>
        /// Creates one dimmed icon per missile slot, stacked upward in the missile bar's column.
        /// </summary>
        public void SetupMissiles(int max)
        {
            missileicons = new Sprite2D[max];

            float wx = missilebarlocation.X;
            // The column's starting y is pushed below the bar centre by 38 pixels per slot.
            float wy = missilebarlocation.Y + (38 * max);

            for (int i = 0; i < max; i++)
            {
                missileicons[i] = new Sprite2D(content, "Interface/missileicon");
                // Icon i sits 32 + 79*i pixels above that start; with max 4 the centres land at
                // bar y +120, +41, -38 and -117.
                missileicons[i].Center = new Vector2(wx, wy - (32 + 79 * i));
                missileicons[i].Color = DimmedGuiColor;
                missileicons[i].FadeIn(GUIFadeSpeed);
            }
        }

        /// <summary>
        /// Lights the first count icons and dims the rest; a count above the slot total lights them
        /// all.
        /// </summary>
        public void SetLoadedMissiles(int count)
        {
            if(missileicons == null)
            {
                throw new Exception("Please Call SetupMissiles prior to calling SetLoadedMissiles");
            }

            for(int i=0;i<missileicons.Length;i++)
            {
                if (i < count)
                {
                    missileicons[i].Color = BaseGuiColor;
                }
                else
                {
                    missileicons[i].Color = DimmedGuiColor;
                }
            }

            // Only an exact count of 0 switches the label to its empty text; any other value
            // restores the plain label.
            if(count == 0)
            {
                missilelabel.Label = "Missiles - Empty";
            }
            else
            {
                missilelabel.Label = "Missiles";
            }
        }

        /// <summary>
        /// Sets the gun bar fill. The empty label appears only when percent is exactly 0.
        /// </summary>
        public void SetLoadedBullets( float percent )
        {
            bulletbar.Percent = percent;
            if(percent == 0)
            {
                bulletlabel.Label = "Guns - Empty";
            }
            else
            {
                bulletlabel.Label = "Guns";
            }
        }

        public void SetThrottlePosition(float percent)
        {
            throttlebar.Percent = percent;
        }

        /// <summary>
        /// Only an exact 1 reads as ready, so 0.999 still shows charging; the label is set before
        /// the bar fill.
        /// </summary>
        public void SetBoostValue(float percent)
        {
            if(percent == 1)
            {
                boostlabel.Label = "Boost - Ready";    
            }
            else
            {
                boostlabel.Label = "Boost - Charging";
            }

            boostbar.Percent = percent;
        }

        /// <summary>
        /// Call once per frame so fades and bar fills advance; it walks missileicons and so needs
        /// SetupMissiles first.
        /// </summary>
        public void Update(ChiseDrive.Time elapsed)
        {
            mainhud.Update(elapsed);
            crosshair.Update(elapsed);

            foreach (Sprite2D icon in missileicons)
            {
                icon.Update(elapsed);
            }

            missilebar.Update(elapsed);
            bulletbar.Update(elapsed);
            throttlebar.Update(elapsed);
            boostbar.Update(elapsed);

            missilelabel.Update(elapsed);
            bulletlabel.Update(elapsed);
            throttlelabel.Update(elapsed);
            boostlabel.Update(elapsed);
        }
    }
}
