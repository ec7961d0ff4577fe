// Stands in for the native renderer (Ogre): particle systems and their templates, read from the
// .particle scripts (a template name, then a block with quota, sorting, space and the emitter and
// affector blocks). No particle is simulated.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Engine.FileSystem;

namespace Ogre
{
	internal unsafe partial struct ParticleSystem
	{
		public float speedFactor;
		public uint numParticles;
		public uint quota;
		public bool sorted;
		public bool localSpace;

		internal class Children
		{
			public readonly List<IntPtr> emitters = new List<IntPtr>();
			public readonly List<IntPtr> affectors = new List<IntPtr>();
		}

		static readonly Dictionary<string, IntPtr> templates = new Dictionary<string, IntPtr>();
		static bool scriptsParsed;

		public static Children GetChildren( ParticleSystem* system )
		{
			return NativeHeap.GetState<Children>( system );
		}

		static ParticleSystem* New()
		{
			ParticleSystem* system = NativeHeap.New<ParticleSystem>();
			system->speedFactor = 1;
			system->quota = 10;
			return system;
		}

		/// <summary>A copy of the template with copies of its emitters and affectors.</summary>
		public static ParticleSystem* Clone( ParticleSystem* template )
		{
			ParticleSystem* system = New();
			*system = *template;
			foreach( IntPtr e in GetChildren( template ).emitters )
			{
				ParticleEmitter* copy = ParticleEmitter.New( "" );
				*copy = *(ParticleEmitter*)e;
				GetChildren( system ).emitters.Add( (IntPtr)copy );
			}
			foreach( IntPtr a in GetChildren( template ).affectors )
			{
				ParticleAffector* copy = ParticleAffector.New( "" );
				*copy = *(ParticleAffector*)a;
				GetChildren( system ).affectors.Add( (IntPtr)copy );
			}
			NativeHeap.GetState<MovableState>( system ).children.AddRange( GetChildren( system ).emitters );
			NativeHeap.GetState<MovableState>( system ).children.AddRange( GetChildren( system ).affectors );
			return system;
		}

		/// <summary>The template of that name; the .particle scripts are parsed on the first lookup.</summary>
		public static ParticleSystem* GetTemplate( string name )
		{
			if( !scriptsParsed )
			{
				scriptsParsed = true;
				foreach( string file in VirtualDirectory.GetFiles( "", "*.particle", SearchOption.AllDirectories ) )
					ParseScript( file );
			}
			IntPtr p;
			return name != null && templates.TryGetValue( name, out p ) ? (ParticleSystem*)p : null;
		}

		static void ParseScript( string file )
		{
			ParticleSystem* system = null;
			ParticleEmitter* emitter = null;
			string pending = null;
			int depth = 0;
			foreach( string rawLine in System.Text.Encoding.UTF8.GetString( MeshLoader.ReadResource( file ) ).Split( '\n' ) )
			{
				string line = rawLine.Trim();
				if( line == "" || line.StartsWith( "//" ) )
					continue;
				string[] words = line.Split( new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
				if( line == "{" )
				{
					depth++;
					if( depth == 1 && !templates.ContainsKey( pending ) )
						templates[ pending ] = (IntPtr)( system = New() );
				}
				else if( line == "}" )
				{
					depth--;
					emitter = null;
					if( depth == 0 )
						system = null;
				}
				else if( system != null && depth == 1 && words.Length >= 2 )
				{
					// Only these system words are read, and in an emitter block only duration and
					// repeat_delay. Every other attribute, and every attribute of an affector, is
					// skipped, where Ogre's script parser applies each attribute it knows.
					if( words[ 0 ] == "quota" )
						system->quota = uint.Parse( words[ 1 ] );
					else if( words[ 0 ] == "sorted" )
						system->sorted = words[ 1 ] == "true";
					else if( words[ 0 ] == "local_space" )
						system->localSpace = words[ 1 ] == "true";
					else if( words[ 0 ] == "emitter" )
						emitter = system->addEmitter( words[ 1 ] );
					else if( words[ 0 ] == "affector" )
						system->addAffector( words[ 1 ] );
				}
				else if( emitter != null && depth == 2 && words.Length >= 2 )
				{
					float value = float.Parse( words[ 1 ], CultureInfo.InvariantCulture );
					if( words[ 0 ] == "duration" )
						emitter->minDuration = emitter->maxDuration = value;
					else if( words[ 0 ] == "repeat_delay" )
						emitter->minRepeatDelay = emitter->maxRepeatDelay = value;
				}
				else if( depth == 0 )
					pending = line;
			}
		}

		public static void ClearTemplates()
		{
			foreach( IntPtr template in templates.Values )
			{
				foreach( IntPtr child in GetChildren( (ParticleSystem*)template ).emitters )
					NativeHeap.Delete( (void*)child );
				foreach( IntPtr child in GetChildren( (ParticleSystem*)template ).affectors )
					NativeHeap.Delete( (void*)child );
				NativeHeap.Delete( (void*)template );
			}
			templates.Clear();
			scriptsParsed = false;
		}

		public ParticleEmitter* addEmitter( string type )
		{
			fixed( ParticleSystem* p = &this )
			{
				// Any type name is accepted. Ogre throws when no emitter factory is registered for
				// the type.
				ParticleEmitter* emitter = ParticleEmitter.New( type );
				GetChildren( p ).emitters.Add( (IntPtr)emitter );
				return emitter;
			}
		}

		public ParticleAffector* addAffector( string type )
		{
			fixed( ParticleSystem* p = &this )
			{
				// As with emitters, any type name is accepted, where Ogre throws for a type that
				// has no affector factory.
				ParticleAffector* affector = ParticleAffector.New( type );
				GetChildren( p ).affectors.Add( (IntPtr)affector );
				return affector;
			}
		}
	}
}

namespace Engine.Renderer
{
	partial class ParticleSystem
	{
		static unsafe float ParticleSystem_getSpeedFactor( Ogre.ParticleSystem* p ) { return p->speedFactor; }
		static unsafe void ParticleSystem_setSpeedFactor( Ogre.ParticleSystem* p, float value ) { p->speedFactor = value; }
		static unsafe uint ParticleSystem_getNumParticles( Ogre.ParticleSystem* p ) { return p->numParticles; }
		static unsafe uint ParticleSystem_getParticleQuota( Ogre.ParticleSystem* p ) { return p->quota; }
		static unsafe bool ParticleSystem_getSorted( Ogre.ParticleSystem* p ) { return p->sorted; }
		static unsafe void ParticleSystem_setSorted( Ogre.ParticleSystem* p, bool value ) { p->sorted = value; }
		static unsafe bool ParticleSystem_getLocalSpace( Ogre.ParticleSystem* p ) { return p->localSpace; }
		static unsafe void ParticleSystem_setLocalSpace( Ogre.ParticleSystem* p, bool value ) { p->localSpace = value; }
		static unsafe sbyte* ParticleEmitter_getType( Ogre.ParticleEmitter* e ) { return e->typeName; }
		static unsafe sbyte* ParticleAffector_getType( Ogre.ParticleAffector* a ) { return a->typeName; }

