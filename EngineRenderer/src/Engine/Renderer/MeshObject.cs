/*
 * Managed wrapper over a native Ogre entity that exposes its mesh, sub-entities, animation states,
 * skeleton, LOD bias and normal normalisation. Sub-object and skeleton wrappers are created on
 * first access and cached, so repeated reads return the same managed objects. AnimationState and
 * SubObject forward every call to their own native pointers and store no values. Disposal runs
 * Destroy on both the explicit path and the finalizer path before handing off to the base class.
 */
#region Using directives

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Engine.MathEx;
using Engine.Utils;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a mesh object that is an instance of a Mesh, and which can be rendered.
	/// </summary>
	public partial class MeshObject : MovableObject
	{
		/// <summary>
		/// Native entity that every unsafe member dereferences.
		/// </summary>
		internal unsafe Ogre.Entity* realObject;
		internal Mesh mesh;

		void ReleaseObject()
		{
			Destroy();
		}

		public Mesh Mesh
		{
			get { return mesh; }
		}

		internal bool animationStatesCreated;
		internal Dictionary<string, AnimationState> animationStates;

		public AnimationState GetAnimationState( string name )
		{
			// Gives null both when there are no states and when the name is not present.
			var states = AnimationStates;
			if( states == null )
				return null;

			AnimationState r = null;
			if( states.TryGetValue( name, out r ) )
				return r;
			return null;
		}

		/// <summary>
		/// Provides information about a sub mesh object.
		/// </summary>
		public class SubObject
		{
			internal unsafe Ogre.SubEntity* realObject;

			public unsafe string MaterialName
			{
				// Returns a fresh managed copy of the native material name on each read.
				get { return new string( realObject->getMaterialName() ); }
				set { realObject->setMaterialName( value ); }
			}

			internal unsafe SubObject( Ogre.SubEntity* realObject )
			{
				this.realObject = realObject;
			}

			internal SubObject()
			{ }
		}

		internal List<SubObject> subObjects;
		internal ReadOnlyCollection<SubObject> subObjectsReadOnly;

		public unsafe ReadOnlyCollection<SubObject> SubObjects
		{
			get
			{
				// Filled once: one wrapper per native sub-entity in index order, so a count of 3
				// yields wrappers for indices 0, 1 and 2.
				if( subObjects == null )
				{
					// Capacity is preset to the native count so the list does not grow while it is
					// being filled.
					subObjects = new List<SubObject>( (int)realObject->getNumSubEntities() );
					for( uint n = 0; n < realObject->getNumSubEntities(); n++ )
					{
						SubObject subObject = new SubObject( realObject->getSubEntity( n ) );
						subObjects.Add( subObject );
					}

					// Callers get a read-only view, so they cannot add or remove entries in the
					// cached list.
					subObjectsReadOnly = new ReadOnlyCollection<SubObject>( subObjects );
				}
				return subObjectsReadOnly;
			}
		}

		/// <summary>
		/// Provides information about a animation state.
		/// </summary>
		public class AnimationState
		{
			internal unsafe Ogre.AnimationState* realObject;

			public unsafe float Length
			{
				get { return realObject->getLength(); }
			}

			public unsafe bool Enable
			{
				get { return realObject->getEnabled(); }
				set { realObject->setEnabled( value ); }
			}

			public unsafe bool Loop
			{
				get { return realObject->getLoop(); }
				set { realObject->setLoop( value ); }
			}

			public unsafe float TimePosition
			{
				get { return realObject->getTimePosition(); }
				set { realObject->setTimePosition( value ); }
			}

			public unsafe float Weight
			{
				get { return realObject->getWeight(); }
				set { realObject->setWeight( value ); }
			}

			/// <summary>
			/// Returns whether or not this animation state will have ended
			/// </summary>
			public unsafe bool HasEnded()
			{
				return realObject->hasEnded();
			}

			/// <summary>
			/// Increments the time position.
			/// </summary>
			public unsafe void AddTime( float time )
			{
				// Moves the time position forward by the given amount.
				realObject->addTime( time );
			}

			internal unsafe AnimationState( Ogre.AnimationState* realObject )
			{
				this.realObject = realObject;
			}
		}

		public unsafe void SetMeshLodBias( float factor )
		{
			// Uses index 0 as the highest detail and 99 as the lowest.
			realObject->setMeshLodBias( factor, 0, 99 );
		}

		public unsafe void SetMeshLodBias( float factor, int maxDetailIndex, int minDetailIndex )
		{
			// The casts to ushort are unchecked, so out-of-range values wrap; for example, -1
			// becomes 65535.
			realObject->setMeshLodBias( factor, (ushort)maxDetailIndex, (ushort)minDetailIndex );
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe int _GetLastRenderedLodIndex()
		{
			// Reads the native field directly, with no accessor call.
			return realObject->mLastRenderedLod;
		}

		internal SkeletonInstance skeleton;
		public unsafe SkeletonInstance Skeleton
		{
			get
			{
				// When the entity has no skeleton, null is returned and the native pointer is
				// checked again on the next read.
				if( skeleton == null )
				{
					var s = realObject->getSkeleton();
					if( s != null )
						skeleton = new SkeletonInstance( s );
				}
				return skeleton;
			}
		}

		public unsafe bool NormalizeNormals
		{
			get { return realObject->getNormaliseNormals(); }
			set { realObject->setNormaliseNormals( value ); }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void _UpdateAnimation()
		{
			realObject->_updateAnimation();
		}

		/// <summary>
		/// Both branches call Destroy first, and the finally block makes sure base disposal still
		/// runs with the same flag if Destroy throws.
		/// </summary>
		protected override void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			if( disposing )
			{
				try
				{
					Destroy();
				}
				finally { base.Dispose( true ); }
			}
			else
			{
				try { Destroy(); }
				finally { base.Dispose( false ); }
			}
		}
	}
}
