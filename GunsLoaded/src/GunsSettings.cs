/*
 * Keeps three level-unlock flags and saves them through the Settings base class as three booleans
 * in a fixed order on its Data stream. The constructor applies the defaults first, so a failed
 * read leaves only level 1 unlocked. If a read or write throws, the storage is closed and a delete
 * is attempted; a failed read also restores the defaults.
 */
using System;
using System.IO;

using ChiseDrive;
using ChiseDrive.Input;
using ChiseDrive.Storage;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GunsLoaded
{
	public class GunsSettings : Settings
	{
		public bool Level1Unlocked;
		public bool Level2Unlocked;
		public bool Level3Unlocked;
		
		public GunsSettings(string Title) : base(Title)
		{
			Defaults();
		}
		
		private void Defaults()
		{
			Level1Unlocked = true;
			Level2Unlocked = false;
			Level3Unlocked = false;
		}
		
		protected override void Read()
		{
			try
			{
				using (BinaryReader br = new BinaryReader(this.Data))
				{
					// The read order must match the order in Write, or every value after a
					// mismatch lands in the wrong flag.
					this.Level1Unlocked = br.ReadBoolean();
					this.Level2Unlocked = br.ReadBoolean();
					this.Level3Unlocked = br.ReadBoolean();
				}
			}
			catch (Exception)
			{
				Defaults();
				Close();
				TryDelete();
			}
		}
		
		protected override void Write()
		{
			try
			{
				using (BinaryWriter bw = new BinaryWriter(this.Data))
				{
					bw.Write(this.Level1Unlocked);
					bw.Write(this.Level2Unlocked);
					bw.Write(this.Level3Unlocked);
				}
			}
			catch (Exception)
			{
				Close();
				TryDelete();
			}
		}
	}
}
