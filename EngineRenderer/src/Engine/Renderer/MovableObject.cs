/*
 * Wraps a native renderer object pointer and keeps some of its state on the managed side:
 * visibility, parent scene node, type tag and caller-owned user data live in fields, while shadow
 * casting goes straight to native code. AddToRenderQueue handlers can veto rendering through a
 * shared ref flag. Disposal goes through Shutdown.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	[LogicSystemBrowsable( true )]
	public partial class MovableObject : IDisposable
	{
		[EditorBrowsable( EditorBrowsableState.Never )]
		public enum MovableTypes
		{
			Dummy = 6,
			MeshObject = 0,
			Camera = 5,
			Light = 4,
			BillboardSet = 2,
			ParticleSystem = 1,
			RibbonTrail = 3,
		}
		/// <summary>
		/// A null value here is what _IsDisposed reports as disposed.
		/// </summary>
		new unsafe internal Ogre.MovableObject* realObject;
		internal SceneNode parentSceneNode;
		internal MovableTypes movableType;
		internal bool visible;
		internal object userData;

		public delegate void AddToRenderQueueDelegate( MovableObject sender, Camera camera,
		[MarshalAs(UnmanagedType.U1)]  bool onlyShadowCasters, ref bool allowRender );

		internal AddToRenderQueueDelegate addToRenderQueueEvent;

		[Browsable( false )]
		public bool Visible
		{
			[return: MarshalAs( UnmanagedType.U1 )]
			get
			{
				return visible;
			}
		}

		[Browsable( false )]
		public object UserData
		{
			get
			{
				return userData;
			}
			set
			{
				userData = value;
			}
		}

		[Browsable( false )]
		public SceneNode ParentSceneNode
		{
			get
			{
				return parentSceneNode;
			}
		}

		[Browsable( false )]
		public bool CastShadows
		{
			// Write-only: the value is passed to native code as a one-byte boolean and is not kept
			// in a managed field.
			[param: MarshalAs( UnmanagedType.U1 )]
			set
			{
				unsafe
				{
					CxxUtils.SetCastShadows( realObject, value );
				}
			}
		}

		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public MovableTypes MovableType
		{
			get
			{
				return movableType;
			}
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public bool _IsDisposed()
		{
			unsafe
			{
				return realObject == null;
			}
		}

		public event AddToRenderQueueDelegate AddToRenderQueue
		{
			add { addToRenderQueueEvent += value; }
			remove { addToRenderQueueEvent -= value; }
		}

		internal void raise_AddToRenderQueue( MovableObject sender, Camera camera,
			[MarshalAs(UnmanagedType.U1)] bool onlyShadowCasters, ref bool allowRender )
		{
			// With no handlers, allowRender keeps the caller's value. With several, each handler
			// runs on the same ref variable, so the last one to assign it decides.
			if( addToRenderQueueEvent != null )
				addToRenderQueueEvent( sender, camera, onlyShadowCasters, ref allowRender );
		}

		internal MovableObject()
		{
		}

		internal void Shutdown()
		{
			Shutdown( false );
		}

		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )] bool disposing )
		{
			Shutdown();
		}

		public void Dispose()
		{
			Dispose( true );
			// Dispose has already run Shutdown, so the runtime is told not to finalize this
			// instance.
			GC.SuppressFinalize( this );
		}
	}
}
