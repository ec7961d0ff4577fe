/*
 * Keeps one process-wide manager that loads UI control declaration files from the virtual file
 * system and caches their parsed text blocks. InitializeInstance must run before Instance is used,
 * and it asserts that no instance exists yet. CreateControl normalizes the path, gets the
 * declaration block through GetDeclarationTextBlock, and builds the control from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Engine.FileSystem;
using Engine.Renderer;

namespace Engine.UISystem
{
	/// <summary>
	/// Represents information about the UI controls.
	/// </summary>
	public partial class ControlDeclarationManager
	{
		static ControlDeclarationManager instance;
		Dictionary<string, TextBlock> textBlocks = new Dictionary<string, TextBlock>();

		///<summary>
		/// Constructor.
		///</summary>
		public ControlDeclarationManager()
		{
		}

		internal static void InitializeInstance()
		{
			Trace.Assert( instance == null );
			instance = new ControlDeclarationManager();
			instance.Init();
		}

		internal static void ReleaseInstance()
		{
			if( instance != null )
			{
				instance.Shutdown();
				instance = null;
			}
		}

		/// <summary>
		/// Gets the instance of manager.
		/// </summary>
		public static ControlDeclarationManager Instance
		{
			get { return instance; }
		}

		void Init()
		{
		}

		void Shutdown()
		{
		}

		public TextBlock GetDeclarationTextBlock( string declarationFileName )
		{
			string lowerCase = declarationFileName.ToLower();
			TextBlock textBlock;
			// The key is lower-cased, so "UI/A.gui" and "ui/a.gui" share one entry. Missing or
			// unparsable files are not cached and are retried on each call.
			if( !textBlocks.TryGetValue( lowerCase, out textBlock ) )
			{
				if( VirtualFile.Exists( declarationFileName ) )
				{
					textBlock = TextBlockUtils.LoadFromVirtualFile( declarationFileName );
					if( textBlock == null )
						return null;
					textBlocks.Add( lowerCase, textBlock );
				}
				else
					return null;
			}

			// A file stays cached even when it fails this check, so the error is logged on every
			// later request for it.
			if( textBlock.Childs.Count != 1 )
			{
				Log.Error( StringHelpers.DecodeBase64Unicode( "SQBuAHYAYQBsAGkAZAAgAGcAdQBpACAAZABlAGMAbABhAHIAYQB0AGkAbwBuACAAIgB7ADAAfQAiAC4A" ),
					declarationFileName );
				return null;
			}

			return textBlock.Childs[ 0 ];
		}

		public EControl CreateControl( string declarationFileName )
		{
			// With this, "a/b.gui" and "a\b.gui" map to the same cache key.
			string fileName = declarationFileName.Replace( '/', '\\' );

			TextBlock declaration = GetDeclarationTextBlock( fileName );
			if( declaration == null )
				return null;

			EControl control = CreateControlFromDeclaration( declaration, fileName, fileName );
			if( control != null )
				control.FileNameDeclared = fileName;
			return control;
		}

		/// <summary>
		/// Clears the cached declarations.
		/// </summary>
		public void ClearAll()
		{
			// After clearing, later requests reload declarations from their files.
			textBlocks.Clear();
		}
	}
}
