/*
 * Direct locomotion that switches its unit to NoPhysics and adds an extra roll of Spin radians
 * about Backward after each base update. The extra roll is applied per call and is not scaled by
 * elapsed time.
 */
using ChiseDrive.Units;
using ChiseDrive.Motion;
using ChiseDrive;
using Microsoft.Xna.Framework;
using ChiseDrive.Graphics;

namespace GunsLoaded.GunsUnits
{
	public class SpinDirect : Direct
	{
		public float Spin { get; set; }

		public SpinDirect(Unit owner)
			: base(owner)
		{
			owner.Physics = new ChiseDrive.Physics.NoPhysics();
		}

		public override void Update(Time elapsed)
		{
			base.Update(elapsed);
			follow.Rotation *= Quaternion.CreateFromAxisAngle(Vector3.Backward, Spin);
			follow.ApplyTransform();
		}
	}
}
