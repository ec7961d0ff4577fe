/*
 * Managed wrappers for native animation objects; each wrapper keeps the native pointer it was
 * built with and reads values through Module1 calls. Animation also keeps a dictionary of vertex
 * track wrappers keyed by handle. VertexTracks, CreateVertexTrack and DestroyVertexTrack each call
 * UpdateVertexTracks before they read or change that dictionary, so the dictionary is brought up
 * to date before use. Track handles go to the native side as ushort.
 */
using System.Collections.Generic;

namespace Engine.Renderer
{
	public partial class VertexAnimationTrack : AnimationTrack
	{
		internal unsafe Ogre.VertexAnimationTrack* realObject;

		public unsafe VertexAnimationType AnimationType
		{
			get
			{
				// The native enum value is cast straight to the managed enum, so both enums must
				// share the same numbering.
				return (VertexAnimationType)Module1.GetVertexAnimationType(realObject);
			}
		}
	}

	public partial class Animation
	{
		internal unsafe Ogre.Animation* realObject;

		internal Dictionary<int, VertexAnimationTrack> vertexTracks;

		public unsafe string Name
		{
			get
			{
				sbyte* s = Module1.GetCString(Module1.GetAnimationName(realObject));
				// new string(sbyte*) reads bytes up to the first zero byte and decodes them with
				// the system ANSI code page.
				return new string(s);
			}
		}

		public unsafe float Length
		{
			get
			{
				return Module1.GetAnimationLength(realObject);
			}
		}

		public IEnumerable<VertexAnimationTrack> VertexTracks
		{
			get
			{
				UpdateVertexTracks();
				return vertexTracks.Values;
			}
		}

		public unsafe VertexAnimationTrack CreateVertexTrack(int handle, VertexAnimationType animationType)
		{
			UpdateVertexTracks();
			// Only the low 16 bits of handle reach the native side, but the dictionary keeps the
			// full int as its key.
			VertexAnimationTrack vertexAnimationTrack = new VertexAnimationTrack(Module1.CreateNativeVertexTrack(realObject, (ushort)handle, (Ogre.VertexAnimationType)animationType));
			// Dictionary.Add throws if this handle already has a wrapper.
			vertexTracks.Add(handle, vertexAnimationTrack);
			return vertexAnimationTrack;
		}

		public unsafe void DestroyVertexTrack(int handle)
		{
			UpdateVertexTracks();
			// An unknown handle does nothing, and the native track is destroyed only after its
			// wrapper is removed.
			if (vertexTracks.ContainsKey(handle))
			{
				vertexTracks.Remove(handle);
				Module1.DestroyNativeVertexTrack(realObject, (ushort)handle);
			}
		}

		internal unsafe Animation(Ogre.Animation* realObject)
		{
			this.realObject = realObject;
		}
	}
}
