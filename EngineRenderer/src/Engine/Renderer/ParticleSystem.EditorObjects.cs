/*
 * Editor-facing hooks for the particle system wrapper. The constructor binds a native system and
 * registers it as a movable object. The two create methods add a native emitter or affector,
 * chosen through the manager's type-to-key table, and keep a wrapper for it. The destroy method
 * detaches every wrapper from native memory before it shuts the system down.
 * ParticleSystemManager.Exists asks the native manager whether a template has the name.
 */
using System;

namespace Engine.Renderer
{
	public partial class ParticleSystem
	{
		internal unsafe ParticleSystem( Ogre.ParticleSystem* realObject, string templateName )
		{
			this.realObject = realObject;
			this.templateName = templateName;
			Init( (Ogre.MovableObject*)realObject, MovableTypes.ParticleSystem );
		}

		/// <summary>
		/// Creates a native emitter of the registered type and its wrapper.
		/// </summary>
		[System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
		public unsafe object _EditorCreateEmitter( Type type )
		{
			// The managed type is looked up in the manager's key table; a type never registered
			// there throws KeyNotFoundException before any native emitter is added.
			Ogre.ParticleEmitter* p = ParticleSystem_addEmitter( realObject,
				ParticleSystemManager.Instance.particleEmitterTypesKeyType[ type ] );
			ParticleEmitter emitter = CreateEmitter( p );
			Emitters.Add( emitter );
			return emitter;
		}

		[System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
		public unsafe object _EditorCreateAffector( Type type )
		{
			Ogre.ParticleAffector* p = ParticleSystem_addAffector( realObject,
				ParticleSystemManager.Instance.particleAffectorTypesKeyType[ type ] );
			ParticleAffector affector = CreateAffector( p );
			Affectors.Add( affector );
			return affector;
		}

		/// <summary>
		/// Drops the emitter and affector wrappers and frees the native system.
		/// </summary>
		[System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
		public unsafe void _EditorDestroyTemplateObjects()
		{
			if( emitters != null )
			{
				foreach( ParticleEmitter emitter in emitters )
				{
					// Nulling each wrapper's native pointer leaves wrappers that callers still
					// hold pointing at nothing once the native system is shut down below.
					if( emitter != null )
						emitter.realObject = null;
				}
				emitters = null;
			}
			if( affectors != null )
			{
				foreach( ParticleAffector affector in affectors )
				{
					if( affector != null )
						affector.realObject = null;
				}
				affectors = null;
			}
			if( SceneManager.Instance != null )
				SceneManager.Instance.particleSystems.Remove( this );
			Shutdown( true );
			realObject = null;
		}
	}

	public class PointEmitter : ParticleEmitter
	{
	}

	public class BoxEmitter : AreaEmitter
	{
	}

	public class CylinderEmitter : AreaEmitter
	{
	}

	public class EllipsoidEmitter : AreaEmitter
	{
	}

	public partial class ParticleSystemManager
	{
		/// <summary>
		/// Whether a particle system template has the name.
		/// </summary>
		public unsafe bool Exists( string name )
		{
			return Ogre.OgreNative.ParticleSystemManager_getTemplate( name ) != null;
		}
	}
}
