/*
 * Wraps a native viewport on a render target and manages the compositor chain attached to it. Each
 * instance registers itself by native pointer so native event callbacks can find it. Compositors
 * are queued by AddCompositor and built natively only by RecreateCompositors, which runs after
 * SetNeedRecreateCompositors raises the flag. Dispose tears down every compositor before
 * destroying the native viewport.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// A region of a render target that a camera draws into, with its compositor chain.
	/// </summary>
	public class Viewport : IDisposable
	{
		internal unsafe Ogre.Viewport* realObject;
		internal RenderTarget owner;
		internal Camera camera;
		/// <summary>
		/// Kept index-aligned with compositorNames: entry n in each list describes the same
		/// compositor, so every add or remove must touch both.
		/// </summary>
		internal readonly List<CompositorInstance> compositorInstances = new List<CompositorInstance>();
		internal bool needRecreateCompositors;
		readonly List<string> compositorNames = new List<string>();

		internal unsafe Viewport( Ogre.Viewport* realObject, RenderTarget owner, Camera camera )
		{
			this.realObject = realObject;
			this.owner = owner;
			this.camera = camera;
			// Keyed by the native pointer so native viewport events can be mapped back to this
			// wrapper; Dispose removes the entry.
			RendererWorld.Instance.viewports.Add( (IntPtr)realObject, this );
		}

		public RenderTarget Owner
		{
			get { return owner; }
		}

		public Camera Camera
		{
			get { return camera; }
		}

		public unsafe Recti DimensionsInPixels
		{
			get
			{
				Vec2i size = owner.Size;
				// Native left, top, width and height are fractions of the target, e.g. left 0.5
				// and width 0.5 on an 800-wide target give x from 400 to 800.
				return new Recti( (int)( realObject->left * size.X ), (int)( realObject->top * size.Y ),
					(int)( ( realObject->left + realObject->width ) * size.X ),
					(int)( ( realObject->top + realObject->height ) * size.Y ) );
			}
		}

		public IList<CompositorInstance> CompositorInstances
		{
			get { return compositorInstances.AsReadOnly(); }
		}

		/// <summary>
		/// Adds a compositor to the end of the chain, disabled; it is built on the next frame after
		/// it is enabled.
		/// </summary>
		public unsafe CompositorInstance AddCompositor( string name )
		{
			// The true argument allows a non-public constructor; if the name is not registered,
			// TryGetValue leaves compositor null.
			CompositorInstance instance = (CompositorInstance)Activator.CreateInstance(
				CompositorManager.Instance.GetCompositorInstanceType( name ), true );
			CompositorManager.Instance.compositors.TryGetValue( name, out instance.compositor );
			instance.owner = this;
			instance.realListener = (WrapperCompositorInstanceListener*)Ogre.NativeHeap.Alloc(
				sizeof( WrapperCompositorInstanceListener ) );
			// The native listener holds a GCHandle to the instance, keeping it reachable from
			// native code until DestroyCompositor frees it.
			instance.realListener->owner = GCHandle.ToIntPtr( GCHandle.Alloc( instance ) ).ToPointer();
			compositorNames.Add( name );
			compositorInstances.Add( instance );
			return instance;
		}

		public unsafe void RemoveCompositor( string name )
		{
			// Walks backwards so RemoveAt does not shift entries not yet visited; every compositor
			// with this name is removed.
			for( int n = compositorInstances.Count - 1; n >= 0; n-- )
			{
				CompositorInstance instance = compositorInstances[ n ];
				if( compositorNames[ n ] != name )
					continue;
				DestroyCompositor( instance );
				compositorInstances.RemoveAt( n );
				compositorNames.RemoveAt( n );
			}
		}

		unsafe void DestroyCompositor( CompositorInstance instance )
		{
			if( instance.realEnabled )
				instance.DoDestroy();
			instance.BeginRecreate();
			instance.realEnabled = false;
			( (GCHandle)new IntPtr( instance.realListener->owner ) ).Free();
			// The GCHandle is freed before the listener memory that stores it is deleted.
			Ogre.NativeHeap.Delete( instance.realListener );
			instance.realListener = null;
		}

		public void SetNeedRecreateCompositors()
		{
			needRecreateCompositors = true;
		}

		internal void UpdateForceEnableCompositors()
		{
			SetNeedRecreateCompositors();
		}

		/// <summary>
		/// Rebuilds the native chain: every instance is detached, and the enabled ones (while
		/// RendererWorld.ForceEnableCompositors is on) get a new native instance.
		/// </summary>
		internal unsafe void RecreateCompositors()
		{
			needRecreateCompositors = false;
			bool allow = RendererWorld.Instance.forceEnableCompoitors;
			for( int n = 0; n < compositorInstances.Count; n++ )
			{
				CompositorInstance instance = compositorInstances[ n ];
				if( instance.realEnabled )
					instance.DoDestroy();
				instance.BeginRecreate();
				// An instance is rebuilt only if the caller enabled it and the world-wide
				// force-enable flag is set.
				instance.realEnabled = instance.enabled && allow;
				if( instance.realEnabled )
				{
					instance.EndRecreate( realObject->createCompositorInstance( compositorNames[ n ] ) );
					instance.DoCreate();
				}
			}
		}

		public unsafe void Dispose()
		{
			// The null check makes repeated Dispose calls do nothing.
			if( realObject != null )
			{
				foreach( CompositorInstance instance in compositorInstances )
					DestroyCompositor( instance );
				compositorInstances.Clear();
				RendererWorld.Instance.viewports.Remove( (IntPtr)realObject );
				owner.viewports.Remove( this );
				realObject->destroy();
				realObject = null;
			}
		}
	}
}
