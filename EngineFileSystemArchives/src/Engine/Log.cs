using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Engine
{
	/// <summary>
	/// The engine log. Each message is printed to stdout at once (InvisibleInfo excepted) and cached
	/// for the log file Logs/&lt;program&gt;.log beside the program; _FlushCachedLog appends the cache
	/// to that file, and errors and fatal messages flush it at once. Fatal does not stop the program.
	/// </summary>
	public static class Log
	{
		static readonly object syncRoot = new object();
		static StringBuilder cache = new StringBuilder();
		static string fileName;

		static Log()
		{
			AppDomain.CurrentDomain.ProcessExit += delegate( object sender, EventArgs e ) { _FlushCachedLog(); };
		}

		public static void Info( string format, params object[] args )
		{
			Write( "", format, args, true, false );
		}

		public static void InvisibleInfo( string format, params object[] args )
		{
			Write( "", format, args, false, false );
		}

		public static void Warning( string format, params object[] args )
		{
			Write( "Warning: ", format, args, true, false );
		}

		public static void Error( string format, params object[] args )
		{
			Write( "Error: ", format, args, true, true );
		}

		public static void Fatal( string format, params object[] args )
		{
			Write( "Fatal: ", format, args, true, true );
		}

		static void Write( string prefix, string format, object[] args, bool visible, bool flush )
		{
			// Without arguments the text is taken as it is, so braces in it need no escaping.
			string text = prefix + ( args != null && args.Length != 0 ? string.Format( format, args ) : format );
			lock( syncRoot )
			{
				if( visible )
					Console.WriteLine( text );
				cache.AppendLine( DateTime.Now.ToString( "HH:mm:ss " ) + text );
			}
			if( flush )
				_FlushCachedLog();
		}

		public static void _FlushCachedLog()
		{
			lock( syncRoot )
			{
				if( cache.Length == 0 )
					return;
				try
				{
					// The file is started afresh by the first flush of each run.
					if( fileName == null )
					{
						Assembly entry = Assembly.GetEntryAssembly();
						string name = entry != null ? entry.GetName().Name : "Engine";
						string directory = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Logs" );
						Directory.CreateDirectory( directory );
						fileName = Path.Combine( directory, name + ".log" );
						File.WriteAllText( fileName, "" );
					}
					File.AppendAllText( fileName, cache.ToString() );
				}
				catch( IOException ) { }
				catch( UnauthorizedAccessException ) { }
				cache.Length = 0;
			}
		}
	}
}
