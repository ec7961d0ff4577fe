#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel.Design;
using System.ComponentModel;
using Engine.MathEx;
using Engine.FileSystem;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Provides main functions for managing meshes.
	/// </summary>
	public partial class MeshManager
	{
		/// <summary>
		/// Tries prefix+"0", prefix+"1" and so on, and returns the first name Exists reports as
		/// free, e.g. "Box0" and "Box1" taken gives "Box2". An empty or null prefix yields a bare
		/// number.
		/// </summary>
		public string GetUniqueName( string prefix )
		{
			int number = 0;
			while( Exists( prefix + number.ToString() ) )
				number++;
			return prefix + number.ToString();
		}

		internal readonly Dictionary<string, Mesh> loadedMeshes = new Dictionary<string, Mesh>();
		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _DisposeIfLoaded( string name )
		{
			Mesh mesh = null;
			if( !string.IsNullOrEmpty( name ) )
			{
				// Keys in loadedMeshes are looked up in lower case, so the name is lowered before
				// the lookup. Null or empty names do nothing.
				name = name.ToLower();
				if( loadedMeshes.TryGetValue( name, out mesh ) )
					mesh.Dispose();
			}
		}

		internal readonly Dictionary<string, Mesh> createdMeshes = new Dictionary<string, Mesh>();

		/// <summary>
		/// Constructor.
		/// </summary>
		internal MeshManager()
		{
		}

		/// <summary>
		/// Gets the instance of this class.
		/// </summary>
		public static MeshManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Initializes the <see cref="Engine.Renderer.MeshManager"/> manager.
		/// </summary>
		internal static void Init()
		{
			// Init may run only once before Shutdown; a second call trips the assertion.
			Trace.Assert( instance == null );
			instance = new MeshManager();
		}

		/// <summary>
		/// Disposes the <see cref="Engine.Renderer.MeshManager"/> manager.
		/// </summary>
		internal static void Shutdown()
		{
			// Shutdown is safe to call when Init never ran or Shutdown already ran.
			if( instance != null )
			{
				instance.ShutdownInternal();
				// Cleared after ShutdownInternal so Instance returns null once shutdown is done.
				instance = null;
			}
		}

		internal static MeshManager instance;

		internal void InitInternal()
		{
		}
	}
}
