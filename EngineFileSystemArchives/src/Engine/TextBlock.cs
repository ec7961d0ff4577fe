using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Engine
{
	/// <summary>
	/// A named block of text data: attributes (name = value, in the order they were set) and child
	/// blocks. The text form is <c>name [data] { attribute = value  child { ... } }</c>; words that
	/// hold spaces, braces, '=', quotes or start a comment are written in quotes.
	/// </summary>
	public class TextBlock
	{
		string name;
		string data;
		List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
		List<TextBlock> children = new List<TextBlock>();
		ReadOnlyCollection<TextBlock> childrenAsReadOnly;

		public TextBlock()
		{
			childrenAsReadOnly = children.AsReadOnly();
		}

		public string Name
		{
			get { return name; }
		}

		public string Data
		{
			get { return data; }
		}

		public ReadOnlyCollection<TextBlock> Childs
		{
			get { return childrenAsReadOnly; }
		}

		/// <summary>
		/// Returns the first child with this name, or null.
		/// </summary>
		public TextBlock FindChild( string name )
		{
			foreach( TextBlock child in children )
				if( child.name == name )
					return child;
			return null;
		}

		public TextBlock AddChild( string name, string data = "" )
		{
			TextBlock child = new TextBlock();
			child.name = name;
			child.data = data;
			children.Add( child );
			return child;
		}

		int FindAttribute( string name )
		{
			for( int n = 0; n < attributes.Count; n++ )
				if( attributes[ n ].Key == name )
					return n;
			return -1;
		}

		public bool IsAttributeExist( string name )
		{
			return FindAttribute( name ) != -1;
		}

		/// <summary>
		/// Returns the value, or defaultValue ("" unless given) when the attribute is absent.
		/// </summary>
		public string GetAttribute( string name, string defaultValue = "" )
		{
			int index = FindAttribute( name );
			return index != -1 ? attributes[ index ].Value : defaultValue;
		}

		public void SetAttribute( string name, string value )
		{
			int index = FindAttribute( name );
			if( index != -1 )
				attributes[ index ] = new KeyValuePair<string, string>( name, value );
			else
				attributes.Add( new KeyValuePair<string, string>( name, value ) );
		}

		/// <summary>
		/// Writes the attributes and children of this block (not its own name), in the form that
		/// TextBlockUtils reads back.
		/// </summary>
		public string DumpToString()
		{
			StringBuilder builder = new StringBuilder();
			Dump( builder, "" );
			return builder.ToString();
		}

		void Dump( StringBuilder builder, string indent )
		{
			foreach( KeyValuePair<string, string> attribute in attributes )
				builder.AppendFormat( "{0}{1} = {2}\r\n", indent, Quote( attribute.Key ), Quote( attribute.Value ) );
			foreach( TextBlock child in children )
			{
				builder.Append( indent ).Append( Quote( child.name ) );
				if( !string.IsNullOrEmpty( child.data ) )
					builder.Append( ' ' ).Append( Quote( child.data ) );
				builder.AppendFormat( "\r\n{0}{{\r\n", indent );
				child.Dump( builder, indent + "\t" );
				builder.AppendFormat( "{0}}}\r\n", indent );
			}
		}

		static string Quote( string text )
		{
			if( text == null )
				text = "";
			if( text != "" && !text.StartsWith( "//" ) && text.IndexOfAny( new char[] { ' ', '\t', '\r', '\n', '{', '}', '=', '"' } ) == -1 )
				return text;
			return "\"" + text.Replace( "\\", "\\\\" ).Replace( "\"", "\\\"" ).Replace( "\r", "\\r" ).Replace( "\n", "\\n" ) + "\"";
		}
	}
}
