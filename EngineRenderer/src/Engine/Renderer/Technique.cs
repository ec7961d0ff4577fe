/*
 * Wraps a native Ogre technique and keeps a lazily built list of Pass wrappers whose order matches
 * the native pass indices. Every pass operation calls GeneratePassesList first, then changes the
 * managed list and the native object at the same index so the two stay aligned. Disposal releases
 * the cached Pass wrappers and clears the pointer without any native delete call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;

using Ogre;

namespace Engine.Renderer
{
	public partial class Technique : IDisposable
	{
		unsafe internal Ogre.Technique* realObject;

		internal List<Pass> passes;
		internal System.Collections.ObjectModel.ReadOnlyCollection<Pass> passesReadOnly;

		internal List<IntPtr> complexLightPassRenderingRemainingLights;
		internal bool complexLightPassRenderingAmbientPassRendered;

		public unsafe string Name
		{
			get { return new string( Technique_getName( realObject ) ); }
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<Pass> Passes
		{
			get
			{
				// Builds the wrappers on first access; later calls return the same cached
				// collection.
				GeneratePassesList();
				return passesReadOnly;
			}
		}

		public unsafe Pass CreatePass()
		{
			GeneratePassesList();

			var pass = new Pass( Technique_createPass( realObject ), this );
			passes.Add( pass );
			return pass;
		}

		public void RemovePass( Pass pass )
		{
			GeneratePassesList();
			// A pass not in this technique gives -1, so the indexer in RemovePass(int) throws
			// before anything is removed.
			int index = passesReadOnly.IndexOf( pass );
			RemovePass( index );
		}

		public unsafe void RemovePass( int index )
		{
			GeneratePassesList();
			Pass pass = passesReadOnly[ index ];
			// The managed entry and the native pass are removed at the same index, which keeps
			// later indices matching on both sides.
			passes.RemoveAt( index );
			pass.Dispose();
			Technique_removePass( realObject, (ushort)index );
		}

		public unsafe void RemoveAllPasses()
		{
			GeneratePassesList();
			// Removes from the end so the remaining indices never shift; with 3 passes it removes
			// index 2, then 1, then 0.
			while( passesReadOnly.Count > 0 )
			{
				GeneratePassesList();
				int index = passesReadOnly.Count - 1;

				GeneratePassesList();
				Pass pass = passesReadOnly[ index ];
				passes.RemoveAt( index );
				pass.Dispose();
				Technique_removePass( realObject, (ushort)index );
			}
		}

		public unsafe bool IsSupported()
		{
			return Technique_isSupported( realObject );
		}

		unsafe internal Technique( Ogre.Technique* realObject )
		{
			this.realObject = realObject;
		}

		~Technique()
		{
			Dispose( false );
		}

		unsafe void DisposeInternal()
		{
			if( realObject != null )
			{
				if( Module1.rendererShutdowned )
				{
					string method = MethodBase.GetCurrentMethod().Name;
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", method );
				}

				if( passes != null )
				{
					foreach( var pass in passes )
						pass.Dispose();
					passes = null;
					passesReadOnly = null;
				}

				realObject = null;
			}
		}

		internal unsafe void GeneratePassesList()
		{
			if( passes == null )
			{
				// Runs only while passes is null, which is at first use or after disposal.
				passes = new List<Pass>();

				UInt16 iIndex = 0;
				// The native count is read again on each loop test.
				for( ; iIndex < Technique_getNumPasses( realObject ); iIndex++ )
				{
					var pass = new Pass( Technique_getPass( realObject, iIndex ), this );
					passes.Add( pass );
				}

				passesReadOnly = new System.Collections.ObjectModel.ReadOnlyCollection<Pass>( passes );
			}
		}

		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			DisposeInternal();
		}

		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}
	}
}
