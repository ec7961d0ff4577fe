/*
 * Lazily wraps a native mesh's animations and submeshes, caching each wrapper on first read, and
 * tears the mesh down in Cleanup. Cleanup removes the mesh from the manager's loaded table,
 * disposes the shared and submesh vertex and index wrappers, and unloads the native mesh unless
 * the renderer has already shut down. SubMesh getters create their VertexData and IndexData
 * wrappers once native data exists, and Dispose releases them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Engine.Renderer
{
	public unsafe partial class Mesh
	{
		internal Mesh( Ogre.MeshPtr* pRealObjectPtr )
		{
			this.pRealObjectPtr = pRealObjectPtr;
		}

		/// <summary>
		/// The animations of the mesh, read from the native mesh on first use.
		/// </summary>
		public ReadOnlyCollection<Animation> Animations
		{
			get
			{
				if( animations == null )
				{
					animations = new List<Animation>();
					Ogre.Mesh* mesh = Ogre.MeshManager.getSingleton().GetRealObject( pRealObjectPtr );
					for( ushort n = 0; n < mesh->getNumAnimations(); n++ )
						animations.Add( new Animation( mesh->getAnimation( n ) ) );
					// The read-only view wraps the same list, so it is built once and returned on
					// every later read.
					animationsReadOnly = new ReadOnlyCollection<Animation>( animations );
				}
				return animationsReadOnly;
			}
		}

		/// <summary>
		/// Drops the wrappers and unloads the native mesh; safe to call twice.
		/// </summary>
		void Cleanup()
		{
			if( pRealObjectPtr == null )
				return;
			if( Module1.rendererShutdowned )
				Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", "Cleanup" );
			if( MeshManager.Instance != null )
			{
				// Lowercased to match the key that MeshManager.Load stores.
				string name = Name.ToLower();
				Mesh mesh;
				// Another mesh may be stored under this name, so the entry is removed only when it
				// points at this object.
				if( MeshManager.Instance.loadedMeshes.TryGetValue( name, out mesh ) && mesh == this )
					MeshManager.Instance.loadedMeshes.Remove( name );
			}
			if( sharedVertexData != null )
				sharedVertexData.Dispose();
			if( subMeshes != null )
			{
				foreach( SubMesh subMesh in subMeshes )
					subMesh.Dispose();
			}
			// After renderer shutdown the native manager is left alone, and only the managed
			// pointer is cleared.
			if( !Module1.rendererShutdowned )
				Ogre.MeshManager.getSingleton().unload( pRealObjectPtr );
			pRealObjectPtr = null;
		}
	}

	/// <summary>
	/// A part of a mesh with its own material and index data, on shared or own vertex data.
	/// </summary>
	public unsafe class SubMesh : IDisposable
	{
		internal Ogre.SubMesh* realObject;
		internal Mesh parent;
		internal VertexData vertexData;
		internal IndexData indexData;

		internal SubMesh( Ogre.SubMesh* realObject, Mesh parent )
		{
			this.realObject = realObject;
			this.parent = parent;
		}

		public Mesh Parent
		{
			get { return parent; }
		}

		public string MaterialName
		{
			get { return new string( realObject->materialName ); }
			set { realObject->materialName = Ogre.NativeHeap.CString( value ); }
		}

		public bool UseSharedVertices
		{
			get { return realObject->useSharedVertices != 0; }
		}

		public VertexData VertexData
		{
			get
			{
				// Wrapped only once native data exists; until then each read returns null and
				// checks again.
				if( vertexData == null && realObject->vertexData != null )
					vertexData = new VertexData( realObject->vertexData, false );
				return vertexData;
			}
			set
			{
				vertexData = value;
				// The native pointer is redirected too, so wrapper and native submesh stay paired;
				// null clears both.
				realObject->vertexData = value != null ? value.realObject : null;
			}
		}

		public IndexData IndexData
		{
			get
			{
				if( indexData == null && realObject->indexData != null )
					indexData = new IndexData( realObject->indexData, false );
				return indexData;
			}
		}

		public void Dispose()
		{
			if( vertexData != null )
				vertexData.Dispose();
			if( indexData != null )
				indexData.Dispose();
			vertexData = null;
			indexData = null;
			realObject = null;
		}
	}
}
