/*
 * Keeps a virtual directory tree and a table of files held inside archives, reached through one
 * static instance that Init creates and Shutdown clears. Lookups lock syncRoot, resolve a path to
 * a DirectoryNode through GetDirectory, and then walk the nodes, filtering names with a
 * case-insensitive wildcard matcher. FileOpen finds a file's entry by its normalized virtual path
 * and asks the owning archive to open it. Defining TRACE keeps the Trace.Assert in Init compiled
 * in.
 */
#define TRACE

namespace Engine.FileSystem.Archives
{
	using Engine;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;

	public partial class ArchiveManager
	{
		/// <summary>
		/// Null before Init runs, after a failed Init, and after Shutdown.
		/// </summary>
		private static ArchiveManager instance;
		/// <summary>
		/// Every GetDirectory walk starts here, so queries need it set. ShutdownInternal sets it
		/// back to null.
		/// </summary>
		private DirectoryNode rootDirectory;
		/// <summary>
		/// Guards the tree and both lookup tables for the lookup methods that take this lock.
		/// </summary>
		private object syncRoot = new object();
		private List<ArchiveFactory> factories = new List<ArchiveFactory>();
		/// <summary>
		/// Keyed by real path lowercased with '/' separators, the form GetArchive builds before its
		/// lookup.
		/// </summary>
		private Dictionary<string, Archive> archives = new Dictionary<string, Archive>();
		/// <summary>
		/// Keyed by virtual path lowercased with '/' separators, with an initial capacity of 256.
		/// </summary>
		private Dictionary<string, FileInfo> files = new Dictionary<string, FileInfo>(0x100);

		/// <summary>
		/// Returns true only for a directory node not flagged as existing on disk. For example, a
		/// node created for "maps" when ResourceDirectory/maps exists reports false. A missing path
		/// also reports false, because this lookup never creates nodes.
		/// </summary>
		internal bool ArchiveDirectoryExists(string path)
		{
			lock (syncRoot)
			{
				DirectoryNode node = GetDirectory(path, false);
				return ((node != null) && !node.RealFileSystemDirectory);
			}
		}

		private bool MatchesPattern(string name, string pattern)
		{
			if (pattern == StringTransforms.DecodeBase64Unicode("KgA="))
			{
				return true;
			}
			// Matching is case-insensitive because both strings are lowercased first. A '*'
			// matches any run of characters and every other character matches only itself. An
			// empty name matches only a pattern that is empty or all stars.
			name = name.ToLower();
			pattern = pattern.ToLower();
			int nameIndex = 0;
			int patternIndex = 0;
			// Setting starIndex to pattern.Length means no star has been seen, which the mismatch
			// branch below tests.
			int starIndex = pattern.Length;
			int markIndex = 0;
			while (nameIndex != name.Length)
			{
				if ((patternIndex != pattern.Length) && (pattern[patternIndex] == '*'))
				{
					// Remembers the most recent star and where its run begins so a later mismatch
					// can retry from it. Only the last star is kept.
					starIndex = patternIndex;
					patternIndex++;
					markIndex = nameIndex;
					// A star at the very end matches the whole rest of the name, so the scan jumps
					// to the end.
					if (patternIndex == pattern.Length)
					{
						nameIndex = name.Length;
					}
					continue;
				}
				if ((patternIndex != pattern.Length) && (pattern[patternIndex] == name[nameIndex]))
				{
					patternIndex++;
					nameIndex++;
					continue;
				}
				if (starIndex == pattern.Length)
				{
					return false;
				}
				// On a mismatch after a star, the star takes one more name character and the
				// pattern restarts just after the star.
				patternIndex = starIndex + 1;
				nameIndex = ++markIndex;
			}
			// Stars left at the end of the pattern match the empty rest of the name.
			while ((patternIndex != pattern.Length) && (pattern[patternIndex] == '*'))
			{
				patternIndex++;
			}
			return (patternIndex == pattern.Length) && (nameIndex == name.Length);
		}

