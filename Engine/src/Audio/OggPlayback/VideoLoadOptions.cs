namespace Audio.OggPlayback
{
	/// <summary>
	/// The audio output that EVideoBox hands to the player. The sound system gives this output no
	/// stream to feed (the silent backend makes no data buffer), so the sound never really plays:
	/// the video drives the clock, and the decoded audio is dropped.
	/// </summary>
	internal class VideoLoadOptions : VorbisStreamBase
	{
		public override void StartAudioStream()
		{
		}

		public override bool IsSoundRealPlaying()
		{
			return false;
		}
	}
}
