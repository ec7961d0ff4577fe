/*
 * Holds the single UI-world instance with its created, initialised and torn-down lifecycle, the
 * screen base size for scaling, and a name-to-type table for control types.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.UISystem
{
    public partial class ControlsWorld
    {
		static ControlsWorld _instance;

		private Vec2 screenTextureBaseSize;

		public Vec2 ScreenTextureBaseSize
		{
			get { return screenTextureBaseSize; }
		}

		Dictionary<string, Type> _baseControlTypes = new Dictionary<string, Type>();

		public ControlsWorld()
		{
		}

		/// <summary>
		/// Init asserts no instance exists. If Init_Impl fails, Shutdown clears the instance, so
		/// Instance returns null afterwards.
		/// </summary>
		public static bool Init()
		{
			Trace.Assert( _instance == null );
			_instance = new ControlsWorld();

			if( !_instance.Init_Impl() )
			{
				Shutdown();
				return false;
			}
			return true;
		}

		public static void Shutdown()
		{
			if( _instance != null )
			{
				_instance.Shutdown_Impl();
				_instance = null;
			}
		}

		public static ControlsWorld Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// Linear search by full name over assemblies loaded in the current domain; returns null if
		/// none matches.
		/// </summary>
		internal Assembly FindLoadedAssembly( AssemblyName name )
		{
			Assembly[] assems = AppDomain.CurrentDomain.GetAssemblies();
			foreach( Assembly assem in assems )
			{
				if( assem.FullName == name.FullName )
					return assem;
			}
			return null;
		}

		void Shutdown_Impl()
		{
			ControlDeclarationManager.ReleaseInstance();
		}

		public Dictionary<string, Type> BaseControlTypes
		{
			get { return _baseControlTypes; }
		}

	}
}
