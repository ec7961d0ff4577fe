/*
 * Wrappers for native keyframes. KeyFrame reads the frame time. VertexPoseKeyFrame forwards
 * pose-reference edits to the native frame, with each pose index narrowed to ushort.
 */
namespace Engine.Renderer
{
	public class KeyFrame
	{
		internal unsafe Ogre.KeyFrame* realObject;

		public unsafe float Time
		{
			get
			{
				return Module1.GetKeyFrameTime(realObject);
			}
		}

		internal unsafe KeyFrame(Ogre.KeyFrame* realObject)
		{
			this.realObject = realObject;
		}
	}

	public partial class VertexPoseKeyFrame : KeyFrame
	{
		/// <summary>
		/// This field hides KeyFrame.realObject, and the pose methods below use only this one.
		/// </summary>
		internal unsafe Ogre.VertexPoseKeyFrame* realObject;

		public unsafe void AddPoseReference(int poseIndex, float influence)
		{
			Module1.AddNativePoseReference(realObject, (ushort)poseIndex, influence);
		}

		public unsafe void UpdatePoseReference(int poseIndex, float influence)
		{
			Module1.UpdateNativePoseReference(realObject, (ushort)poseIndex, influence);
		}

		public unsafe void RemovePoseReference(int poseIndex)
		{
			Module1.RemoveNativePoseReference(realObject, (ushort)poseIndex);
		}

		public unsafe void RemoveAllPoseReferences()
		{
			Module1.RemoveAllNativePoseReferences(realObject);
		}
	}
}
