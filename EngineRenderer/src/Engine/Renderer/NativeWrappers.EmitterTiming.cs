namespace Engine.Renderer
{
	public partial class ParticleEmitter
	{
		/// <summary>How long the emitter emits, min..max seconds; 0..0 means forever.</summary>
		unsafe public MathEx.Range Duration
		{
			get { return new MathEx.Range( realObject->getMinDuration(), realObject->getMaxDuration() ); }
		}

		/// <summary>Pause before the emitter starts again, min..max seconds.</summary>
		unsafe public MathEx.Range RepeatDelay
		{
			get { return new MathEx.Range( realObject->getMinRepeatDelay(), realObject->getMaxRepeatDelay() ); }
		}
	}
}
