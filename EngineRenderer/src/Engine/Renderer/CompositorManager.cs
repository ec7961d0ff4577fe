/*
 * Holds the single registry of compositors, keyed by name, along with names of unsupported
 * compositors and the instance class to create for each compositor name. Init must run once before
 * Instance is used: it creates the manager, then fills the instance types before the compositors.
 * Shutdown clears the singleton and does nothing if none exists.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Drawing.Design;
using System.Design;
using System.Collections.Generic;

using Engine.Utils;
using Engine.MathEx;
using Engine.FileSystem;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Represents system class providing access to all compositors in 3D scene.
	/// </summary>
	public partial class CompositorManager
	{
		internal static CompositorManager instance;
		public static CompositorManager Instance { get { return instance; } }

		internal readonly Dictionary<string, Compositor> compositors = new Dictionary<string, Compositor>();
		internal readonly Dictionary<string, string> unsupportedCompositors = new Dictionary<string, string>();
		internal readonly Dictionary<string, Type> compositorInstanceTypes = new Dictionary<string, Type>();

		///////////////////////////////////////////////

		internal CompositorManager()
		{
		}

		/////////////////////////////////////////

		internal static unsafe void Init()
		{
			// Calling Init twice without Shutdown fails this assertion.
			Trace.Assert(instance == null);

			instance = new CompositorManager();

			instance.GenerateCompositorInstanceTypes();
			instance.GenerateCompositors();
		}

		internal static void Shutdown()
		{
			if (instance != null)
			{
				instance.ShutdownInternal();
				instance = null;
			}
		}

		internal void InitInternal()
		{
			GenerateCompositorInstanceTypes();
		}

		/// <summary>
		/// Besides leaving the registry, the compositor is removed by name from every viewport of
		/// every render target.
		/// </summary>
		internal void Remove( Compositor compositor )
		{
			compositors.Remove( compositor.Name );

			foreach( RenderTarget renderTarget in RendererWorld.Instance.renderTargets.Values )
				foreach( Viewport vp in renderTarget.viewports )
					vp.RemoveCompositor( compositor.Name ); 
		}

		internal Type GetCompositorInstanceType( string compositorName )
		{
			Type type = null;
			if( compositorInstanceTypes.TryGetValue( compositorName, out type ) )
				return type;
			// Compositors with no registered type get the base CompositorInstance.
			return typeof( CompositorInstance );
		}
	}
}
