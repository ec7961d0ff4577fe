using System;
using System.Reflection;

namespace Engine.Utils
{
	public static class AssemblyUtils
	{
		/// <summary>
		/// The types of the assembly; those that cannot be loaded are left out.
		/// </summary>
		public static Type[] GetLoadableTypes( Assembly assembly )
		{
			try
			{
				return assembly.GetTypes();
			}
			catch( ReflectionTypeLoadException e )
			{
				return Array.FindAll( e.Types, delegate( Type type ) { return type != null; } );
			}
		}
	}
}
