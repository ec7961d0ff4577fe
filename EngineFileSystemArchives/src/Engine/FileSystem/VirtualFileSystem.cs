using System.IO;
using Engine.FileSystem.Archives;

namespace Engine.FileSystem
{
	/// <summary>
	/// The engine's file system: files under the resource directory and files inside the archives
	/// found there. Virtual paths are relative to the resource directory and take '\' or '/'.
	/// </summary>
	public static class VirtualFileSystem
	{
		static string resourceDirectory;

		public static string ResourceDirectory
		{
			get { return resourceDirectory; }
		}

		/// <summary>
		/// Returns false when the directory does not exist or the archives cannot be indexed.
		/// </summary>
		public static bool Init( string resourceDirectory )
		{
			string directory = Path.GetFullPath( resourceDirectory ).TrimEnd( '/', '\\' );
			if( !Directory.Exists( directory ) )
			{
				Log.Error( "VirtualFileSystem: The resource directory \"{0}\" does not exist.", directory );
				return false;
			}
			VirtualFileSystem.resourceDirectory = directory;
			if( !ArchiveManager.Init() )
			{
				VirtualFileSystem.resourceDirectory = null;
				return false;
			}
			return true;
		}

		public static void Shutdown()
		{
			ArchiveManager.Shutdown();
			resourceDirectory = null;
			Log._FlushCachedLog();
		}

		internal static string GetRealPath( string path )
		{
			return Path.Combine( resourceDirectory, path.Replace( '\\', '/' ).TrimStart( '/' ) );
		}
	}
}
