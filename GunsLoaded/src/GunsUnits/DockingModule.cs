/*
 * Tracks a fighter's docking state with one berth, moving Approaching to Landing to Docked, or
 * Launching to Flying, one step per Update call through AutoPilot. Every state change goes through
 * BerthAvailable, which also forces the state to Flying whenever no berth is assigned. Set Berth
 * before calling the TrySet methods. Otherwise each request only leaves the module Flying.
 */
using System;
using Microsoft.Xna.Framework;
using ChiseDrive;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

namespace GunsLoaded.GunsUnits
{
	class DockingModule : IDisposable
	{
		DockStatus currentstatus;
		Cooldown autoturn = new Cooldown(Time.FromSeconds(5f));
		Berth berth = null;

		IFollow dockpoint = null;
		float dockpercent = 0;

		public Berth Berth { set { berth = value; } }

		bool docklock = true;

		Fighter owner = null;

		public DockingModule(Fighter owner)
		{
			this.owner = owner;
		}

		public bool IsFlying
		{
			get
			{
				if (currentstatus != DockStatus.Flying)
				{
					return false;
				}

				return true;
			}
		}


		/// <summary>
		/// Has a side effect: with no berth it resets the state to Flying, so any TrySet call or
		/// Update made without a berth also cancels docking.
		/// </summary>
		private bool BerthAvailable()
		{
			if (berth == null)
			{
				currentstatus = DockStatus.Flying;
				return false;
			}

			return true;
		}

		public void TrySetLaunch()
		{
			if (BerthAvailable())
			{
				currentstatus = DockStatus.Launching;
			}
		}

		public void TrySetLanding()
		{
			if (BerthAvailable())
			{
				currentstatus = DockStatus.Landing;
			}
		}

		public void TrySetApproach()
		{
			if (BerthAvailable())
			{
				currentstatus = DockStatus.Approaching;
			}
		}

		public void TryAutoDock()
		{
			if (berth != null)
			{
				TrySetApproach();
			}
		}

		/// <summary>
		/// Besides the state change, this records the berth's BerthPoint in dockpoint.
		/// </summary>
		public virtual void TrySetDocked()
		{
			if (BerthAvailable())
			{
				currentstatus = DockStatus.Docked;
				dockpoint = berth.BerthPoint;
			}
		}

		/// <summary>
		/// Moves one state per call. Approaching becomes Landing, Landing becomes Docked and
		/// Launching becomes Flying. Docked and Flying are left unchanged.
		/// </summary>
		public void AutoPilot(Time elapsed)
		{
			if (!BerthAvailable())
			{
				return;
			}

			switch (currentstatus)
			{
				case DockStatus.Approaching:
					TrySetLanding();
					break;

				case DockStatus.Landing:
					TrySetDocked();
					break;

				case DockStatus.Launching:
					currentstatus = DockStatus.Flying;
					break;
			}

		}

		/// <summary>
		/// Releases the berth by clearing its AssignedFighter. With no berth, the BerthAvailable
		/// check sets the state to Flying instead.
		/// </summary>
		public void Dispose()
		{
			if (BerthAvailable())
			{
				berth.AssignedFighter = null;
			}
		}


		public void Update(Time elapsed)
		{
			switch (currentstatus)
			{
				case DockStatus.Flying:
					if (ChiseDrive.Helper.Random % 200 != 0)
					{
						return;
					}
					break;

				// While docked, dockpercent is eased toward a fixed angle. The angle is Pi minus
				// 4.8 twelfths of Pi minus one more twelfth, which is 6.2 twelfths of Pi, about
				// 1.623 radians. The easing rate passed in is 0.01.
				case DockStatus.Docked:
					if (BerthAvailable())
					{
						float target = MathHelper.Pi;

						target -= (MathHelper.PiOver2 / 6f)*4.8f;

						target -= MathHelper.PiOver2 / 6f;

						ChiseDrive.Helper.EaseTo(ref dockpercent, target, 0.01f, elapsed);
					}
					break;

				case DockStatus.Approaching:
					AutoPilot(elapsed);
					break;
				case DockStatus.Launching:
					AutoPilot(elapsed);
					break;
				case DockStatus.Landing:
					AutoPilot(elapsed);
					break;
			}


		}

		enum DockStatus
		{
			Docked,
			Launching,
			Approaching,
			Landing,
			Flying
		}
	}
}
