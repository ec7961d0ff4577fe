/*
 * Wraps a native particle system. Its emitters and affectors are exposed as managed lists that are
 * built on first access. Each wrapper is made by looking up the native type name in
 * ParticleSystemManager's registry and calling the registered type's parameterless constructor
 * through reflection. The property-grid collection editors add and remove items through the owning
 * system's _Editor methods. Removal relies on a wrapper's position in the managed list equalling
 * the native emitter or affector index. Both Dispose paths destroy child objects before base
 * disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	public partial class ParticleSystem : MovableObject
	{
		internal string templateName;
		internal unsafe Ogre.ParticleSystem* realObject;

		/// <summary>
		/// These lists stay null until Emitters or Affectors is first read. After that they are
		/// never rebuilt, so every later change must keep their order matching the native order.
		/// </summary>
		internal List<ParticleEmitter> emitters;
		internal List<ParticleAffector> affectors;

		internal ParticleSystemRenderer renderer;

		internal float updateTime;

		void DestroyChildObjects()
		{
			_EditorDestroyTemplateObjects();
		}

		[Browsable( false )]
		public string TemplateName
		{
			get { return templateName; }
		}

		[Browsable( false )]
		public unsafe float SpeedFactor
		{
			get { return ParticleSystem_getSpeedFactor( realObject ); }
			set { ParticleSystem_setSpeedFactor( realObject, value ); }
		}

		[Browsable( false )]
		public unsafe int ParticleCount
		{
			get { return ( int )ParticleSystem_getNumParticles( realObject ); }
		}

		/// <summary>
		/// The new-item types offered come from the keys of the manager's type-to-name registry.
		/// Create and delete go through the ParticleSystem being edited, taken from
		/// Context.Instance, so the native system and the managed list change together.
		/// </summary>
		class EmittersCollectionEditor : PropertyGridUtils.ModalDialogCollectionEditor
		{
			public EmittersCollectionEditor()
				: base( typeof( List<ParticleEmitter> ) )
			{
			}

			protected override Type[] CreateNewItemTypes()
			{
				List<Type> list = new List<Type>();

				foreach( Type type in ParticleSystemManager.Instance.particleEmitterTypesKeyType.Keys )
					list.Add( type );

				return list.ToArray();
			}

			protected override object CreateInstance( Type itemType )
			{
				return ( ( ParticleSystem )Context.Instance )._EditorCreateEmitter( itemType );
			}

			protected override void DestroyInstance( object instance )
			{
				ParticleSystem system = ( ParticleSystem )Context.Instance;
				ParticleEmitter emitter = ( ParticleEmitter )instance;
				system._EditorDestroyEmitter( emitter );
			}
		}

		[Category( "General" )]
		[Description( "Particles are created in a particle system by emitters." )]
		[Editor( typeof( EmittersCollectionEditor ), typeof( UITypeEditor ) )]
		[TypeConverter( typeof( CollectionTypeConverter ) )]
		public unsafe List<ParticleEmitter> Emitters
		{
			get
			{
				// The list is built only on the first read. An emitter whose native type is not
				// registered becomes a null entry, but it is still added so that list positions
				// keep matching native indices.
				if( emitters == null )
				{
					emitters = new List<ParticleEmitter>();

					// n is a ushort, matching the index type the native getter and
					// ParticleSystem_removeEmitter take.
					for( ushort n = 0; n < ParticleSystem_getNumEmitters( realObject ); n++ )
					{
						Ogre.ParticleEmitter* realEmitter = ParticleSystem_getEmitter( realObject, n );
						ParticleEmitter emitter = CreateEmitter( realEmitter );
						emitters.Add( emitter );
					}
				}

				return emitters;
			}
		}

		/// <summary>
		/// Works the same way as EmittersCollectionEditor, but for affectors and the affector
		/// registry.
		/// </summary>
		class AffectorsCollectionEditor : PropertyGridUtils.ModalDialogCollectionEditor
		{
			public AffectorsCollectionEditor()
				: base( typeof( List<ParticleAffector> ) )
			{
			}

			protected override Type[] CreateNewItemTypes()
			{
				List<Type> list = new List<Type>();

				foreach( Type type in ParticleSystemManager.Instance.particleAffectorTypesKeyType.Keys )
					list.Add( type );

				return list.ToArray();
			}

			protected override object CreateInstance( Type itemType )
			{
				return ( ( ParticleSystem )Context.Instance )._EditorCreateAffector( itemType );
			}

			protected override void DestroyInstance( object instance )
			{
				ParticleSystem system = ( ParticleSystem )Context.Instance;
				ParticleAffector affector = ( ParticleAffector )instance;
				system._EditorDestroyAffector( affector );
			}
		}

		[Category( "General" )]
		[Description( "Particles are modified over time in a particle system by affectors." )]
		[Editor( typeof( AffectorsCollectionEditor ), typeof( UITypeEditor ) )]
		[TypeConverter( typeof( CollectionTypeConverter ) )]
		public unsafe List<ParticleAffector> Affectors
		{
			get
			{
				// As with emitters, this is built once and keeps null entries for unregistered
				// native types, so positions stay aligned with native affector indices.
				if( affectors == null )
				{
					affectors = new List<ParticleAffector>();

					for( ushort n = 0; n < ParticleSystem_getNumAffectors( realObject ); n++ )
					{
						Ogre.ParticleAffector* realAffector = ParticleSystem_getAffector( realObject, n );
						ParticleAffector affector = CreateAffector( realAffector );
						affectors.Add( affector );
					}
				}

				return affectors;
			}
		}

		[Description( "The maximum number of particles this system is allowed to have active at once." )]
		[DefaultValue( 100 )]
		[Category( "General" )]
		public unsafe int Quota
		{
			// Read-only here. The native quota is cast to int.
			get { return ( int )ParticleSystem_getParticleQuota( realObject ); }
		}

		[Category( "Special" )]
		[Description( "Whether or not particles are sorted according to the camera." )]
		[DefaultValue( false )]
		public unsafe bool Sorted
		{
			get { return ParticleSystem_getSorted( realObject ); }
			set { ParticleSystem_setSorted( realObject, value ); }
		}

		[Category( "Special" )]
		[Description( "Whether particles remain relative to the node the particle system is attached to." )]
		[DefaultValue( false )]
		public unsafe bool LocalSpace
		{
			get { return ParticleSystem_getLocalSpace( realObject ); }
			set { ParticleSystem_setLocalSpace( realObject, value ); }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void _EditorDestroyEmitter( ParticleEmitter emitter )
		{
			// Calling this on an emitter that is already detached (realObject null) or not in this
			// system's list does nothing. Otherwise the native emitter and the managed entry at
			// the same index are removed. For example, with [A, B, C], destroying B removes native
			// index 1 and leaves [A, C]. Clearing realObject at the end makes a second call a
			// no-op.
			if( emitter.realObject != null )
			{
				int index = Emitters.IndexOf( emitter );
				if( index != -1 )
				{
					// The native removal happens before RemoveAt, while index is still the
					// position of this emitter in both lists.
					ParticleSystem_removeEmitter( realObject, ( ushort )index );
					Emitters.RemoveAt( index );

					emitter.realObject = null;
				}
			}
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void _EditorDestroyAffector( ParticleAffector affector )
		{
			if( affector.realObject != null )
			{
				int index = Affectors.IndexOf( affector );
				if( index != -1 )
				{
					ParticleSystem_removeAffector( realObject, ( ushort )index );
					// The field can be used directly because the Affectors getter above has
					// already built it.
					affectors.RemoveAt( index );

					affector.realObject = null;
				}
			}
		}

		/// <summary>
		/// True when any emitter reports always-emitted; false with no emitters. Entries of
		/// unregistered types are null and skipped.
		/// </summary>
		public bool IsAlwaysEmitted()
		{
			// Reading Emitters here builds the wrapper list if it has not been built yet.
			foreach( ParticleEmitter particleEmitter in Emitters )
				if( particleEmitter != null && particleEmitter.IsAlwaysEmitted() )
					return true;
			return false;
		}

		internal unsafe ParticleEmitter CreateEmitter( Ogre.ParticleEmitter* realEmitter )
		{
			// The native type name is the key into the manager's name-to-type registry. An unknown
			// name is logged through Log.Fatal, and the method returns null.
			string keyString = new string( ParticleEmitter_getType( realEmitter ) );
			Type type = null;
			if( !ParticleSystemManager.Instance.particleEmitterTypesKeyString.TryGetValue( keyString, out type ) )
			{
				string typeName = new string( ParticleEmitter_getType( realEmitter ) );
				Log.Fatal( string.Format( "Unknown emitter type \"{0}\"", typeName ) );
				return null;
			}

			// The constructor lookup finds a parameterless constructor, public or not. A
			// registered type without one makes GetConstructor return null, and the Invoke call
			// then throws a NullReferenceException.
			ParticleEmitter emitter = ( ParticleEmitter )type.GetConstructor( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null ).Invoke( null );
			emitter.particleSystem = this;
			emitter.realObject = realEmitter;
			return emitter;
		}

		internal unsafe ParticleAffector CreateAffector( Ogre.ParticleAffector* realAffector )
		{
			string keyString = new string( ParticleAffector_getType( realAffector ) );
			Type type = null;
			if( !ParticleSystemManager.Instance.particleAffectorTypesKeyString.TryGetValue( keyString, out type ) )
			{
				string typeName = new string( ParticleAffector_getType( realAffector ) );
				Log.Fatal( string.Format( "Unknown affector type \"{0}\"", typeName ) );
				return null;
			}

			ParticleAffector affector = ( ParticleAffector )type.GetConstructor( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null ).Invoke( null );
			affector.particleSystem = this;
			affector.realObject = realAffector;
			return affector;
		}

		/// <summary>
		/// Both branches run DestroyChildObjects first. The finally block makes sure base.Dispose
		/// runs with the same flag even if destroying the child objects throws.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				try
				{
					DestroyChildObjects();
				}
				finally
				{
					base.Dispose( true );
				}
			}
			else
			{
				try
				{
					DestroyChildObjects();
				}
				finally
				{
					base.Dispose( false );
				}
			}
		}
	}
}
