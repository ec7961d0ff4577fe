/*
 * Lists the files or directories at a virtual path by merging two sources: real entries under the
 * resource directory, then the entries the archive manager reports. Both public methods feed one
 * routine that differs only in which listing it asks for. Duplicates are dropped by comparing
 * paths case-insensitively with '/' as the separator. A real entry therefore hides an archive
 * entry with the same path, and real entries come first in the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Engine.FileSystem.Archives;

namespace Engine.FileSystem
{
	/// <summary>
	/// Lists the virtual file system: real entries under the resource directory, then those that
	/// only archives hold. Returned paths are virtual (relative to the resource directory).
	/// </summary>
	public static class VirtualDirectory
	{
		public enum ContentType
		{
			File,
			Directory,
		}

		public static string[] GetFiles( string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly )
		{
			return Get( path, searchPattern, searchOption, false );
		}

		public static string[] GetDirectories( string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly )
		{
			return Get( path, searchPattern, searchOption, true );
		}

		static string[] Get( string path, string searchPattern, SearchOption searchOption, bool directories )
		{
			List<string> result = new List<string>();
			HashSet<string> names = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
			string realPath = VirtualFileSystem.GetRealPath( path );
			if( Directory.Exists( realPath ) )
			{
				string[] entries = directories ? Directory.GetDirectories( realPath, searchPattern, searchOption ) :
					Directory.GetFiles( realPath, searchPattern, searchOption );
				foreach( string entry in entries )
				{
					// The real directory prefix is cut off and the rest is joined to the caller's
					// path. For example, entry "C:\Res\Maps\a.txt" under real path "C:\Res\Maps"
					// leaves "a.txt", which is joined to "Maps".
					string name = Path.Combine( path, entry.Substring( realPath.Length ).TrimStart( '/', '\\' ) );
					result.Add( name );
					names.Add( name.Replace( '\\', '/' ) );
				}
			}
			// Before ArchiveManager.Init or after Shutdown, Instance is null, so only the real
			// entries are returned.
			if( ArchiveManager.Instance != null )
			{
				// The archive listing treats only '*' as a wildcard, so a '?' in searchPattern
				// matches only itself here.
				List<string> list = new List<string>();
				if( directories )
					ArchiveManager.Instance.GetDirectories( path, searchPattern, searchOption, list );
				else
					ArchiveManager.Instance.GetFiles( path, searchPattern, searchOption, list );
				foreach( string name in list )
					if( names.Add( name.Replace( '\\', '/' ) ) )
						result.Add( name );
			}
			return result.ToArray();
		}
	}
}
