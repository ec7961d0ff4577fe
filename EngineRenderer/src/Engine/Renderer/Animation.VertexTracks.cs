using System.Collections.Generic;

namespace Engine.Renderer
{
	public partial class VertexAnimationTrack
	{
		internal unsafe VertexAnimationTrack( Ogre.VertexAnimationTrack* realObject )
			: base( (Ogre.AnimationTrack*)realObject )
		{
			this.realObject = realObject;
		}
	}

	public partial class Animation
	{
		/// <summary>
		/// Brings the cache in line with the native tracks (key = handle): wrappers of tracks that
		/// still exist are kept, new ones are wrapped, vanished ones are dropped.
		/// </summary>
		unsafe void UpdateVertexTracks()
		{
			Dictionary<int, VertexAnimationTrack> tracks = new Dictionary<int, VertexAnimationTrack>();
			for( ushort n = 0; n < realObject->getNumVertexTracks(); n++ )
			{
				Ogre.VertexAnimationTrack* p = realObject->getVertexTrackByIndex( n );
				VertexAnimationTrack track;
				int handle = Module1.GetAnimationTrackHandle( (Ogre.AnimationTrack*)p );
				if( vertexTracks == null || !vertexTracks.TryGetValue( handle, out track ) || track.realObject != p )
					track = new VertexAnimationTrack( p );
				tracks.Add( handle, track );
			}
			vertexTracks = tracks;
		}
	}
}
