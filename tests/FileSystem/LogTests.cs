/*
 * Writes a warning, an invisible info line and a formatted error through Log, each tagged with a
 * fresh GUID marker, and finds all three in the .log files under the program's Logs folder.
 */
using System;
using System.IO;
using System.Linq;
using Engine;
using Xunit;

namespace Tests.FileSystem
{
	public class LogTests
	{
		[Fact]
		public void MessagesReachTheLogFile()
		{
			string marker = Guid.NewGuid().ToString( "N" );
			// The braces pass through unchanged because a message without arguments is not
			// formatted.
			Log.Warning( "{" + marker + "} kept as it is" );
			Log.InvisibleInfo( "invisible " + marker );
			Log.Error( "error {0} {1}", marker, 5 );
			string text = string.Concat( Directory.GetFiles( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Logs" ), "*.log" )
				.Select( f => File.ReadAllText( f ) ) );
			Assert.Contains( "Warning: {" + marker + "} kept as it is", text );
			Assert.Contains( "invisible " + marker, text );
			Assert.Contains( "Error: error " + marker + " 5", text );
		}
	}
}
