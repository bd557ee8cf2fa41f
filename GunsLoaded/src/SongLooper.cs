/*
 * Loops one music cue. PlaySong only records the cue name and stops any cue that is playing.
 * Update then notices the cue has stopped, disposes it and starts a fresh cue of that name from
 * the sound bank. Initialize must run before the first Update after PlaySong, because the sound
 * bank is null until then.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using ChiseDrive;

namespace GunsLoaded
{
	class SongLooper : GameComponent
	{
		private Cue song = null;
		private string cuestring = null;
		
		private WaveBank data = null;
		private SoundBank sounds = null;
		
		public SongLooper(ChiseDriveGame game)
			: base(game)
		{ }

		public void Initialize(AudioEngine engine)
		{
			this.data = new WaveBank(engine, "Content/Audio/Music.xwb");
			this.sounds = new SoundBank(engine, "Content/Audio/Music.xsb");
			
			engine.GetCategory("Music").SetVolume(1f);
		}
		
		public void PlaySong(string name)
		{
			this.cuestring = name;
			
			if (this.song != null && this.song.IsPlaying)
				this.song.Stop(AudioStopOptions.AsAuthored);
		}
		
		public override void Update(GameTime gameTime)
		{
			if (cuestring != null)
			{
				if (song == null || !song.IsPlaying)
				{
					if (this.song != null)
						this.song.Dispose();
					this.song = this.sounds.GetCue(this.cuestring);
					this.song.Play();
				}
			}
			
		    base.Update(gameTime);
		}
	}
}
