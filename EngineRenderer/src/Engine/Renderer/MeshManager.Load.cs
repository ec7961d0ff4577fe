using System;
using System.Collections.Generic;

namespace Engine.Renderer
{
	public partial class MeshManager
	{
		/// <summary>
		/// Loads a mesh file once; later calls with the same name (any case) return the same mesh.
		/// Returns null when the file is missing or invalid.
		/// </summary>
		public unsafe Mesh Load( string name )
		{
			string key = name.ToLower();
			Mesh mesh;
			if( loadedMeshes.TryGetValue( key, out mesh ) )
				return mesh;
			Ogre.MeshPtr* ptr = Ogre.MeshManager.getSingleton().load( name );
			if( ptr == null )
				return null;
			mesh = new Mesh( ptr );
			mesh.loaded = true;
			loadedMeshes.Add( key, mesh );
			return mesh;
		}

		public unsafe bool Exists( string name )
		{
			return loadedMeshes.ContainsKey( name.ToLower() ) || Ogre.MeshManager.getSingleton().getByName( name ) != null;
		}

		internal void ShutdownInternal()
		{
			foreach( Mesh mesh in new List<Mesh>( loadedMeshes.Values ) )
				mesh.Dispose();
			loadedMeshes.Clear();
			foreach( Mesh mesh in createdMeshes.Values )
				mesh.Dispose();
			createdMeshes.Clear();
		}
	}
}
