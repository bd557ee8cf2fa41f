/*
 * Stand-in for the ChiseDrive engine's 2D interface drawing (not available), written from its
 * callers: sprites, bars and labels are created hidden, fade in and out, and every visible one is
 * drawn each frame, tinted by its Color and fade; a lower Layer draws on top. Also the few
 * rendering settings types the game names.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ChiseDrive.Graphics
{
    public abstract class Drawable2D : IDisposable
    {
        static readonly List<Drawable2D> visible = new List<Drawable2D>();

        float alpha;
        float fadeRate;

        protected Drawable2D()
        {
            Color = Color.White;
            Layer = 0.5f;
        }

        public Vector2 Center { get; set; }
        public Color Color { get; set; }
        public float Layer { get; set; }

        public bool Visible
        {
            get { return visible.Contains(this); }
            set
            {
                fadeRate = 0f;
                alpha = value ? 1f : 0f;
                Show(value);
            }
        }

        void Show(bool value)
        {
            if (!value)
                visible.Remove(this);
            else if (!visible.Contains(this))
                visible.Add(this);
        }

        public abstract Rectangle DrawRectangle { get; }

        public void FadeIn(Time time)
        {
            if (!Visible)
                alpha = 0f;
            Show(true);
            fadeRate = time > 0f ? 1f / time : 1f;
        }

        public void FadeOut(Time time)
        {
            fadeRate = time > 0f ? -1f / time : -1f;
        }

        public virtual void Update(Time elapsed)
        {
            if (fadeRate == 0f)
                return;
            alpha = MathHelper.Clamp(alpha + fadeRate * elapsed, 0f, 1f);
            if (alpha == 1f && fadeRate > 0f)
                fadeRate = 0f;
            if (alpha == 0f && fadeRate < 0f)
                Visible = false;
        }

        public void Dispose()
        {
            Visible = false;
        }

        protected Color Tint { get { return Color * alpha; } }

        protected abstract void Draw(SpriteBatch batch);

        /// <summary>
        /// Draws every visible sprite and label; call inside a BackToFront batch.
        /// </summary>
        public static void DrawAll(SpriteBatch batch)
        {
            foreach (Drawable2D drawable in visible.ToArray())
                drawable.Draw(batch);
        }
    }

    public class Sprite2D : Drawable2D
    {
        protected readonly Texture2D texture;

        public Sprite2D(ContentManager content, string textureName)
        {
            texture = content.Load<Texture2D>(textureName);
        }

        public override Rectangle DrawRectangle
        {
            get { return new Rectangle((int)(Center.X - texture.Width / 2f), (int)(Center.Y - texture.Height / 2f), texture.Width, texture.Height); }
        }

        protected override void Draw(SpriteBatch batch)
        {
            batch.Draw(texture, DrawRectangle, null, Tint, 0f, Vector2.Zero, SpriteEffects.None, Layer);
        }
    }

    /// <summary>
    /// A bar drawn from its texture, stretched to Length and filled to Percent; Scale sets its
    /// thickness.
    /// </summary>
    public class SpriteBar2D : Sprite2D
    {
        public enum Direction
        {
            Right,
            HORIZONTAL_RIGHT = Right,
            Horizontal = Right,
            VERTICAL_UP,
        }

        readonly Direction direction;
        float percent = 1f;

        public SpriteBar2D(ContentManager content, string textureName, Direction direction)
            : base(content, textureName)
        {
            this.direction = direction;
            Length = direction == Direction.VERTICAL_UP ? texture.Height : texture.Width;
            Scale = Vector2.One;
            PercentTarget = 1f;
        }

        public float Length { get; set; }
        public Vector2 Scale { get; set; }

        /// <summary>
        /// Sets the fill at once.
        /// </summary>
        public float Percent
        {
            get { return percent; }
            set { percent = PercentTarget = MathHelper.Clamp(value, 0f, 1f); }
        }

        /// <summary>
        /// The fill Update eases toward.
        /// </summary>
        public float PercentTarget { get; set; }

        Vector2 Size
        {
            get
            {
                return direction == Direction.VERTICAL_UP
                    ? new Vector2(texture.Width * Scale.X, Length)
                    : new Vector2(Length, texture.Height * Scale.Y);
            }
        }

        public override Rectangle DrawRectangle
        {
            get
            {
                Vector2 size = Size;
                return new Rectangle((int)(Center.X - size.X / 2f), (int)(Center.Y - size.Y / 2f), (int)size.X, (int)size.Y);
            }
        }

        public override void Update(Time elapsed)
        {
            Helper.EaseTo(ref percent, MathHelper.Clamp(PercentTarget, 0f, 1f), 0.1f, elapsed);
            base.Update(elapsed);
        }

        protected override void Draw(SpriteBatch batch)
        {
            Rectangle full = DrawRectangle;
            Rectangle filled = full;
            if (direction == Direction.VERTICAL_UP)
            {
                filled.Height = (int)(full.Height * percent);
                filled.Y = full.Bottom - filled.Height;
            }
            else
            {
                filled.Width = (int)(full.Width * percent);
            }
            batch.Draw(texture, filled, null, Tint, 0f, Vector2.Zero, SpriteEffects.None, Layer);
        }
    }

    /// <summary>
    /// A line of text in a sprite font, centred where Recenter last measured it.
    /// </summary>
    public class SpriteLabel2D : Drawable2D
    {
        readonly SpriteFont font;
        Vector2 origin;

        public SpriteLabel2D(string label, ContentManager content, string fontName)
        {
            font = content.Load<SpriteFont>(fontName);
            Label = label;
            Recenter();
        }

        public string Label { get; set; }
        public bool Vertical { get; set; }

        /// <summary>
        /// Widest the text may draw; longer text shrinks to fit. Zero leaves it unbounded.
        /// </summary>
        public float MaxLength { get; set; }

        public void Recenter()
        {
            origin = font.MeasureString(Label ?? "") / 2f;
        }

        float Scale
        {
            get
            {
                float width = font.MeasureString(Label ?? "").X;
                return (MaxLength > 0f && width > MaxLength) ? MaxLength / width : 1f;
            }
        }

        public override Rectangle DrawRectangle
        {
            get
            {
                Vector2 size = font.MeasureString(Label ?? "") * Scale;
                return new Rectangle((int)(Center.X - origin.X * Scale), (int)(Center.Y - origin.Y * Scale), (int)size.X, (int)size.Y);
            }
        }

        protected override void Draw(SpriteBatch batch)
        {
            float rotation = Vertical ? -MathHelper.PiOver2 : 0f;
            batch.DrawString(font, Label ?? "", Center, Tint, rotation, origin, Scale, SpriteEffects.None, Layer);
        }
    }

    public class PostProcessSettings
    {
        public PostProcessSettings(string name, params float[] values)
        {
            Name = name;
            Values = values;
        }

        public string Name { get; private set; }
        public float[] Values { get; private set; }
    }

    public static class SkyboxPane
    {
        public static float SkyboxMotionModifier { get; set; }
    }

    /// <summary>
    /// A unit's model: only its bounding scale is kept, since units draw as placeholders.
    /// </summary>
    public class GameModel
    {
        public GameModel()
        {
            BoundingHack = 1f;
        }

        public float BoundingHack { get; set; }
    }

    public class LitObject
    {
    }

    public class PointLight
    {
        public PointLight(Vector4 position, Color color)
        {
            Position = position;
            Color = color;
        }

        public Vector4 Position { get; set; }
        public Color Color { get; set; }
        public float Range { get; set; }
        public float Falloff { get; set; }
    }
}
