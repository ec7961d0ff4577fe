/*
 * Lets the archive manager read .zip files: the factory, registered for the extension "zip",
 * creates one ZipFileArchive per file, which keeps a ZipArchive open for reading until it is
 * disposed. Listing splits the entries into directories and files with their uncompressed lengths.
 * Opening a file copies the entry's whole content into a MemoryStream that starts at position
 * zero.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Engine.FileSystem.Archives
{
	/// <summary>
	/// Opens .zip archives through System.IO.Compression. An opened file's content is unpacked to
	/// memory, so the stream can seek.
	/// </summary>
	public class ZipArchiveFactory : ArchiveFactory
	{
		public ZipArchiveFactory()
			: base( "zip" )
		{
		}

		protected internal override Archive OnLoadArchive( string fileName )
		{
			return new ZipFileArchive( this, fileName );
		}

		class ZipFileArchive : Archive
		{
			ZipArchive zip;

			public ZipFileArchive( ArchiveFactory factory, string fileName )
				: base( factory, fileName )
			{
				// The ZipArchive owns the file stream and disposes it along with itself.
				zip = new ZipArchive( File.OpenRead( fileName ), ZipArchiveMode.Read );
			}

			protected internal override void OnGetDirectoryAndFileList( out string[] directories, out string[] files, out long[] fileLengths )
			{
				List<string> directoryList = new List<string>();
				List<string> fileList = new List<string>();
				List<long> lengthList = new List<long>();
				foreach( ZipArchiveEntry entry in zip.Entries )
				{
					// Entries that end with a separator are directories.
					if( entry.FullName.EndsWith( "/" ) || entry.FullName.EndsWith( "\\" ) )
						directoryList.Add( entry.FullName );
					else
					{
						fileList.Add( entry.FullName );
						// Length is the uncompressed size, so it matches the number of bytes
						// OnFileOpen later copies.
						lengthList.Add( entry.Length );
					}
				}
				directories = directoryList.ToArray();
				files = fileList.ToArray();
				fileLengths = lengthList.ToArray();
			}

			protected internal override VirtualFileStream OnFileOpen( string inArchiveFileName )
			{
				MemoryStream memory = new MemoryStream();
				using( Stream stream = zip.GetEntry( inArchiveFileName ).Open() )
					stream.CopyTo( memory );
				// CopyTo leaves the position at the end, so without this rewind the first read
				// would return nothing.
				memory.Position = 0;
				return new VirtualFileStream( memory );
			}

			public override void Dispose()
			{
				zip.Dispose();
			}
		}
	}
}
