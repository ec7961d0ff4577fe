// Stands in for the native renderer (Ogre): the Module1 natives of animations, key frames and
// billboards and the std copy helpers, working on the stand-in's blocks.
using System;
using System.Collections.Generic;

internal unsafe partial class Module1
{
	/// <summary>Set when the renderer has shut down; every "Dispose after Shutdown" check reads it.</summary>
	internal static bool rendererShutdowned;

	internal static void CopyNativeRefA( std.NativeRefA* destination, std.NativeRefA* source ) { *destination = *source; }
	internal static void CopyNativeRefB( std.NativeRefB* destination, std.NativeRefB* source ) { *destination = *source; }
	internal static void CopyNativeRefC( std.NativeRefC* destination, std.NativeRefC* source ) { *destination = *source; }
	internal static void CopyNativeRefD( std.NativeRefD* destination, std.NativeRefD* source ) { *destination = *source; }
	internal static void CopyNativeRefE( std.NativeRefE* destination, std.NativeRefE* source ) { *destination = *source; }
	internal static void CopyNativeRefF( std.NativeRefF* destination, std.NativeRefF* source ) { *destination = *source; }
	internal static void CopyNativeRefG( std.NativeRefG* destination, std.NativeRefG* source ) { *destination = *source; }
	internal static void CopyNativeRefH( std.NativeRefH* destination, std.NativeRefH* source ) { *destination = *source; }

	//Animation

	internal static int GetVertexAnimationType( Ogre.VertexAnimationTrack* track )
	{
		return (int)track->animationType;
	}

	internal static std.NativeString* GetAnimationName( Ogre.Animation* animation )
	{
		return Ogre.NativeHeap.NativeString( Ogre.NativeHeap.ToNet( animation->name ) );
	}

	internal static sbyte* GetCString( std.NativeString* str )
	{
		return str->c_str();
	}

	internal static float GetAnimationLength( Ogre.Animation* animation )
	{
		return animation->length;
	}

	internal static Ogre.VertexAnimationTrack* CreateNativeVertexTrack( Ogre.Animation* animation, ushort handle,
		Ogre.VertexAnimationType type )
	{
		return Ogre.Animation.CreateVertexTrack( animation, handle, type );
	}

	internal static void DestroyNativeVertexTrack( Ogre.Animation* animation, ushort handle )
	{
		Ogre.Animation.DestroyVertexTrack( animation, handle );
	}

	internal static int GetAnimationTrackHandle( Ogre.AnimationTrack* track )
	{
		return track->handle;
	}

	//KeyFrame

	internal static float GetKeyFrameTime( Ogre.KeyFrame* keyFrame )
	{
		return keyFrame->time;
	}

	static List<KeyValuePair<ushort, float>> GetPoseRefs( Ogre.VertexPoseKeyFrame* keyFrame )
	{
		return Ogre.NativeHeap.GetState<Ogre.VertexPoseKeyFrame.PoseRefs>( keyFrame ).list;
	}

	internal static void AddNativePoseReference( Ogre.VertexPoseKeyFrame* keyFrame, ushort poseIndex, float influence )
	{
		GetPoseRefs( keyFrame ).Add( new KeyValuePair<ushort, float>( poseIndex, influence ) );
	}

	internal static void UpdateNativePoseReference( Ogre.VertexPoseKeyFrame* keyFrame, ushort poseIndex, float influence )
	{
		List<KeyValuePair<ushort, float>> list = GetPoseRefs( keyFrame );
		int index = list.FindIndex( r => r.Key == poseIndex );
		if( index == -1 )
			list.Add( new KeyValuePair<ushort, float>( poseIndex, influence ) );
		else
			list[ index ] = new KeyValuePair<ushort, float>( poseIndex, influence );
	}

	internal static void RemoveNativePoseReference( Ogre.VertexPoseKeyFrame* keyFrame, ushort poseIndex )
	{
		// Every reference with this pose index is dropped. Ogre's VertexPoseKeyFrame removes only
		// the first one it finds, so the two differ once AddNativePoseReference has added the same
		// pose twice.
		GetPoseRefs( keyFrame ).RemoveAll( r => r.Key == poseIndex );
	}

	internal static void RemoveAllNativePoseReferences( Ogre.VertexPoseKeyFrame* keyFrame )
	{
		GetPoseRefs( keyFrame ).Clear();
	}

	//Billboard

	internal static Ogre.Radian* GetBillboardRotation( Ogre.Billboard* billboard )
	{
		return &billboard->rotation;
	}

	internal static float GetRadianValue( Ogre.Radian* radian )
	{
		return radian->value;
	}

	internal static Ogre.Vector3* GetBillboardPosition( Ogre.Billboard* billboard )
	{
		return &billboard->position;
	}

	/// <summary>
	/// Only the billboard's own fields change here. Ogre's Billboard also tells its parent set that
	/// one of its billboards was resized.
	/// </summary>
	internal static void SetBillboardDimensions( Ogre.Billboard* billboard, float width, float height )
	{
		billboard->ownDimensions = true;
		billboard->width = width;
		billboard->height = height;
	}

	internal static void ResetBillboardDimensions( Ogre.Billboard* billboard )
	{
		billboard->ownDimensions = false;
	}

	internal static bool HasBillboardOwnDimensions( Ogre.Billboard* billboard )
	{
		return billboard->ownDimensions;
	}

	internal static float GetBillboardOwnWidth( Ogre.Billboard* billboard )
	{
		return billboard->width;
	}

	internal static float GetBillboardOwnHeight( Ogre.Billboard* billboard )
	{
		return billboard->height;
	}

	internal static Ogre.ColourValue* GetBillboardColour( Ogre.Billboard* billboard )
	{
		return &billboard->colour;
	}

	internal static ushort GetBillboardTexcoordIndex( Ogre.Billboard* billboard )
	{
		return billboard->texcoordIndex;
	}

	internal static void SetBillboardTexcoordIndex( Ogre.Billboard* billboard, ushort index )
	{
		billboard->texcoordIndex = index;
		billboard->useTexcoordRect = false;
	}

	internal static Ogre.NativeRect* GetBillboardTexcoordRect( Ogre.Billboard* billboard )
	{
		return &billboard->texcoordRect;
	}

	internal static bool IsBillboardUseTexcoordRect( Ogre.Billboard* billboard )
	{
		return billboard->useTexcoordRect;
	}
}
