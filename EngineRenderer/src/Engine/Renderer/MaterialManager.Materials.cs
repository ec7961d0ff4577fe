/*
 * Creates the one manager and caches material wrappers by name, so repeated lookups of a native
 * material return the same wrapper until shutdown disposes them all.
 */
using System;
using System.Diagnostics;

namespace Engine.Renderer
{
	public partial class MaterialManager
	{
		internal static void Init()
		{
			// Init may run only once; a second call fails this assertion.
			Trace.Assert( instance == null );
			instance = new MaterialManager();
		}

		internal void ShutdownInternal()
		{
			foreach( Material material in materials.Values )
				material.Dispose();
			materials.Clear();
		}

		/// <summary>
		/// The material with this name, or null when none exists.
		/// </summary>
		public unsafe Material GetByName( string name )
		{
			Material material;
			if( materials.TryGetValue( name, out material ) )
				return material;
			// On a cache miss the native lookup runs, and a null result is not cached, so a later
			// call asks again.
			Ogre.Material* realMaterial = GetUnmanagedInstance()->getByName( name );
			if( realMaterial == null )
				return null;
			material = new Material( realMaterial );
			materials.Add( name, material );
			return material;
		}

		public unsafe void SetDefaultTextureFiltering( TextureFilterOptions options )
		{
			GetUnmanagedInstance()->defaultTextureFiltering = (int)options;
		}
	}
}
