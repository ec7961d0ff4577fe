/*
 * Builds a mesh object around a native entity and registers it as a movable object, then fills a
 * name-keyed dictionary of animation states on first read. Destroy shuts the movable object down,
 * freeing the native entity, before clearing the pointer.
 */
using System;
using System.Collections.Generic;

namespace Engine.Renderer
{
	public partial class MeshObject
	{
		internal unsafe MeshObject( Ogre.Entity* realObject, Mesh mesh )
		{
			this.realObject = realObject;
			this.mesh = mesh;
			Init( (Ogre.MovableObject*)realObject, MovableTypes.MeshObject );
		}

		unsafe void Destroy()
		{
			Shutdown( true );
			realObject = null;
		}

		/// <summary>
		/// The animation states of the mesh and its skeleton, by name; null when it has none.
		/// </summary>
		public unsafe Dictionary<string, AnimationState> AnimationStates
		{
			get
			{
				if( !animationStatesCreated )
				{
					// The flag is set before the count check, so a mesh with no states is not
					// queried again and keeps returning null.
					animationStatesCreated = true;
					int count = realObject->getNumAnimationStates();
					if( count != 0 )
					{
						animationStates = new Dictionary<string, AnimationState>();
						for( int n = 0; n < count; n++ )
						{
							Ogre.AnimationState* state = realObject->getAnimationState( n );
							// Dictionary.Add throws if two states share a name.
							animationStates.Add( new string( state->getAnimationName() ), new AnimationState( state ) );
						}
					}
				}
				return animationStates;
			}
		}

		public unsafe void SetMaterialName( string name )
		{
			foreach( SubObject subObject in SubObjects )
				subObject.MaterialName = name;
		}
	}
}