		static unsafe ushort ParticleSystem_getNumEmitters( Ogre.ParticleSystem* p )
		{
			return (ushort)Ogre.ParticleSystem.GetChildren( p ).emitters.Count;
		}

		static unsafe Ogre.ParticleEmitter* ParticleSystem_getEmitter( Ogre.ParticleSystem* p, ushort index )
		{
			return (Ogre.ParticleEmitter*)Ogre.ParticleSystem.GetChildren( p ).emitters[ index ];
		}

		static unsafe ushort ParticleSystem_getNumAffectors( Ogre.ParticleSystem* p )
		{
			return (ushort)Ogre.ParticleSystem.GetChildren( p ).affectors.Count;
		}

		static unsafe Ogre.ParticleAffector* ParticleSystem_getAffector( Ogre.ParticleSystem* p, ushort index )
		{
			return (Ogre.ParticleAffector*)Ogre.ParticleSystem.GetChildren( p ).affectors[ index ];
		}

		static unsafe Ogre.ParticleEmitter* ParticleSystem_addEmitter( Ogre.ParticleSystem* p, string type )
		{
			Ogre.ParticleEmitter* emitter = p->addEmitter( type );
			Ogre.NativeHeap.GetState<Ogre.MovableState>( p ).children.Add( (IntPtr)emitter );
			return emitter;
		}

		static unsafe Ogre.ParticleAffector* ParticleSystem_addAffector( Ogre.ParticleSystem* p, string type )
		{
			Ogre.ParticleAffector* affector = p->addAffector( type );
			Ogre.NativeHeap.GetState<Ogre.MovableState>( p ).children.Add( (IntPtr)affector );
			return affector;
		}

		static unsafe void ParticleSystem_removeEmitter( Ogre.ParticleSystem* p, ushort index )
		{
			IntPtr emitter = Ogre.ParticleSystem.GetChildren( p ).emitters[ index ];
			Ogre.ParticleSystem.GetChildren( p ).emitters.RemoveAt( index );
			Ogre.NativeHeap.GetState<Ogre.MovableState>( p ).children.Remove( emitter );
			Ogre.NativeHeap.Delete( (void*)emitter );
		}

		static unsafe void ParticleSystem_removeAffector( Ogre.ParticleSystem* p, ushort index )
		{
			IntPtr affector = Ogre.ParticleSystem.GetChildren( p ).affectors[ index ];
			Ogre.ParticleSystem.GetChildren( p ).affectors.RemoveAt( index );
			Ogre.NativeHeap.GetState<Ogre.MovableState>( p ).children.Remove( affector );
			Ogre.NativeHeap.Delete( (void*)affector );
		}
	}
}
