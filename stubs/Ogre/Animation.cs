// Stands in for the native renderer (Ogre): animations, vertex tracks, pose key frames, skeletons
// and bones. Each is an unmanaged block; lists of children hang off it through NativeHeap state.
using System;
using System.Collections.Generic;

namespace Ogre
{
	internal enum VertexAnimationType
	{
		None = 0,
		Morph = 1,
		Pose = 2,
	}

	internal unsafe partial struct Animation
	{
		public sbyte* name;
		public float length;

		internal class Tracks
		{
			public readonly SortedDictionary<ushort, IntPtr> vertexTracks = new SortedDictionary<ushort, IntPtr>();
		}

		public static Animation* New( string name, float length )
		{
			Animation* a = NativeHeap.New<Animation>();
			a->name = NativeHeap.CString( name );
			a->length = length;
			return a;
		}

		public ushort getNumVertexTracks()
		{
			fixed( Animation* a = &this )
				return (ushort)GetVertexTracks( a ).Count;
		}

		/// <summary>The tracks in handle order.</summary>
		public VertexAnimationTrack* getVertexTrackByIndex( ushort index )
		{
			fixed( Animation* a = &this )
				return (VertexAnimationTrack*)new List<IntPtr>( GetVertexTracks( a ).Values )[ index ];
		}

		public static SortedDictionary<ushort, IntPtr> GetVertexTracks( Animation* a )
		{
			return NativeHeap.GetState<Tracks>( a ).vertexTracks;
		}

		public static VertexAnimationTrack* CreateVertexTrack( Animation* a, ushort handle, VertexAnimationType type )
		{
			VertexAnimationTrack* t = NativeHeap.New<VertexAnimationTrack>();
			t->track.handle = handle;
			t->track.parent = a;
			t->animationType = type;
			// A handle that is already in use silently replaces the earlier track in this stub
			// (the old one is not deleted), unlike Ogre, whose createVertexTrack throws on a
			// duplicate handle.
			GetVertexTracks( a )[ handle ] = (IntPtr)t;
			return t;
		}

		public static void DestroyVertexTrack( Animation* a, ushort handle )
		{
			IntPtr t;
			if( GetVertexTracks( a ).TryGetValue( handle, out t ) )
			{
				GetVertexTracks( a ).Remove( handle );
				NativeHeap.Delete( (void*)t );
			}
		}
	}

	internal unsafe partial struct AnimationTrack
	{
		public ushort handle;
		public Animation* parent;
	}

	internal unsafe partial struct VertexAnimationTrack
	{
		public AnimationTrack track;
		public VertexAnimationType animationType;
	}

	internal unsafe partial struct KeyFrame
	{
		public float time;
	}

	internal unsafe partial struct VertexPoseKeyFrame
	{
		public KeyFrame keyFrame;

		/// <summary>Pose index -> influence, in the order added.</summary>
		internal class PoseRefs
		{
			public readonly List<KeyValuePair<ushort, float>> list = new List<KeyValuePair<ushort, float>>();
		}
	}

	internal unsafe partial struct Bone
	{
		public sbyte* name;
		public Bone* parent;
		public bool manuallyControlled;
		public Vector3 position;
		public Quaternion orientation;

		public sbyte* getName()
		{
			return name;
		}

		public bool getManuallyControlled()
		{
			return manuallyControlled;
		}

		public void setManuallyControlled( bool value )
		{
			manuallyControlled = value;
		}

		public Bone* getParent()
		{
			return parent;
		}
	}

	internal unsafe partial struct Skeleton
	{
		internal class Bones
		{
			public readonly List<IntPtr> list = new List<IntPtr>();
		}

		/// <summary>
		/// A bone name that is already in use is accepted in this stub, unlike Ogre, whose
		/// createBone throws on a duplicate name.
		/// </summary>
		public static Bone* CreateBone( Skeleton* s, string name, Bone* parent )
		{
			Bone* b = NativeHeap.New<Bone>();
			b->name = NativeHeap.CString( name );
			b->parent = parent;
			b->orientation.w = 1;
			NativeHeap.GetState<Bones>( s ).list.Add( (IntPtr)b );
			return b;
		}

		public ushort getNumBones()
		{
			fixed( Skeleton* s = &this )
				return (ushort)NativeHeap.GetState<Bones>( s ).list.Count;
		}

		public Bone* getBone( ushort index )
		{
			fixed( Skeleton* s = &this )
				return (Bone*)NativeHeap.GetState<Bones>( s ).list[ index ];
		}
	}
}
