/*
 * Wraps one native compositor instance attached to a viewport and lets subclasses react to its
 * lifecycle and material events. Turning Enabled on or off never touches the native object
 * directly; it only flags the owner viewport to rebuild its compositor chain. During that rebuild,
 * BeginRecreate must run first to detach the listener and drop the old pointer, then EndRecreate
 * attaches the new native instance to the same listener. The internal Do* methods are entry points
 * that forward to the protected virtual hooks.
 */
#region Using Directives

using System.Drawing;
using System.Drawing.Design;

using Engine;
using Engine.Utils;
using Engine.MathEx;

using Ogre;

using Engine.FileSystem;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a compositor instance.
	/// </summary>
	public class CompositorInstance
	{
		internal Compositor compositor;
		internal CompositionTechnique technique;
		internal Viewport owner;
		
		internal bool enabled;

		/// <summary>
		/// Native instance; null between BeginRecreate and EndRecreate.
		/// </summary>
		internal unsafe Ogre.CompositorInstance* realObject;
		/// <summary>
		/// Listener reused across rebuilds: it is removed from the old native instance and added to
		/// each new one.
		/// </summary>
		internal unsafe WrapperCompositorInstanceListener* realListener;
		internal bool realEnabled;

		///////////////////////////////////////////////

		public Compositor Compositor { get { return compositor; } }

		public Viewport Owner { get { return owner; } }

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				// Setting the same value again does nothing, so no rebuild is requested.
				if( enabled != value )
				{
					enabled = value;

					if( value )
					{
						// When the device is lost, the first frame has not yet rendered, or the
						// viewport has zero width or height, the rebuild is always requested.
						if( RenderSystem.Instance.IsDeviceLost() || 
							RendererWorld.Instance.firstRenderOneFrame || 
							owner.DimensionsInPixels.Size.X <= 0 || 
							owner.DimensionsInPixels.Size.Y <= 0 )
						{
							owner.SetNeedRecreateCompositors();
						}
						else
						{
							// Otherwise the request is skipped if the viewport is already flagged.
							if( !owner.needRecreateCompositors )
								owner.SetNeedRecreateCompositors();
						}
					}
					else
						owner.SetNeedRecreateCompositors();
				}
			}
		}

		public bool RealEnabled
		{
			get { return realEnabled; }
		}

		public unsafe CompositionTechnique Technique
		{
			get
			{
				// Resolved lazily and cached. The native technique pointer is matched against the
				// compositor's managed techniques, and the property stays null when none matches.
				if( technique == null )
				{
					Ogre.CompositionTechnique* pTechnique = Ogre.CompositorInstanceMethods.getTechnique( realObject );
					if( pTechnique != null )
					{
						foreach( CompositionTechnique t in compositor.Techniques )
						{
							if( t.realObject != pTechnique )
								continue;
							technique = t;
							break;
						}
					}
				}
				return technique;
			}
		}

		protected virtual void OnCreate() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnCreateTexture( string definitionName, ref Vec2i size ) { }
		protected virtual void OnMaterialSetup( uint passId, Material material ) { }
		protected virtual void OnMaterialRender( uint passId, Material material, ref bool skipPass ) { }

		///////////////////////////////////////////////

		protected CompositorInstance()
		{
		}

		internal unsafe void BeginRecreate()
		{
			if( realObject != null )
			{
				// The listener is detached before the pointer is cleared so the old native
				// instance stops calling back into this object.
				Ogre.CompositorInstanceMethods.removeListener( realObject, 
					( Ogre.CompositorInstance.Listener* )realListener );
				realObject = null;
			}
		}

		internal unsafe void EndRecreate( Ogre.CompositorInstance* newRealInstance )
		{
			this.realObject = newRealInstance;
			Ogre.CompositorInstanceMethods.addListener( newRealInstance,
				( Ogre.CompositorInstance.Listener* )realListener );
		}

		internal void DoCreate()
		{
			OnCreate();
		}

		internal void DoDestroy()
		{
			OnDestroy();
		}

		internal void DoCreateTexture( string definitionName, ref Vec2i size )
		{
			OnCreateTexture( definitionName, ref size );
		}

		internal void DoMaterialSetup( uint passId, Material material )
		{
			OnMaterialSetup( passId, material );
		}

		internal void DoMaterialRender( uint passId, Material material, ref bool skipPass )
		{
			OnMaterialRender( passId, material, ref skipPass );
		}
	}
}
