using System.IO;
using Engine.FileSystem.Archives;

namespace Engine.FileSystem
{
	/// <summary>
	/// Files of the virtual file system: a real file under the resource directory is found before
	/// a file of the same path in an archive.
	/// </summary>
	public static class VirtualFile
	{
		public static bool Exists( string path )
		{
			if( File.Exists( VirtualFileSystem.GetRealPath( path ) ) )
				return true;
			ArchiveManager.FileInfo info;
			return ArchiveManager.Instance != null && ArchiveManager.Instance.GetFileInfo( path, out info );
		}

		/// <summary>
		/// Throws FileNotFoundException when the file is in neither place.
		/// </summary>
		public static VirtualFileStream Open( string path )
		{
			string realPath = VirtualFileSystem.GetRealPath( path );
			if( File.Exists( realPath ) )
				return new VirtualFileStream( new FileStream( realPath, FileMode.Open, FileAccess.Read, FileShare.Read ) );
			VirtualFileStream stream = ArchiveManager.Instance != null ? ArchiveManager.Instance.FileOpen( path ) : null;
			if( stream == null )
				throw new FileNotFoundException( string.Format( "File not found \"{0}\".", path ), path );
			return stream;
		}
	}
}
