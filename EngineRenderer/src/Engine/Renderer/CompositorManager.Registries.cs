using System;
using System.Reflection;

namespace Engine.Renderer
{
	public partial class CompositorManager
	{
		/// <summary>
		/// Maps each compositor name given by [CompositorName] to the CompositorInstance subclass
		/// that carries it, over all loaded assemblies.
		/// </summary>
		void GenerateCompositorInstanceTypes()
		{
			compositorInstanceTypes.Clear();
			foreach( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
			{
				Type[] types = Engine.Utils.AssemblyUtils.GetLoadableTypes( assembly );
				foreach( Type type in types )
				{
					if( !type.IsSubclassOf( typeof( CompositorInstance ) ) )
						continue;
					foreach( CompositorNameAttribute attribute in type.GetCustomAttributes( typeof( CompositorNameAttribute ), false ) )
						compositorInstanceTypes[ attribute.Value ] = type;
				}
			}
		}

		/// <summary>Registers a wrapper for each compositor that the renderer's scripts define.</summary>
		unsafe void GenerateCompositors()
		{
			foreach( IntPtr p in Ogre.CompositorManager.getCompositors() )
			{
				Compositor compositor = new Compositor( (Ogre.Compositor*)p );
				compositors[ compositor.Name ] = compositor;
			}
		}

		void ShutdownInternal()
		{
			compositors.Clear();
			unsupportedCompositors.Clear();
			compositorInstanceTypes.Clear();
		}
	}
}
