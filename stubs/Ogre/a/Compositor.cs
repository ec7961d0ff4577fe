// Stands in for the native renderer (Ogre): compositors, their techniques and instances, and the
// listener list of an instance.
using System;
using System.Collections.Generic;

namespace Ogre
{
	internal unsafe partial struct Compositor
	{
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
