using System;
using System.Reflection;
using Engine.MathEx;

namespace Engine.UISystem
{
	public partial class ControlsWorld
	{
		/// <summary>
		/// Sets the screen texture size, registers the control classes of the loaded assemblies
		/// by their names and starts the declaration manager.
		/// </summary>
		bool Init_Impl()
		{
			screenTextureBaseSize = new Vec2( 1024, 768 );

			foreach( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
			{
				Type[] types = Engine.Utils.AssemblyUtils.GetLoadableTypes( assembly );
				foreach( Type type in types )
					if( typeof( EControl ).IsAssignableFrom( type ) && !type.IsAbstract )
						_baseControlTypes[ type.Name ] = type;
			}

			ControlDeclarationManager.InitializeInstance();
			return true;
		}
	}
}
