namespace Engine.FileSystem.Archives
{
	using Engine;
	using System;
	using System.Collections.Generic;
	using System.IO;

	public partial class ArchiveManager
	{
		/// <summary>
		/// Creates the root of the directory tree and the archive factories.
		/// </summary>
		private bool CreateRootAndFactories()
		{
			rootDirectory = new DirectoryNode("", true);
			factories.Add(new ZipArchiveFactory());
			return true;
		}

		/// <summary>
		/// Opens every archive file under the resource directory with the factory for its extension
		/// and indexes its directories and files under the directory that holds it. An archive that
		/// fails to open is logged and skipped.
		/// </summary>
		private bool LoadArchives()
		{
			string resourceDirectory = VirtualFileSystem.ResourceDirectory;
			foreach (string realPath in Directory.GetFiles(resourceDirectory, "*", SearchOption.AllDirectories))
			{
				string extension = Path.GetExtension(realPath).TrimStart('.');
				ArchiveFactory factory = factories.Find(delegate(ArchiveFactory f) { return string.Compare(f.FileExtension, extension, true) == 0; });
				if (factory == null)
				{
					continue;
				}
				Archive archive;
				string[] directories, fileNames;
				long[] lengths;
				try
				{
					archive = factory.OnLoadArchive(realPath);
					archive.OnGetDirectoryAndFileList(out directories, out fileNames, out lengths);
				}
				catch (Exception e)
				{
					Log.Error("ArchiveManager: Cannot open the archive \"{0}\": {1}", realPath, e.Message);
					continue;
				}
				archives[realPath.Replace('\\', '/').ToLower()] = archive;
				string baseDirectory = Path.GetDirectoryName(realPath).Substring(resourceDirectory.Length).Replace('\\', '/').Trim('/');
				foreach (string directory in directories)
				{
					GetDirectory(Path.Combine(baseDirectory, directory.Replace('\\', '/').Trim('/')), true);
				}
				for (int i = 0; i < fileNames.Length; i++)
				{
					string virtualPath = Path.Combine(baseDirectory, fileNames[i].Replace('\\', '/').TrimStart('/'));
					string key = virtualPath.Replace('\\', '/').ToLower();
					if (!files.ContainsKey(key))
					{
						DirectoryNode node = GetDirectory(Path.GetDirectoryName(virtualPath), true);
						if (node.files == null)
						{
							node.files = new List<string>();
						}
						node.files.Add(Path.GetFileName(virtualPath));
					}
					files[key] = new FileInfo(virtualPath, archive, fileNames[i], lengths[i]);
				}
			}
			return true;
		}
	}
}
