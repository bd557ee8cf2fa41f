/*
 * Turns raw match counters into a score. Each counter has a points property scaled by a constant,
 * and CurrentScore sums them and clamps the total at zero. Reset clears every counter but leaves
 * PlayerName and Level untouched.
 */
using System;
using ChiseDrive;
using ChiseDrive.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IO = System.IO;

namespace GunsLoaded.UserInterface
{
	/// <summary>
	/// Cache a user's current score.
	/// </summary>
	public class Score
	{
		const float KillsModifier = 1000f;
		const float DamageDoneModifier = 10f;
		const float DamageTakenModifier = 30f;
		const float AccuracyModifier = 100000;
		const int DeathModifier = -20000;
		const int BossDeadModifier = 100000;

		public Score()
		{
			PlayerName = "None";
		}

		public string PlayerName { get; set; }
		public string Level { get; set; }

		public int CurrentScore
		{
			get
			{
				int score = KillPoints + DamageDonePoints + DamageTakenPoints + AccuracyPoints + DeathPoints + BossKillPoints;

				// Large death penalties can make the sum negative, and the total is then reported
				// as 0.
				if (score < 0)
				{
					score = 0;
				}

				return score;
			}
		}

		public int KillPoints { get { return (int)(TotalKills * KillsModifier); } }
		public int DamageDonePoints { get { return (int)(DamageDone * DamageDoneModifier); } }
		/// <summary>
		/// Damage taken adds 30 points per unit.
		/// </summary>
		public int DamageTakenPoints { get { return (int)(DamageTaken * DamageTakenModifier); } }
		public int AccuracyPoints
		{
			get
			{
				// Accuracy is weighted by shot volume, reaching full weight at 100 shots. For
				// example, 40 hits from 50 shots gives 0.8 × 100000 × 0.5 = 40000.
				float shotsBonus = ShotsTaken / 100f;
				
				if (shotsBonus > 1)
				{
					shotsBonus = 1;
				}

				return (int)(Accuracy * AccuracyModifier * shotsBonus); 
			}
		}
		public int BossKillPoints { get { return BossKills * BossDeadModifier; } }

		public int DeathPoints
		{
			get
			{
				// Each death subtracts 20000. A positive product, which can only come from a
				// negative Deaths value or a wrapped multiplication, is replaced by
				// Int32.MinValue.
				int score = Deaths * DeathModifier;
				
				if (score > 0)
				{
					score = Int32.MinValue;
				}

				return score;
			}
		}

		public int Deaths { get; set; }
		public int BossKills { get; set; }

		public float TotalKills { get; set; }
		public float DamageDone { get; set; }
		public float DamageTaken { get; set; }
		public float ShotsTaken { get; set; }
		public float ShotsHit { get; set; }

		/// <summary>
		/// With no shots taken, accuracy is 0 rather than a division by zero.
		/// </summary>
		public float Accuracy { get { return ShotsTaken > 0 ? ShotsHit / ShotsTaken : 0f; } }

		public void Reset()
		{
			TotalKills = 0;
			DamageDone = 0;
			DamageTaken = 0;
			ShotsTaken = 0;
			ShotsHit = 0;
			Deaths = 0;
			BossKills = 0;
		}
	}
}
