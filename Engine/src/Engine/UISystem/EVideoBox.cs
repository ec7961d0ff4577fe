/*
 * Plays an Ogg Theora video inside a UI control and draws its current frame as the control's
 * background quad. InternalLoad creates the player when a file name is set while a control manager
 * exists, on attach, or on the first tick. DisposePlayer releases it on detach and before every
 * load. OnTick advances decoding and, under a 3D control manager, moves the sound to that
 * manager's position; OnRenderUI refreshes the frame texture and draws it.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using Audio.OggPlayback;
using TheoraPlayback;

namespace Engine.UISystem
{
	public class EVideoBox : EControl
	{
		string fileName;

		bool loop = false;
		bool pause = false;

		/// <summary>
		/// Null whenever nothing is loaded or loading failed, so most members check it before use.
		/// </summary>
		OggStreamPlayer playingInstance = null;
		/// <summary>
		/// Set from the decoder after a successful load but not cleared by DisposePlayer, so
		/// rendering also checks the player.
		/// </summary>
		Engine.Renderer.Texture texture;

		bool noLogErrorAtLoading;

		/// <summary>
		/// Lets the first tick load the video when the setter and attach both ran without a control
		/// manager.
		/// </summary>
		bool firstTick = true;

		/////////////////////////////////////////

		[Category( "Video" )]
		[Editor( typeof( EditorSoundUITypeEditor ), typeof( UITypeEditor ) )]
		[Serialize]
		[LogicSystemBrowsable( true )]
		public string FileName
		{
			get { return fileName; }
			set
			{
				if( fileName == value )
					return;
				fileName = value;

				var manager = GetControlManager;
				// Without a manager the load waits for OnAttach or the first tick.
				if( manager == null )
					return;
				InternalLoad();
			}
		}

		[DefaultValue( false )]
		[Category( "Video" )]
		[Serialize]
		[LogicSystemBrowsable( true )]
		public bool Loop
		{
			get { return loop; }
			set
			{
				loop = value;
			}
		}


		[DefaultValue( false )]
		[Category( "Video" )]
		[Serialize]
		[LogicSystemBrowsable( true )]
		public bool Pause
		{
			get { return pause; }
			set
			{
				pause = value;

				if( playingInstance != null )
				{
					// Unpausing a finished, non-looping video restarts it from the beginning
					// through Reload.
					if( !pause && !Loop && IsEndOfFile() )
					{
						Reload();
					}

					// A reload that fails leaves no player.
					if( playingInstance != null )
						playingInstance.SetPaused( pause );
				}
			}
		}

		/////////////////////////////////////////

		protected override void OnAttach()
		{
			base.OnAttach();

			var manager = GetControlManager;
			if( manager == null )
				return;

			if( playingInstance == null )
				InternalLoad();
		}

		protected override void OnDetach()
		{
			DisposePlayer();
			base.OnDetach();
		}

		void InternalLoad()
		{
			DisposePlayer();
			if( string.IsNullOrEmpty( FileName ) )
				return;

			VirtualFileStream stream = null;
			try
			{
				stream = VirtualFile.Open( FileName );
				playingInstance = new OggStreamPlayer();
				// Under a 3D control manager the player is set up for 3D sound, which
				// UpdateSoundPosition keeps at the manager's position.
				bool in3d = GetControlManager is In3dControlManager;
				playingInstance.Initialize( stream, new TheoraVideo.TheoraVideoTexture(), new VideoLoadOptions(), in3d );
			}
			catch( Exception e )
			{
				// The warning is logged unless suppressed; then the partly built player and the
				// opened stream are released, leaving no player.
				if( !noLogErrorAtLoading )
				{
					Log.Warning( string.Format( StringHelpers.DecodeBase64Unicode( "VgBpAGQAZQBvAEIAbwB4ADoAIABFAHIAcgBvAHIAOgAgAHsAMAB9ACAAKAB7ADEAfQApAA==" ), e.Message, FileName ) );
				}

				if( playingInstance != null )
				{
					playingInstance.Dispose();
					playingInstance = null;
				}

				if( stream != null )
					stream.Close();

				return;
			}

			// A player without a decoder is dropped so later code can cast Decoder without
			// checking it.
			if( playingInstance.Decoder == null )
			{
				playingInstance.Dispose();
				playingInstance = null;
			}

			if( playingInstance != null )
			{
				UpdateSoundPosition();

				texture = ( (TheoraVideo.TheoraVideoTexture)playingInstance.Decoder ).GetTexture();

				// Applies the current Pause value so a video loaded while paused does not start
				// playing.
				playingInstance.SetPaused( Pause );
			}
		}

		void DisposePlayer()
		{
			if( playingInstance != null )
			{
				playingInstance.Dispose();
				playingInstance = null;
			}
		}

		void UpdateSoundPosition()
		{
			if( playingInstance != null && GetControlManager is In3dControlManager manager )
				playingInstance.SetSoundPosition( manager.Position3D );
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );

			if( firstTick )
			{
				if( playingInstance == null )
					InternalLoad();
				firstTick = false;
			}

			if( playingInstance != null && !Pause )
			{
				playingInstance.Update( delta );

				UpdateSoundPosition();

				// Looping is a full reload once the stream ends.
				if( Loop && playingInstance.EndOfStream )
					Reload();
			}
		}

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			base.OnRenderUI( renderer );

			if( playingInstance != null && !Pause )
				( (TheoraVideo.TheoraVideoTexture)playingInstance.Decoder ).UpdateTexture();

			// A fully transparent black back color is treated as unset, and the frame is then
			// drawn with white so the video shows unchanged.
			bool transparentBack = BackColor == new ColorValue( 0, 0, 0, 0 );

			if( texture == null || playingInstance == null )
				return;

			if( BackColor.Alpha > 0 || transparentBack )
			{
				Rect textureCoords = BackTextureCoord;

				//scale
				{
					var textureSize = texture.Size.ToVec2();
					var videoSize = playingInstance.Decoder.GetFrameSize().ToVec2();
					// When the texture is larger than the frame, the right and bottom coordinates
					// shrink to cover only the frame: a 640x360 frame in a 1024x512 texture gives
					// a scale of 0.625 by about 0.703.
					var scale = videoSize / textureSize;
					textureCoords.Right = textureCoords.Right * scale.X;
					textureCoords.Bottom = textureCoords.Bottom * scale.Y;
				}

				if( BackTextureTile )
				{
					if( texture != null )
					{
						// Tile mode replaces the coordinates with a span centered on 0.5, sized by
						// screen size over texture size, so the frame scaling above is lost.
						var texSize = ControlsWorld.Instance.ScreenTextureBaseSize / texture.Size.ToVec2() * GetScreenSize();
						textureCoords = new Rect( -texSize * 0.5f, texSize * 0.5f ) + new Vec2( 0.5f, 0.5f );
					}
				}

				var color = ( transparentBack ? new ColorValue( 1, 1, 1 ) : BackColor ) * GetTotalColorMultiplier();
				color.Clamp( new ColorValue( 0, 0, 0, 0 ), new ColorValue( 1, 1, 1, 1 ) );

				var clipRectangle = new Rect( 0, 0, 1, 1 );
				// Starts from the whole screen and is narrowed by the parent controls.
				GetScreenRectangleRecursive( ref clipRectangle );
				renderer.AddQuad( GetScreenRectangle(), textureCoords, texture, color, !BackTextureTile, clipRectangle );
			}
		}

		public bool IsLoaded()
		{
			return playingInstance != null;
		}

		public bool IsEndOfFile()
		{
			if( playingInstance == null )
				return false;
			return playingInstance.EndOfStream;
		}

		///////

		public void Reload()
		{
			// The empty name disposes the player through the setter, and restoring the name loads
			// it anew; setting the same name directly would be skipped by the equality check.
			string fileName = FileName;
			FileName = "";
			FileName = fileName;
		}

		///////

		[Browsable( false )]
		public Vec2i VideoSize
		{
			get
			{
				// Gives zero when nothing is loaded.
				if( playingInstance == null || playingInstance.Decoder == null )
					return Vec2i.Zero;
				return ( (TheoraVideo.TheoraVideoTexture)playingInstance.Decoder ).GetSize();
			}
		}

		protected override System.Drawing.Image OnGetEditorIcon()
		{
			return global::UISystem.Properties.Resources.GetBitmapTen();
		}

		/// <summary>
		/// When true, load failures are not logged.
		/// </summary>
		public bool NoLogErrorAtLoading { get { return noLogErrorAtLoading; } set { noLogErrorAtLoading = value; } }
	}
}
