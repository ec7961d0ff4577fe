/*
 * Builds one temporary data folder per class, with real files, a malformed config and two zip
 * archives, and mounts it through VirtualFileSystem.Init. The tests then check that VirtualFile,
 * VirtualDirectory and TextBlockUtils see real and archived files as a single tree. An archive's
 * entries appear under the folder that holds the archive, so Pack.zip's Zip/inner.txt is found at
 * Zip/inner.txt and Sub/More.zip's m.txt at Sub/m.txt. Tests that write real configs put them into
 * this shared folder, where later listings can see them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using Engine;
using Engine.FileSystem;
using Xunit;

namespace Tests.FileSystem
{
	/// <summary>
	/// A data folder with real files and two zip archives (one at the root, one in Sub/), made once
	/// and mounted through VirtualFileSystem.Init for the tests of this class.
	/// </summary>
	public class DataFolderFixture : IDisposable
	{
		public readonly string Directory = Path.Combine( Path.GetTempPath(), "vfs_" + Guid.NewGuid().ToString( "N" ) );

		public DataFolderFixture()
		{
			System.IO.Directory.CreateDirectory( Path.Combine( Directory, "Sub" ) );
			File.WriteAllText( Path.Combine( Directory, "a.txt" ), "real a" );
			File.WriteAllText( Path.Combine( Directory, "Sub", "real.txt" ), "real sub" );
			File.WriteAllText( Path.Combine( Directory, "bad.config" ), "Block\r\n{\r\n\tkey = value\r\n" );
			// The root entries aaab, a and x. feed the wildcard tests, and Empty/ makes a
			// directory entry with no data.
			WriteZip( Path.Combine( Directory, "Pack.zip" ), "Zip/inner.txt", "zip content", "Zip/Deep/x.fontdef", "font",
				"Zip/block.config", "// comment\r\nBlock { key = \"a b\" }", "aaab", "", "a", "", "x.", "", "Empty/", null );
			WriteZip( Path.Combine( Directory, "Sub", "More.zip" ), "m.txt", "more" );
			Assert.True( VirtualFileSystem.Init( Directory ) );
		}

		/// <summary>
		/// Arguments alternate between name and content; a null content creates the entry without
		/// opening it.
		/// </summary>
		static void WriteZip( string fileName, params string[] namesAndContents )
		{
			using( ZipArchive zip = new ZipArchive( File.Create( fileName ), ZipArchiveMode.Create ) )
				for( int n = 0; n < namesAndContents.Length; n += 2 )
				{
					ZipArchiveEntry entry = zip.CreateEntry( namesAndContents[ n ] );
					if( namesAndContents[ n + 1 ] != null )
						using( StreamWriter writer = new StreamWriter( entry.Open() ) )
							writer.Write( namesAndContents[ n + 1 ] );
				}
		}

		public void Dispose()
		{
			VirtualFileSystem.Shutdown();
			System.IO.Directory.Delete( Directory, true );
		}
	}

	/// <summary>
	/// This class shares its collection with the engine and map tests, which Init and Shutdown the
	/// same static file system.
	/// </summary>
	[Collection( "VirtualFileSystem" )]
	public class VirtualFileSystemTests : IClassFixture<DataFolderFixture>
	{
		DataFolderFixture data;

		public VirtualFileSystemTests( DataFolderFixture data )
		{
			this.data = data;
		}

		static string Read( string path )
		{
			using( StreamReader reader = new StreamReader( VirtualFile.Open( path ) ) )
				return reader.ReadToEnd();
		}

		static string[] Normalize( string[] paths )
		{
			// Listings may use either separator, so turning backslashes into slashes keeps the
			// expected arrays independent of it.
			return Array.ConvertAll( paths, p => p.Replace( '\\', '/' ) );
		}

		[Fact]
		public void RealAndArchiveFilesExistAndOpen()
		{
			Assert.True( VirtualFile.Exists( "a.txt" ) );
			Assert.True( VirtualFile.Exists( "Zip/inner.txt" ) );
			Assert.True( VirtualFile.Exists( "Sub/m.txt" ) );
			Assert.False( VirtualFile.Exists( "Zip/none.txt" ) );
			Assert.Equal( "real a", Read( "a.txt" ) );
			// Archive lookup ignores case: ZIP/Inner.TXT finds Zip/inner.txt.
			Assert.Equal( "zip content", Read( "ZIP/Inner.TXT" ) );
			Assert.Equal( "more", Read( "Sub/m.txt" ) );
			Assert.Throws<FileNotFoundException>( () => VirtualFile.Open( "none.txt" ) );
		}

		[Fact]
		public void BackslashPathsFindArchiveAndRealFiles()
		{
			Assert.True( VirtualFile.Exists( "Zip\\inner.txt" ) );
			Assert.Equal( "zip content", Read( "Zip\\inner.txt" ) );
			Assert.Equal( "real sub", Read( "Sub\\real.txt" ) );
			Assert.Equal( new[] { "Zip/Deep/x.fontdef" }, Normalize( VirtualDirectory.GetFiles( "Zip\\Deep" ) ) );
		}

		[Fact]
		public void ReadUnmanagedReadsToTheEnd()
		{
			IntPtr buffer = Marshal.AllocHGlobal( 100 );
			try
			{
				using( VirtualFileStream stream = VirtualFile.Open( "Zip/inner.txt" ) )
				{
					// "zip content" is 11 bytes long, so asking for 100 reads all of it, and a
					// further read at the end returns 0.
					Assert.Equal( 11, stream.ReadUnmanaged( buffer, 100 ) );
					Assert.Equal( 0, stream.ReadUnmanaged( buffer, 100 ) );
				}
				byte[] bytes = new byte[ 11 ];
				Marshal.Copy( buffer, bytes, 0, 11 );
				Assert.Equal( "zip content", Encoding.UTF8.GetString( bytes ) );
			}
			finally
			{
				Marshal.FreeHGlobal( buffer );
			}
		}

		[Fact]
		public void DirectoriesListRealAndArchiveEntries()
		{
			string[] directories = Normalize( VirtualDirectory.GetDirectories( "" ) );
			// Empty comes only from the Empty/ entry and Zip only from archive entry paths;
			// neither folder exists on disk.
			Assert.Equal( new[] { "Empty", "Sub", "Zip" }, Sorted( directories ) );
			// Sub lists the archive More.zip as a file, beside the m.txt that the archive
			// contributes.
			Assert.Equal( new[] { "Sub/More.zip", "Sub/m.txt", "Sub/real.txt" }, Sorted( Normalize( VirtualDirectory.GetFiles( "Sub" ) ) ) );
			Assert.Equal( new[] { "Zip/Deep/x.fontdef" }, Normalize( VirtualDirectory.GetFiles( "", "*.fontdef", SearchOption.AllDirectories ) ) );
		}

		static string[] Sorted( string[] items )
		{
			// Sorts in place in ordinal order, so "a" comes before "aaab", and returns the same
			// array.
			Array.Sort( items, StringComparer.Ordinal );
			return items;
		}

		/// <summary>
		/// Among the root archive files a, aaab and x., "a*" takes a and aaab, and "*.*" takes only
		/// x. because the others have no dot. "a*a*b" matches aaab with the first star empty and
		/// the second taking one "a".
		/// </summary>
		[Theory]
		[InlineData( "*aab", "aaab" )]
		[InlineData( "a*", "a aaab" )]
		[InlineData( "*.*", "x." )]
		[InlineData( "a*a*b", "aaab" )]
		[InlineData( "*b", "aaab" )]
		public void WildcardsMatchArchiveFiles( string pattern, string expected )
		{
			// Real files (a.txt, bad.config, Pack.zip) are left out, so only the archive matcher counts.
			string[] files = Array.FindAll( VirtualDirectory.GetFiles( "", pattern ), f => !File.Exists( Path.Combine( data.Directory, f ) ) );
			Assert.Equal( expected.Split( ' ' ), Sorted( files ) );
		}

		[Fact]
		public void TextBlockRoundTrip()
		{
			TextBlock root = new TextBlock();
			root.SetAttribute( "plain", "value" );
			// Quotes, braces, an equals sign, a backslash, an empty value and text starting with
			// "//" must all survive quoting on dump and parsing on load.
			root.SetAttribute( "spaced", "a \"b\" {c} = d\\e" );
			root.SetAttribute( "empty", "" );
			TextBlock child = root.AddChild( "Child", "data 1" );
			child.SetAttribute( "x", "1" );
			child.AddChild( "Inner" ).SetAttribute( "comment", "// not a comment" );
			string fileName = Path.Combine( data.Directory, "roundtrip.config" );
			File.WriteAllText( fileName, root.DumpToString() );

			string error;
			TextBlock loaded = TextBlockUtils.LoadFromRealFile( fileName, out error );
			Assert.Null( error );
			Assert.Equal( "a \"b\" {c} = d\\e", loaded.GetAttribute( "spaced" ) );
			Assert.True( loaded.IsAttributeExist( "empty" ) );
			// A missing attribute reads as an empty string unless a default is passed.
			Assert.Equal( "", loaded.GetAttribute( "missing" ) );
			Assert.Equal( "7", loaded.GetAttribute( "missing", "7" ) );
			Assert.Equal( "data 1", loaded.FindChild( "Child" ).Data );
			Assert.Equal( "// not a comment", loaded.Childs[ 0 ].Childs[ 0 ].GetAttribute( "comment" ) );
			// Equal dumps show that nothing was lost or reordered on the way through the file.
			Assert.Equal( root.DumpToString(), loaded.DumpToString() );

			// Loads from inside Pack.zip through a backslash path; a missing virtual file gives
			// null instead of throwing.
			TextBlock fromArchive = TextBlockUtils.LoadFromVirtualFile( "Zip\\block.config" );
			Assert.Equal( "a b", fromArchive.FindChild( "Block" ).GetAttribute( "key" ) );
			Assert.Null( TextBlockUtils.LoadFromVirtualFile( "Zip/none.config" ) );
		}

		[Theory]
		[InlineData( "Block\r\n{\r\n\tkey = value\r\n", "line 4" )]
		[InlineData( "key = value\r\n}", "line 2" )]
		[InlineData( "key = \"open", "line 1" )]
		[InlineData( "key =\r\n}", "line 2" )]
		[InlineData( "Block data more { }", "line 1" )]
		public void MalformedFileIsReported( string text, string where )
		{
			string fileName = Path.Combine( data.Directory, "malformed.config" );
			File.WriteAllText( fileName, text );
			string error;
			Assert.Null( TextBlockUtils.LoadFromRealFile( fileName, out error ) );
			Assert.Contains( where, error );
		}

		[Fact]
		public void MalformedVirtualFileAndMissingRealFileGiveNull()
		{
			string error;
			// The virtual loader has no error output and just gives null for the malformed
			// bad.config; the real-file loader gives null and sets the error for a missing file.
			Assert.Null( TextBlockUtils.LoadFromVirtualFile( "bad.config" ) );
			Assert.Null( TextBlockUtils.LoadFromRealFile( Path.Combine( data.Directory, "none.config" ), out error ) );
			Assert.NotNull( error );
		}
	}
}
