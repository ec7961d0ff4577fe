using System;

namespace Engine.FileSystem.Archives
{
	/// <summary>
	/// An archive file opened by its factory. Its directories and files appear in the virtual file
	/// system under the directory that holds the archive file.
	/// </summary>
	public abstract class Archive : IDisposable
	{
		ArchiveFactory factory;
		string fileName;

		protected Archive( ArchiveFactory factory, string fileName )
		{
			this.factory = factory;
			this.fileName = fileName;
		}

		public ArchiveFactory Factory
		{
			get { return factory; }
		}

		/// <summary>
		/// The real path of the archive file.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
		}

		/// <summary>
		/// Lists the directories and the files (with their lengths) inside the archive, by their
		/// in-archive names.
		/// </summary>
		protected internal abstract void OnGetDirectoryAndFileList( out string[] directories, out string[] files, out long[] fileLengths );

		protected internal abstract VirtualFileStream OnFileOpen( string inArchiveFileName );

		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// Opens the archive files of one type, told by the file extension (without the dot).
	/// </summary>
	public abstract class ArchiveFactory : IDisposable
	{
		string fileExtension;

		protected ArchiveFactory( string fileExtension )
		{
			this.fileExtension = fileExtension;
		}

		public string FileExtension
		{
			get { return fileExtension; }
		}

		protected internal abstract Archive OnLoadArchive( string fileName );

		public virtual void Dispose()
		{
		}
	}
}