		/// <summary>
		/// Subdirectories are visited before this node's own files, so deeper matches come first in
		/// the result. Each path is built from the caller's path prefix plus node names as first
		/// stored. For example, "Data" with "*.pak" yields "Data/Sub/b.pak" before "Data/a.pak".
		/// </summary>
		private void CollectFiles(string path, DirectoryNode node, string pattern, SearchOption searchOption, List<string> result)
		{
			if ((searchOption == SearchOption.AllDirectories) && (node.Children != null))
			{
				foreach (DirectoryNode child in node.Children.Values)
				{
					string childPath = Path.Combine(path, child.Name);
					CollectFiles(childPath, child, pattern, searchOption, result);
				}
			}
			if (node.Files != null)
			{
				for (int i = 0; i < node.Files.Count; i++)
				{
					string fileName = node.Files[i];
					if (MatchesPattern(fileName, pattern))
					{
						result.Add(Path.Combine(path, fileName));
					}
				}
			}
		}

		/// <summary>
		/// Real-file-system children are left out of the result but are still recursed into under
		/// AllDirectories, so archive-only directories beneath them are found.
		/// </summary>
		private void CollectDirectories(string path, DirectoryNode node, string pattern, SearchOption searchOption, List<string> result)
		{
			if (node.Children != null)
			{
				if (searchOption == SearchOption.AllDirectories)
				{
					foreach (DirectoryNode child in node.Children.Values)
					{
						string childPath = Path.Combine(path, child.Name);
						CollectDirectories(childPath, child, pattern, searchOption, result);
					}
				}
				foreach (DirectoryNode child in node.Children.Values)
				{
					if (child.RealFileSystemDirectory)
					{
						continue;
					}
					string name = child.Name;
					if (MatchesPattern(name, pattern))
					{
						result.Add(Path.Combine(path, name));
					}
				}
			}
		}

		/// <summary>
		/// Results are appended to the caller's list, and an unknown path leaves the list
		/// unchanged.
		/// </summary>
		internal void GetFiles(string path, string pattern, SearchOption searchOption, List<string> result)
		{
			lock (syncRoot)
			{
				DirectoryNode node = GetDirectory(path, false);
				if (node != null)
				{
					CollectFiles(path, node, pattern, searchOption, result);
				}
			}
		}

		internal void GetDirectories(string path, string pattern, SearchOption searchOption, List<string> result)
		{
			lock (syncRoot)
			{
				DirectoryNode node = GetDirectory(path, false);
				if (node != null)
				{
					CollectDirectories(path, node, pattern, searchOption, result);
				}
			}
		}

		/// <summary>
		/// Returns null when no entry exists. Otherwise the archive opens the file by its
		/// in-archive name while the lock is still held.
		/// </summary>
		public VirtualFileStream FileOpen(string virtualPath)
		{
			lock (syncRoot)
			{
				FileInfo info;
				if (GetFileInfo(virtualPath, out info))
				{
					return info.Archive.OnFileOpen(info.InArchiveFileName);
				}
				return null;
			}
		}

		static ArchiveManager()
		{
		}

		public ArchiveManager()
		{
		}

		public bool GetFileInfo(string virtualPath, out FileInfo fileInfo)
		{
			lock (syncRoot)
			{
				// Keys in the files map use '/' for both separators and lowercase, so either
				// separator finds them.
				string key = virtualPath.Replace('\\', '/').ToLower();
				return files.TryGetValue(key, out fileInfo);
			}
		}

		/// <summary>
		/// Normalizes the key the same way as the archives map is keyed, and returns null when the
		/// path is absent.
		/// </summary>
		public Archive GetArchive(string realPath)
		{
			lock (syncRoot)
			{
				string key = realPath.Replace('\\', '/').ToLower();
				Archive archive;
				if (archives.TryGetValue(key, out archive))
				{
					return archive;
				}
				return null;
			}
		}

		/// <summary>
		/// A read-only wrapper over the live list, so it reflects later additions and the clear
		/// done at shutdown.
		/// </summary>
		public ReadOnlyCollection<ArchiveFactory> Factories
		{
			get
			{
				return factories.AsReadOnly();
			}
		}

		public IEnumerable<Archive> Archives
		{
			get
			{
				return archives.Values;
			}
		}

		public static ArchiveManager Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// On failure, Shutdown disposes whatever setup already created and resets instance, so the
		/// assertion does not block a later Init call.
		/// </summary>
		internal static bool Init()
		{
			Trace.Assert(instance == null, StringTransforms.DecodeBase64Unicode("QQByAGMAaABpAHYAZQBNAGEAbgBhAGcAZQByADoAIABpAG4AcwB0AGEAbgBjAGUAIAA9AD0AIABuAHUAbABsAC4A"));
			instance = new ArchiveManager();
			if (!instance.InitInternal())
			{
				Shutdown();
				return false;
			}
			return true;
		}

