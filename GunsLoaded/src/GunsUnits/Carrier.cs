using System;
using System.Collections.Generic;
using System.Linq;
using ChiseDrive.Graphics;
using ChiseDrive.Physics;
using ChiseDrive.Particles;
using ChiseDrive;
using ChiseDrive.Units;
using ChiseDrive.Input;
using ChiseDrive.Motion;
using Microsoft.Xna.Framework;

namespace GunsLoaded.GunsUnits
{
    /// <summary>
    /// Represents a mobile carrier that can be deployed by the user.
    /// </summary>
    class Carrier : Unit
    {
        List<Berth> berths;

        public Carrier(ChiseDrive.ChiseDriveGame game)
            :base(game)
        {
            berths = new List<Berth>();

            Position = Vector3.Zero;
            
            Locomotion = new SimpleThrust(this);
            Physics = new BasicPhysics();
            
            Locomotion.TurnRate = .15f * MathHelper.Pi /180f;
            Locomotion.AccelerationRate = .1f;
            Locomotion.MaxSpeed = 1f;
            Physics.Mass = Scale = 40f;
            Physics.DecelerationRate = .01f;
            Locomotion.Throttle = 0f;

            MaxHealth = 100f;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected void BuildBerths(LitObject body)
        {
            List<AttachmentPoint> Points = AttachmentPoint.BuildList(body, this);

            // A set of landing/send off points
            List<AttachmentPoint> launchAddOns = AttachmentPoint.TrimList("Launch", Points);
            List<AttachmentPoint> landAddOns = AttachmentPoint.TrimList("Land", Points);

            if (launchAddOns.Count != landAddOns.Count)
            {
                throw new Exception("Unmached Carrier Launch/Land points");
            }

            //For each of the points in both lists, associate them under a collection of berths
            for (int i = 0; i < launchAddOns.Count; i++)
            {
                Berth newBerth = new Berth();
                newBerth.BerthPoint = new Addon(launchAddOns[i]);
                newBerth.EntryPoint = new Addon(landAddOns[i]);
                newBerth.AssignedFighter = null;
                newBerth.BerthLights = Lights;
                berths.Add(newBerth);
            }
        }

        /// <summary>
        /// Tries to assign a fighter to a berth.
        /// This is done on a fifo basis, but could be changed to minimize distance.
        /// </summary>
        public void TryAssignSlot(Fighter f)
        {
            for (int i = 0; i < berths.Count; i++)
            {
                Berth t = berths[i];

                if (t.AssignedFighter == null)
                {
                    t.AssignedFighter = f;
                    f.Dock.Berth = t;
                    berths[i] = t;
                    i = berths.Count;
                }

            }
        }

        public override void IssueInstruction(ChiseDrive.Input.Instruction instruction)
        {
            base.IssueInstruction(instruction);
        }

        /// <summary>
        /// Updates the carrier.
        /// </summary>
        /// <param name="elapsed">Time that has passed since this method was last called.</param>
        public override void Update(Time elapsed)
        {
            base.Update(elapsed);
        }
    }
}
