/*
 * Base wrapper that holds a native animation track pointer and reads its handle through Module1.
 */
namespace Engine.Renderer
{
	public class AnimationTrack
	{
		internal unsafe Ogre.AnimationTrack* realObject;

		public unsafe int Handle
		{
			get
			{
				return Module1.GetAnimationTrackHandle(realObject);
			}
		}

		internal unsafe AnimationTrack(Ogre.AnimationTrack* realObject)
		{
			this.realObject = realObject;
		}
	}
}