		private Assembly FindLoadedAssembly(AssemblyName name)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.FullName == name.FullName)
				{
					return assembly;
				}
			}
			return null;
		}

		/// <summary>
		/// Runs the two setup steps in order and stops at the first one that returns false.
		/// </summary>
		private bool InitInternal()
		{
			if (!CreateRootAndFactories())
			{
				return false;
			}
			if (!LoadArchives())
			{
				return false;
			}
			return true;
		}

		internal static void Shutdown()
		{
			if (instance != null)
			{
				instance.ShutdownInternal();
				instance = null;
			}
		}

		/// <summary>
		/// Archives are disposed before factories, and each collection is cleared so nothing
		/// disposed stays reachable.
		/// </summary>
		private void ShutdownInternal()
		{
			rootDirectory = null;
			foreach (Archive archive in archives.Values)
			{
				archive.Dispose();
			}
			archives.Clear();
			foreach (ArchiveFactory factory in factories)
			{
				factory.Dispose();
			}
			factories.Clear();
		}

		/// <summary>
		/// Splitting on both separators and dropping empty segments makes "a//b/" resolve like
		/// "a/b", and an empty path returns the root. Child keys are lowercased while Name keeps
		/// the segment's casing. With create set, each missing node is added and flagged as real
		/// when the same relative path exists under ResourceDirectory.
		/// </summary>
		private ArchiveManager.DirectoryNode GetDirectory(string path, bool create)
		{
			string[] segments = path.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
			string relativePath = "";
			DirectoryNode current = rootDirectory;
			DirectoryNode child = null;
			foreach (string segment in segments)
			{
				relativePath = Path.Combine(relativePath, segment);
				child = null;
				string key = segment.ToLower();
				if ((current.Children != null) && current.Children.TryGetValue(key, out child))
				{
					current = child;
					continue;
				}
				if (!create)
				{
					return null;
				}
				string realPath = Path.Combine(VirtualFileSystem.ResourceDirectory, relativePath);
				bool realDirectory = Directory.Exists(realPath);
				child = new DirectoryNode(segment, realDirectory);
				if (current.Children == null)
				{
					// The field is written directly because Children has no setter.
					current.children = new Dictionary<string, DirectoryNode>();
				}
				current.Children.Add(key, child);
				current = child;
			}
			return current;
		}

		/// <summary>
		/// When GetFileInfo finds nothing, the out value is the default struct, whose Archive is
		/// null.
		/// </summary>
		public struct FileInfo
		{
			private string fileName;
			private Archive archive;
			private string inArchiveFileName;
			private long length;

			static FileInfo()
			{
			}

			public FileInfo(string fileName, Archive archive, string inArchiveFileName, long length)
			{
				this.fileName = fileName;
				this.archive = archive;
				this.inArchiveFileName = inArchiveFileName;
				this.length = length;
			}

			public string FileName
			{
				get
				{
					return this.fileName;
				}
			}
			public Archive Archive
			{
				get
				{
					return this.archive;
				}
			}
			public string InArchiveFileName
			{
				get
				{
					return this.inArchiveFileName;
				}
			}
			public long Length
			{
				get
				{
					return this.length;
				}
			}
		}

		/// <summary>
		/// Files and Children stay null until something fills them, so every walker checks for null
		/// before reading them.
		/// </summary>
		private class DirectoryNode
		{
			internal string name;
			internal bool realFileSystemDirectory;
			internal List<string> files;
			internal Dictionary<string, ArchiveManager.DirectoryNode> children;

			static DirectoryNode()
			{
			}

			public DirectoryNode(string name, bool realFileSystemDirectory)
			{
				this.name = name;
				this.realFileSystemDirectory = realFileSystemDirectory;
			}

			public string Name
			{
				get
				{
					return this.name;
				}
			}

			public bool RealFileSystemDirectory
			{
				get
				{
					return this.realFileSystemDirectory;
				}
			}

			public List<string> Files
			{
				get
				{
					return this.files;
				}
			}

			public Dictionary<string, ArchiveManager.DirectoryNode> Children
			{
				get
				{
					return this.children;
				}
			}
		}
	}
}
