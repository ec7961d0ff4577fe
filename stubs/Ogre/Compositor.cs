// Stands in for the native renderer (Ogre): compositors (those of the .compositor scripts), their
// techniques and instances, and the listener list of an instance.
using System;
using System.Collections.Generic;
using System.IO;
using Engine.FileSystem;

namespace Ogre
{
	internal unsafe partial struct Compositor
	{
		/// <summary>
		/// Compositors are built from the .compositor scripts on the first lookup, each with one
		/// empty technique per technique block. Instances point at a technique and keep listener
		/// addresses in managed state.
		/// </summary>
		public sbyte* name;

		internal class Techniques
		{
			public readonly List<IntPtr> list = new List<IntPtr>();
		}

		public static Compositor* New( string name, int techniqueCount )
		{
			Compositor* c = NativeHeap.New<Compositor>();
			c->name = NativeHeap.CString( name );
			for( int n = 0; n < techniqueCount; n++ )
			{
				CompositionTechnique* t = NativeHeap.New<CompositionTechnique>();
				t->parent = c;
				NativeHeap.GetState<Techniques>( c ).list.Add( (IntPtr)t );
			}
			return c;
		}

		public sbyte* getName()
		{
			return name;
		}

		public ushort getNumTechniques()
		{
			fixed( Compositor* c = &this )
				return (ushort)NativeHeap.GetState<Techniques>( c ).list.Count;
		}

		public CompositionTechnique* getTechnique( ushort index )
		{
			fixed( Compositor* c = &this )
				return (CompositionTechnique*)NativeHeap.GetState<Techniques>( c ).list[ index ];
		}
	}

	/// <summary>The compositors of the .compositor scripts, each with the techniques that its script gives.</summary>
	internal static unsafe class CompositorManager
	{
		static readonly Dictionary<string, IntPtr> compositors = new Dictionary<string, IntPtr>();
		static bool scriptsParsed;

		/// <summary>All compositors.</summary>
		public static List<IntPtr> getCompositors()
		{
			ParseScripts();
			return new List<IntPtr>( compositors.Values );
		}

		public static Compositor* getByName( string name )
		{
			ParseScripts();
			IntPtr p;
			return compositors.TryGetValue( name, out p ) ? (Compositor*)p : null;
		}

		/// <summary>The scripts are parsed on the first lookup.</summary>
		static void ParseScripts()
		{
			if( scriptsParsed )
				return;
			scriptsParsed = true;
			foreach( string file in VirtualDirectory.GetFiles( "", "*.compositor", SearchOption.AllDirectories ) )
				ParseScript( file );
		}

		/// <summary>Counts the technique blocks of each compositor block, by the nesting of the braces.</summary>
		static void ParseScript( string file )
		{
			string name = null, pending = null;
			int depth = 0, techniques = 0;
			foreach( string rawLine in System.Text.Encoding.UTF8.GetString( MeshLoader.ReadResource( file ) ).Split( '\n' ) )
			{
				string line = rawLine.Trim();
				string[] words = line.Split( new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
				if( line == "{" )
				{
					depth++;
					// Only technique blocks directly inside a compositor are counted, and the rest
					// of each script is skipped, whereas Ogre builds targets and passes too.
					if( pending == "technique" && name != null && depth == 2 )
						techniques++;
				}
				else if( line == "}" )
				{
					depth--;
					if( depth == 0 && name != null )
					{
						compositors[ name ] = (IntPtr)Compositor.New( name, techniques );
						name = null;
					}
				}
				else if( words.Length != 0 )
				{
					pending = words[ 0 ];
					if( words[ 0 ] == "compositor" && depth == 0 && words.Length >= 2 && !compositors.ContainsKey( words[ 1 ] ) )
					{
						name = words[ 1 ];
						techniques = 0;
					}
				}
			}
		}

		public static void Clear()
		{
			foreach( IntPtr compositor in compositors.Values )
			{
				foreach( IntPtr technique in NativeHeap.GetState<Compositor.Techniques>( (void*)compositor ).list )
					NativeHeap.Delete( (void*)technique );
				NativeHeap.Delete( (void*)compositor );
			}
			compositors.Clear();
			scriptsParsed = false;
		}
	}

	internal unsafe partial struct CompositionTechnique
	{
		public Compositor* parent;
	}

	internal unsafe partial struct CompositorInstance
	{
		public CompositionTechnique* technique;

		internal unsafe partial struct Listener
		{
		}

		internal class Listeners
		{
			public readonly List<IntPtr> list = new List<IntPtr>();
		}

		/// <summary>An instance of the compositor's first technique.</summary>
		public static CompositorInstance* New( Compositor* compositor )
		{
			CompositorInstance* i = NativeHeap.New<CompositorInstance>();
			if( compositor != null && compositor->getNumTechniques() != 0 )
				i->technique = compositor->getTechnique( 0 );
			return i;
		}
	}

	internal static unsafe class CompositorInstanceMethods
	{
		public static CompositionTechnique* getTechnique( CompositorInstance* instance )
		{
			return instance->technique;
		}

		public static void addListener( CompositorInstance* instance, CompositorInstance.Listener* listener )
		{
			// The list is only kept here, whereas Ogre calls each listener as the instance sets up
			// and renders its materials.
			NativeHeap.GetState<CompositorInstance.Listeners>( instance ).list.Add( (IntPtr)listener );
		}

		public static void removeListener( CompositorInstance* instance, CompositorInstance.Listener* listener )
		{
			NativeHeap.GetState<CompositorInstance.Listeners>( instance ).list.Remove( (IntPtr)listener );
		}
	}
}

/// <summary>The native listener that forwards compositor events to a CompositorInstance through a GCHandle.</summary>
internal unsafe partial struct WrapperCompositorInstanceListener
{
	public void* owner;
}
