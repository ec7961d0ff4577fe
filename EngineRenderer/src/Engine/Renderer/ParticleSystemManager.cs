/*
 * Singleton registry that maps native emitter and affector type names to managed wrapper types in
 * both directions. ParticleSystem uses the name-to-type maps to wrap native objects. The
 * collection editors use the type-to-name keys to list the types that can be created. Init must
 * run before Instance is used, because the dictionaries are created in InitInternal. The manager
 * also generates unique names and reads the first meaningful line of a template file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using Engine.FileSystem;

namespace Engine.Renderer
{
	public partial class ParticleSystemManager
	{
		/// <summary>
		/// This stays null until Init runs and is set back to null by Shutdown.
		/// </summary>
		internal static ParticleSystemManager instance;

		/// <summary>
		/// The dictionaries come in inverse pairs. Every registration adds to both, so a name maps
		/// to a type exactly when that type maps back to the name.
		/// </summary>
		internal Dictionary<string, Type> particleEmitterTypesKeyString;
		internal Dictionary<Type, string> particleEmitterTypesKeyType;
		internal Dictionary<string, Type> particleAffectorTypesKeyString;
		internal Dictionary<Type, string> particleAffectorTypesKeyType;

		///////////////////////////////////////////

		public static ParticleSystemManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Returns the live registry dictionary, not a copy.
		/// </summary>
		public Dictionary<string, Type> PropertyEmitterTypes
		{
			get { return particleEmitterTypesKeyString; }
		}

		public Dictionary<string, Type> PropertyAffectorTypes
		{
			get { return particleAffectorTypesKeyString; }
		}

		///////////////////////////////////////////

		public string GetUniqueName( string prefix )
		{
			// Tries prefix followed by 0, 1, 2 and so on, and returns the first name Exists
			// rejects. For example, "Smoke" with Smoke0 and Smoke1 taken returns "Smoke2".
			int counter = 0;
			string name = prefix + counter.ToString();
			if( Exists( name ) )
			{
				while( true )
				{
					counter++;
					name = prefix + counter.ToString();
					if( !Exists( name ) )
						break;
				}
			}
			return name;
		}

		public string ReadTemplateNameFromFile( string path )
		{
			// A missing file gives an empty string without logging anything.
			if( !VirtualFile.Exists( path ) )
				return "";

			string line = "";

			// A read error is logged as a warning, and the method returns whatever line held at
			// that point.
			try
			{
				Stream stream = VirtualFile.Open( path );
				StreamReader reader = new StreamReader( stream );

				// Empty and comment lines are skipped up to the end of the stream; a file that ends
				// in a comment has no template name.
				while( !reader.EndOfStream && ( line == "" || ( line.Trim().Length >= 2 && line.Trim().Substring( 0, 2 ) == "//" ) ) )
					line = reader.ReadLine();
				// The result is not trimmed. A file holding "// header" then "  Smoke" returns "
				// Smoke". A whitespace-only line ends the loop and is returned as it is.
				if( line.Trim().Length >= 2 && line.Trim().Substring( 0, 2 ) == "//" )
					line = "";

				reader.Close();
				stream.Close();
			}
			catch( Exception e )
			{
				Log.Warning( e.Message );
			}

			return line;
		}

		///////////////////////////////////////////

		internal ParticleSystemManager()
		{
		}

		internal static void Init()
		{
			// Init may run only once until Shutdown. The instance is assigned before InitInternal
			// runs.
			Trace.Assert( instance == null );
			instance = new ParticleSystemManager();
			instance.InitInternal();
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.ShutdownInternal();
				instance = null;
			}
		}

		/// <summary>
		/// Registers the built-in types. The string names must equal the native type names that
		/// CreateEmitter and CreateAffector look up, which is why some differ from the class names,
		/// such as "Scaler" and "Rotator".
		/// </summary>
		internal void InitInternal()
		{
			particleEmitterTypesKeyString = new Dictionary<string, Type>();
			particleEmitterTypesKeyType = new Dictionary<Type, string>();
			particleAffectorTypesKeyString = new Dictionary<string, Type>();
			particleAffectorTypesKeyType = new Dictionary<Type, string>();

			{
				Type type = typeof( PointEmitter );
				string name = "Point";
				particleEmitterTypesKeyString.Add( name, type );
				particleEmitterTypesKeyType.Add( type, name );
			}
			{
				Type type = typeof( BoxEmitter );
				string name = "Box";
				particleEmitterTypesKeyString.Add( name, type );
				particleEmitterTypesKeyType.Add( type, name );
			}
			{
				Type type = typeof( CylinderEmitter );
				string name = "Cylinder";
				particleEmitterTypesKeyString.Add( name, type );
				particleEmitterTypesKeyType.Add( type, name );
			}
			{
				Type type = typeof( RingEmitter );
				string name = "Ring";
				particleEmitterTypesKeyString.Add( name, type );
				particleEmitterTypesKeyType.Add( type, name );
			}
			{
				Type type = typeof( EllipsoidEmitter );
				string name = "Ellipsoid";
				particleEmitterTypesKeyString.Add( name, type );
				particleEmitterTypesKeyType.Add( type, name );
			}
			{
				Type type = typeof( HollowEllipsoidEmitter );
				string name = "HollowEllipsoid";
				particleEmitterTypesKeyString.Add( name, type );
				particleEmitterTypesKeyType.Add( type, name );
			}

			///////////////////////////////////////////

			{
				Type type = typeof( LinearForceAffector );
				string name = "LinearForce";
				particleAffectorTypesKeyString.Add( name, type );
				particleAffectorTypesKeyType.Add( type, name );
			}
			{
				Type type = typeof( ColourFaderAffector );
				string name = "ColourFader";
				particleAffectorTypesKeyString.Add( name, type );
				particleAffectorTypesKeyType.Add( type, name );
			}
			{
				Type type = typeof( ColourFaderAffector2 );
				string name = "ColourFader2";
				particleAffectorTypesKeyString.Add( name, type );
				particleAffectorTypesKeyType.Add( type, name );
			}
			{
				Type type = typeof( ColourInterpolatorAffector );
				string name = "ColourInterpolator";
				particleAffectorTypesKeyString.Add( name, type );
				particleAffectorTypesKeyType.Add( type, name );
			}
			{
				Type type = typeof( ScaleAffector );
				string name = "Scaler";
				particleAffectorTypesKeyString.Add( name, type );
				particleAffectorTypesKeyType.Add( type, name );
			}
			{
				Type type = typeof( RotationAffector );
				string name = "Rotator";
				particleAffectorTypesKeyString.Add( name, type );
				particleAffectorTypesKeyType.Add( type, name );
			}
			{
				Type type = typeof( DirectionRandomiserAffector );
				string name = "DirectionRandomiser";
				particleAffectorTypesKeyString.Add( name, type );
				particleAffectorTypesKeyType.Add( type, name );
			}
			{
				Type type = typeof( DeflectorPlaneAffector );
				string name = "DeflectorPlane";
				particleAffectorTypesKeyString.Add( name, type );
				particleAffectorTypesKeyType.Add( type, name );
			}
		}

		internal void ShutdownInternal()
		{
		}

		/// <summary>
		/// An emitter name or type that is already registered makes Dictionary.Add throw
		/// ArgumentException. RegisterParticleAffectorType behaves the same way.
		/// </summary>
		internal void RegisterParticleEmitterType( string typeName, Type type )
		{
			particleEmitterTypesKeyString.Add( typeName, type );
			particleEmitterTypesKeyType.Add( type, typeName );
		}

		internal void RegisterParticleAffectorType( string typeName, Type type )
		{
			particleAffectorTypesKeyString.Add( typeName, type );
			particleAffectorTypesKeyType.Add( type, typeName );
		}
	}
}
