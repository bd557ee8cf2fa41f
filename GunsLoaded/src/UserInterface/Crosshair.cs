/*
 * Keeps an aiming rotation around a followed object and places a point a set distance from that
 * object's position along that rotation. TurnBy eases in yaw, pitch and roll rates, and each
 * Update decays them toward zero and applies them to the rotation. Update then recomputes the
 * position and up vector and writes the rotation back to the followed object. The LookAt and
 * TurnTo methods set the rotation directly instead.
 */
using System;
using ChiseDrive;
using ChiseDrive.Physics;
using ChiseDrive.Graphics;
using ChiseDrive.Units;
using ChiseDrive.Cameras;
using Microsoft.Xna.Framework;

namespace GunsLoaded.UserInterface
{
    class Crosshair : IFollow
    {
        /// <summary>
        /// Anchors the crosshair's position and receives the crosshair's rotation at the end of
        /// every Update.
        /// </summary>
        IFollow follow;

        Vector3 position;

        Quaternion rotation = Quaternion.Identity;

        Vector3 up;

        Vector3 lastposition;

        public Vector3 Position
        {
            get { return position; }
            set 
            {
            }
        }

        public Quaternion Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }
        Quaternion lastrotation = Quaternion.Identity;


        public Matrix PositionRotation
        {
            get { throw new NotImplementedException(); }
        }

        public Vector3 Up
        {
            get { return up; }
            set { up = value; }
        }

        float projectionDistance = 200;
        public float Distance
        {
            get { return projectionDistance; }
            set { projectionDistance = value; }
        }

        float scale = 1f;
        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public Vector3 Velocity
        {
            get { return Vector3.Zero; }
        }

        /// <summary>
        /// Current turn rates: X is yaw, Y is pitch and Z is roll. TurnBy raises them and Update
        /// lets them decay.
        /// </summary>
        Vector3 yawpitchroll = Vector3.Zero;

        /// <summary>
        /// initializes the projectionDistance away crosshair
        /// </summary>
        public Crosshair(IFollow follow)
        {
            this.follow = follow;

            rotation = Helper.RotateToFaceQuaternion(follow.Position, follow.Position + Vector3.Forward, Vector3.Up);

            // Updating with zero time places the crosshair and sets the followed object's rotation
            // at once.
            Update(Time.Zero);
        }

        public void TurnTo(Quaternion destination)
        {
            rotation = destination;
        }

        public void LookAt(Vector3 point)
        {
            rotation = Helper.RotateToFaceQuaternion(follow.Position, point, Vector3.Up);
        }

        public void LookAt(Vector3 point, float turnspeed)
        {
            Quaternion look = Helper.RotateToFaceQuaternion(follow.Position, point, Vector3.Up);
            // turnspeed is the Lerp fraction: 0 keeps the current rotation and 1 snaps to the look
            // rotation.
            rotation = Quaternion.Lerp(rotation, look, turnspeed);
        }

        public void LookAt(Vector3 point, float turnspeed, Vector3 up)
        {
            Quaternion look = Helper.RotateToFaceQuaternion(follow.Position, point, up);
            rotation = Quaternion.Lerp(rotation, look, turnspeed);
        }

        public virtual void TurnBy(Vector3 yawpitchroll)
        {
            // Update pulls these rates back toward zero, so a held turn needs TurnBy called on
            // each frame.
            Helper.EaseTo(ref this.yawpitchroll, yawpitchroll, .004f, Time.Unit);
        }

        private void Turn(Time elapsed)
        {
            float turnrate = yawpitchroll.X;
            float raterate = yawpitchroll.Y;
            float rollrate = yawpitchroll.Z;

            Helper.Radianize(ref turnrate);
            Helper.Radianize(ref raterate);
            Helper.Radianize(ref rollrate);

            lastrotation = rotation;

            // Multiplying on the right turns about the crosshair's own current axes, in the order
            // yaw, pitch, roll.
            rotation *= Quaternion.CreateFromAxisAngle(Vector3.Up, turnrate);
            rotation *= Quaternion.CreateFromAxisAngle(Vector3.Right, raterate);
            rotation *= Quaternion.CreateFromAxisAngle(Vector3.Forward, rollrate);
        }
        public void Update(Time elapsed)
        {
            Helper.EaseTo(ref yawpitchroll, Vector3.Zero, .002f, elapsed);
            Turn(elapsed);

            Vector3 posToFollow = Vector3.Transform(Vector3.Forward, rotation);

            // With the identity rotation, distance 200 and scale 1, this gives (0,0,-200), so the
            // crosshair sits at follow.Position plus (0,0,200).
            posToFollow *= (projectionDistance * scale);

            up = Vector3.Transform(Vector3.Up, rotation);

            lastposition = position;
            position = follow.Position - posToFollow;

            // The crosshair steers the followed object by pushing its rotation onto it.
            follow.Rotation = rotation;
        }

    }
}
