/*
 * Carrier subclass that preloads the shaded model effect into the game's content cache when
 * constructed. BuildLights turns each attachment point selected by TrimList with "Light" into a
 * coloured point light. The colour is read from the point's name. Each light is added as an
 * accent-light addon before the object's lights are re-cached. The draw state is only stored here.
 */
using System;
using System.Collections.Generic;
using GunsLoaded.GunsUnits;
using ChiseDrive;
using ChiseDrive.Graphics;
using ChiseDrive.Units;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using ChiseDrive.Motion;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

namespace GunsLoaded.GunsUnits
{
	class UserCarrier : Carrier
	{
		private LitObject launchrack;
		private LitObject launchrail;

		private List<AttachmentPoint> rackattachments;
		private List<AttachmentPoint> railattachments;

		public override bool Visible{ get { return base.Visible; }	set { base.Visible = value;	} }

		public UserCarrier(ChiseDriveGame game)
			: base(game)
		{
			ContentManager content = game.Content;
			content.Load<Effect>("Effects/ShadedModel");
		}

		private List<PointLight> interiorLights = new List<PointLight>();

		private void BuildLights(LitObject body)
		{
			List<AttachmentPoint> all = AttachmentPoint.BuildList(body, this);
			List<AttachmentPoint> only = AttachmentPoint.TrimList("Light", all);

			foreach (AttachmentPoint a in only)
			{
				// This reads the six characters after the five-character prefix as a hex colour.
				// For example, a point named "LightFF8800" yields "FF8800". Names shorter than 11
				// characters make Substring throw.
				string lightname = a.Name.Substring(5, 6);

				PointLight light = new PointLight(Vector4.Zero, Helper.HexToColor(lightname));

				light.Range = 32;
				light.Falloff = 2;

				AccentLight al = new AccentLight(light, a);

				interiorLights.Add(light);
				Addons.Add(al);
			}

			// This runs after every light has been added, so the cached set includes all of the
			// new lights.
			CacheObjectLights();
		}

		public enum DrawState
		{
			Exterior = 0,
			Mixed = 1,
			Interior = 2
		}

		DrawState state;

		public void SetDrawState(DrawState state)
		{
			this.state = state;
		}

		public override void Update(Time elapsed)
		{
			base.Update(elapsed);
		}
	}
}
