using System;
using System.IO;
using System.Text;
using Engine.FileSystem;

namespace Engine
{
	/// <summary>
	/// Reads text block files (the form TextBlock.DumpToString writes; "//" starts a comment
	/// that runs to the end of the line). The file holds the attributes and children of an
	/// unnamed root block, which is returned.
	/// </summary>
	public static class TextBlockUtils
	{
		/// <summary>
		/// Returns null with the reason in error when the file is missing, unreadable or malformed.
		/// </summary>
		public static TextBlock LoadFromRealFile( string path, out string error )
		{
			string text;
			try
			{
				text = File.ReadAllText( path );
			}
			catch( Exception e )
			{
				error = string.Format( "Cannot read \"{0}\": {1}", path, e.Message );
				return null;
			}
			return Parse( text, path, out error );
		}

		/// <summary>
		/// Returns null when the file does not exist; a malformed file is logged as an error and
		/// also gives null.
		/// </summary>
		public static TextBlock LoadFromVirtualFile( string path )
		{
			if( !VirtualFile.Exists( path ) )
				return null;
			string text, error;
			using( StreamReader reader = new StreamReader( VirtualFile.Open( path ) ) )
				text = reader.ReadToEnd();
			TextBlock block = Parse( text, path, out error );
			if( block == null )
				Log.Error( error );
			return block;
		}

		static TextBlock Parse( string text, string fileName, out string error )
		{
			Parser parser = new Parser();
			parser.text = text;
			TextBlock root = new TextBlock();
			error = parser.ParseBlock( root, true );
			if( error == null )
				return root;
			error = string.Format( "Invalid text block file \"{0}\", line {1}: {2}", fileName, parser.line, error );
			return null;
		}

		class Parser
		{
			internal string text;
			internal int line = 1;
			int position;

			// Returns null at the end of the text; "{", "}" and "=" alone; any other word with
			// quoted set true when it was in quotes. A word in quotes that is not closed throws.
			string NextToken( out bool quoted )
			{
				quoted = false;
				while( position < text.Length )
				{
					char c = text[ position ];
					if( c == '\n' )
						line++;
					if( char.IsWhiteSpace( c ) )
						position++;
					else if( c == '/' && position + 1 < text.Length && text[ position + 1 ] == '/' )
					{
						while( position < text.Length && text[ position ] != '\n' )
							position++;
					}
					else
						break;
				}
				if( position == text.Length )
					return null;
				char first = text[ position ];
				if( first == '{' || first == '}' || first == '=' )
				{
					position++;
					return first.ToString();
				}
				StringBuilder word = new StringBuilder();
				if( first != '"' )
				{
					while( position < text.Length && !char.IsWhiteSpace( text[ position ] ) && "{}=\"".IndexOf( text[ position ] ) == -1 )
						word.Append( text[ position++ ] );
					return word.ToString();
				}
				quoted = true;
				for( position++; position < text.Length && text[ position ] != '"'; position++ )
				{
					char c = text[ position ];
					if( c == '\n' )
						line++;
					if( c == '\\' && position + 1 < text.Length )
					{
						c = text[ ++position ];
						c = c == 'n' ? '\n' : ( c == 'r' ? '\r' : c );
					}
					word.Append( c );
				}
				if( position == text.Length )
					throw new FormatException( "a quoted word is not closed" );
				position++;
				return word.ToString();
			}

			static bool IsWord( string token, bool quoted )
			{
				return token != null && ( quoted || ( token != "{" && token != "}" && token != "=" ) );
			}

			// Reads attributes and children up to the closing brace (or the end of the text for the
			// root). Returns null, or the error.
			internal string ParseBlock( TextBlock block, bool root )
			{
				try
				{
					while( true )
					{
						bool quoted;
						string name = NextToken( out quoted );
						if( name == null )
							return root ? null : "'}' expected before the end of the file";
						if( name == "}" && !quoted )
						{
							if( root )
								return "'}' without a block";
							return null;
						}
						if( !IsWord( name, quoted ) )
							return string.Format( "unexpected '{0}'", name );

						string token = NextToken( out quoted );
						if( token == "=" && !quoted )
						{
							string value = NextToken( out quoted );
							if( !IsWord( value, quoted ) )
								return string.Format( "a value is expected after '{0} ='", name );
							block.SetAttribute( name, value );
							continue;
						}
						string data = "";
						if( IsWord( token, quoted ) )
						{
							data = token;
							token = NextToken( out quoted );
						}
						if( token != "{" || quoted )
							return string.Format( "'=' or '{{' expected after '{0}'", name );
						string error = ParseBlock( block.AddChild( name, data ), false );
						if( error != null )
							return error;
					}
				}
				catch( FormatException e )
				{
					return e.Message;
				}
			}
		}
	}
}
