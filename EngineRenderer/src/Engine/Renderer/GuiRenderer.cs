/*
 * Collects a frame's 2D drawing requests (quads, text, lines and triangle lists) as Action objects
 * in the actions list, each one obtained from an ActionCache that pools Action objects and
 * pointers to unmanaged renderables, grouped by draw type. The public Add overloads fill in
 * default arguments and forward to one full overload per kind. That overload returns early while
 * the device is lost, widens or clips the input, converts the color, then asks the cache for an
 * action and appends any non-null result. Clear recycles cached actions whose lastUsed flag is
 * unset and empties the list. Device lost or restored events, and removal of a texture that any
 * action still references, destroy every cached buffer. The constructor registers the renderer
 * with RendererWorld and allocates unmanaged transform data, which Dispose frees before
 * unregistering.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using Engine.FileSystem;
using Engine.Utils;
using Engine.MathEx;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// 2D renderer.
	/// </summary>
	[LogicSystemBrowsable( true )]
	public partial class GuiRenderer : IDisposable
	{
		/// <summary>
		/// Vertex type taken by AddTriangles; every three consecutive vertices form one triangle.
		/// </summary>
		public struct TriangleVertex
		{
			Vec2 position;
			ColorValue color;
			Vec2 texCoord;

			/// <summary>
			/// Chaining to the parameterless constructor zeroes every field first, so texCoord is
			/// left at zero when no texture coordinate is given.
			/// </summary>
			public TriangleVertex( Vec2 position, ColorValue color )
				: this()
			{
				this.position = position;
				this.color = color;
			}

			public TriangleVertex( Vec2 position, ColorValue color, Vec2 texCoord )
			{
				this.position = position;
				this.color = color;
				this.texCoord = texCoord;
			}

			public Vec2 Position
			{
				get { return position; }
				set { position = value; }
			}

			public ColorValue Color
			{
				get { return color; }
				set { color = value; }
			}

			public Vec2 TexCoord
			{
				get { return texCoord; }
				set { texCoord = value; }
			}
		}

		/// <summary>
		/// Fixed by the constructor; it selects the transform scale of 2 versus 1, the screen
		/// render queue listener, clip widening in AddQuad and aspect correction in AddLine.
		/// </summary>
		internal bool isScreen;

		/// <summary>
		/// Pre-incremented from a shared RenderSystem counter, so each renderer gets the next
		/// number after the last one assigned.
		/// </summary>
		internal long uniqueIdentifier;
		internal int materialsCreateCounter;

		internal Font defaultFont;

		//screen at final
		internal GuiRendererRenderQueueListener screenRenderQueueListener;

		internal bool allowCorrectAspectRatio;
		internal bool applyPostEffectsToScreenRenderer;

		/// <summary>
		/// Unmanaged block allocated with AllocHGlobal in the constructor; DeleteUnmanagedResources
		/// frees it and sets it to null.
		/// </summary>
		internal unsafe GuiRendererItemRenderable.TransformData* transformData;

		internal bool lastFrameRendered;

		/// <summary>
		/// Set at the end of DeleteUnmanagedResources so a second Dispose call releases nothing
		/// twice.
		/// </summary>
		internal bool disposed;

		/// <summary>
		/// One recorded draw request; which fields matter depends on type. renderable points to an
		/// unmanaged renderable taken from the cache, and lastUsed tells the sweep in ActionCache
		/// whether to keep the action.
		/// </summary>
		internal class Action
		{
			public enum Type : byte
			{
				Quad = 0,
				Text = 1,
				Line = 2,
				Triangles = 3,
			}

			public Type type;
			public Rect rectangle;
			public Rect textureCoordRectangle;
			public bool clamp;
			public Texture texture;
			public string text;
			public uint color;
			public Rect clipRectangle;
			public bool correctAspectRatio;
			public Vec2 position;
			public unsafe GuiRendererItemRenderable* renderable;
			public bool lastUsed;
		}

		internal partial class ActionCache
		{
			private GuiRenderer owner;

			/// <summary>
			/// Each draw type has its own stack of free renderable pointers and its own dictionary
			/// from an int key to the list of cached actions.
			/// </summary>
			Stack<IntPtr> freeQuadRenderables;
			Stack<IntPtr> freeTextRenderables;
			Stack<IntPtr> freeLineRenderables;
			Stack<IntPtr> freeTrianglesRenderables;

			Dictionary<int, List<Action>> quadCache;
			Dictionary<int, List<Action>> textCache;
			Dictionary<int, List<Action>> lineCache;
			Dictionary<int, List<Action>> trianglesCache;

			/// <summary>
			/// Recycled Action objects, shared by all four draw types.
			/// </summary>
			readonly Stack<Action> freeActions = new Stack<Action>();
			/// <summary>
			/// Scratch list of keys to drop, reused between sweeps to avoid allocating.
			/// </summary>
			readonly List<int> tempList = new List<int>();

			public ActionCache( GuiRenderer owner )
			{
				this.owner = owner;

				freeQuadRenderables = new Stack<IntPtr>();
				freeTextRenderables = new Stack<IntPtr>();
				freeLineRenderables = new Stack<IntPtr>();
				freeTrianglesRenderables = new Stack<IntPtr>();

				quadCache = new Dictionary<int, List<Action>>();
				textCache = new Dictionary<int, List<Action>>();
				lineCache = new Dictionary<int, List<Action>>();
				trianglesCache = new Dictionary<int, List<Action>>();
			}

			/// <summary>
			/// Sweeps one cache. Example: a list [A used, B unused, C used] pushes B's renderable
			/// pointer onto the free stack, returns B to freeActions, removes it, then resets the
			/// flags of A and C to false. A key whose list ends up empty is dropped.
			/// </summary>
			unsafe void RemoveNotUsedActionsAndResetLastUsedFlag( Dictionary<int, List<Action>> cache,
				Stack<IntPtr> freeRenderables )
			{
				foreach( var item in cache )
				{
					List<Action> list = item.Value;

					//remove not used actions, reset lastUsed

					for( int n = 0; n < list.Count; n++ )
					{
						Action action = list[ n ];

						if( !action.lastUsed )
						{
							//need to remove action

							IntPtr renderable = new IntPtr( action.renderable );
							freeRenderables.Push( renderable );
							// The recycled Action no longer points at a renderable that now sits
							// on the free stack.
							action.renderable = null;

							freeActions.Push( action );
							list.RemoveAt( n );
							// RemoveAt shifts the next element into slot n, so n is stepped back
							// to check that element as well.
							n--;
						}
						else
						{
							action.lastUsed = false;
						}
					}

					//remove cache element if list is empty

					if( list.Count == 0 )
						tempList.Add( item.Key );
				}

				// Keys are removed only after the enumeration, because changing a Dictionary while
				// enumerating it throws InvalidOperationException.
				foreach( var key in tempList )
					cache.Remove( key );

				tempList.Clear();
			}

			public void RemoveNotUsedActionsAndResetLastUsedFlag()
			{
				RemoveNotUsedActionsAndResetLastUsedFlag( quadCache, freeQuadRenderables );
				RemoveNotUsedActionsAndResetLastUsedFlag( textCache, freeTextRenderables );
				RemoveNotUsedActionsAndResetLastUsedFlag( lineCache, freeLineRenderables );
				RemoveNotUsedActionsAndResetLastUsedFlag( trianglesCache, freeTrianglesRenderables );
			}

			[return: MarshalAs( UnmanagedType.U1 )]
			public bool IsContainsTexture( Texture texture )
			{
				// Pooled actions are checked too, because the sweep clears only renderable and
				// leaves texture set, so a recycled action can still hold the texture.
				foreach( Action action in freeActions )
				{
					if( action.texture == texture )
						return true;
				}

				foreach( var item in quadCache.Values )
				{
					foreach( Action action in item )
					{
						if( action.texture == texture )
							return true;
					}
				}

				foreach( var item in textCache.Values )
				{
					foreach( Action action in item )
					{
						if( action.texture == texture )
							return true;
					}
				}

				foreach( var item in lineCache.Values )
				{
					foreach( Action action in item )
					{
						if( action.texture == texture )
							return true;
					}
				}

				foreach( var item in trianglesCache.Values )
				{
					foreach( Action action in item )
					{
						if( action.texture == texture )
							return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Pops a pooled Action, or creates one if the pool is empty. A popped action keeps its
			/// old field values until the caller overwrites them.
			/// </summary>
			Action GetFreeAction()
			{
				if( freeActions.Count == 0 )
					freeActions.Push( new Action() );

				return freeActions.Pop();
			}
		}

		internal ActionCache actionCache;

		/// <summary>
		/// Actions to draw this frame, in the order the Add calls were made.
		/// </summary>
		internal readonly List<Action> actions = new List<Action>();

		public GuiRenderer( [MarshalAs( UnmanagedType.U1 )]bool isScreen )
		{
			this.isScreen = isScreen;

			// The counter is incremented before it is read.
			uniqueIdentifier = ++RenderSystem.nextGuiRendererUniqueIdentifier;

			InitInternal();

			RendererWorld.Instance.guiRenderers.Add( this );

			unsafe
			{
				// If initialising the fields throws, the catch block frees the block and rethrows,
				// so the allocation is not leaked.
				GuiRendererItemRenderable.TransformData* pointer = (GuiRendererItemRenderable.TransformData*)
					Marshal.AllocHGlobal( sizeof( GuiRendererItemRenderable.TransformData ) ).ToPointer();
				try
				{
					transformData = pointer;
					transformData->position = new Ogre.Vector3();
					// Ogre's quaternion constructor takes w first, so (1, 0, 0, 0) is the identity
					// rotation.
					transformData->orientation = new Ogre.Quaternion( 1.0f, 0.0f, 0.0f, 0.0f );
					transformData->worldMatrix = new Ogre.Matrix4();
				}
				catch
				{
					Marshal.FreeHGlobal( new IntPtr( pointer ) );
					throw;
				}
			}

			if( isScreen )
			{
				//2 for supporting aspect ratio != 4/3
				Vec3 scale = new Vec3( 2, 2, 2 );
				SetTransform( Vec3.Zero, Quat.Identity, scale );
			}
			else
			{
				Vec3 scale = new Vec3( 1, 1, 1 );
				SetTransform( Vec3.Zero, Quat.Identity, scale );
			}

			// Created last. Every Add overload, Clear and the device events use actionCache.
			actionCache = new ActionCache( this );
		}

		/// <summary>
		/// Runs only once. If the renderer was shut down first, it logs a fatal message and still
		/// releases everything: cached buffers, the transform block, the RendererWorld
		/// registration, then the internal state.
		/// </summary>
		void DeleteUnmanagedResources()
		{
			unsafe
			{
				if( !disposed )
				{
					if( RendererInternalShutdowned )
					{
						string methodName = MethodBase.GetCurrentMethod().Name;
						Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", methodName );
					}

					actionCache.DestroyAllBuffers();

					if( transformData != null )
					{
						Marshal.FreeHGlobal( new IntPtr( transformData ) );
						transformData = null;
					}

					RendererWorld.Instance.guiRenderers.Remove( this );

					ShutdownInternal();

					disposed = true;
				}
			}
		}

		/// <summary>
		/// These overloads use a full-screen clip of (0,0,1,1) and empty texture coordinates when
		/// no texture is given. clamp defaults to false without a texture and to true with one, and
		/// correctAspectRatio defaults to true.
		/// </summary>
		public void AddQuad( Rect rectangle, ColorValue color, Rect clipRectangle )
		{
			Rect textureCoordRectangle = new Rect( 0, 0, 0, 0 );
			AddQuad( rectangle, textureCoordRectangle, null, color, false, clipRectangle, true );
		}

		public void AddQuad( Rect rectangle, ColorValue color )
		{
			Rect clipRectangle = new Rect( 0, 0, 1, 1 );
			Rect textureCoordRectangle = new Rect( 0, 0, 0, 0 );
			AddQuad( rectangle, textureCoordRectangle, null, color, false, clipRectangle, true );
		}

		public void AddQuad( Rect rectangle, Rect textureCoordRectangle, Texture texture )
		{
			Rect clipRectangle = new Rect( 0, 0, 1, 1 );
			ColorValue color = new ColorValue( 1, 1, 1, 1 );
			AddQuad( rectangle, textureCoordRectangle, texture, color, true, clipRectangle, true );
		}

		public void AddQuad( Rect rectangle, Rect textureCoordRectangle, Texture texture, ColorValue color )
		{
			Rect clipRectangle = new Rect( 0, 0, 1, 1 );
			AddQuad( rectangle, textureCoordRectangle, texture, color, true, clipRectangle, true );
		}

		public void AddQuad( Rect rectangle, Rect textureCoordRectangle, Texture texture, ColorValue color,
			[MarshalAs( UnmanagedType.U1 )]bool clamp )
		{
			Rect clipRectangle = new Rect( 0, 0, 1, 1 );
			AddQuad( rectangle, textureCoordRectangle, texture, color, clamp, clipRectangle, true );
		}

		public void AddQuad( Rect rectangle, Rect textureCoordRectangle, Texture texture, ColorValue color,
			[MarshalAs( UnmanagedType.U1 )]bool clamp, Rect clipRectangle )
		{
			AddQuad( rectangle, textureCoordRectangle, texture, color, clamp, clipRectangle, true );
		}

		public void AddQuad( Rect rectangle, Rect textureCoordRectangle, Texture texture, ColorValue color,
			[MarshalAs( UnmanagedType.U1 )]bool clamp, Rect clipRectangle, [MarshalAs( UnmanagedType.U1 )]bool correctAspectRatio )
		{
			// No action is recorded while the device is lost, so the request is dropped for this
			// frame.
			if( RenderSystem.Instance.IsDeviceLost() )
				return;

			// A cleared clip rectangle means no clipping, and is replaced by a ±1000 box that
			// contains any practical rectangle.
			if( clipRectangle.IsCleared() )
			{
				clipRectangle = new Rect( -1000, -1000, 1000, 1000 );
			}

			// On the screen renderer, clip edges that sit exactly on the 0 or 1 bounds move out by
			// 0.1. For example, (0,0,1,1) becomes (-0.1,-0.1,1.1,1.1). An untextured full-screen
			// quad drawn with a full-screen clip is enlarged the same way.
			if( isScreen )
			{
				if( texture == null )
				{
					if( rectangle == new Rect( 0, 0, 1, 1 ) && clipRectangle == new Rect( 0, 0, 1, 1 ) )
					{
						rectangle = new Rect( -0.1f, -0.1f, 1.1f, 1.1f );
					}
				}

				if( clipRectangle.Left == 0 )
					clipRectangle.Left = -0.1f;
				if( clipRectangle.Right == 1 )
					clipRectangle.Right = 1.1f;
				if( clipRectangle.Top == 0 )
					clipRectangle.Top = -0.1f;
				if( clipRectangle.Bottom == 1 )
					clipRectangle.Bottom = 1.1f;
			}

			// A quad that lies fully outside the clip rectangle is dropped before any cache
			// lookup.
			if( !clipRectangle.IsIntersectsRect( rectangle ) )
				return;

			unsafe
			{
				uint intColor = RenderSystem.Instance.ConvertColorValue( color );

				// The cache can return null, in which case nothing is recorded.
				GuiRenderer.Action action = actionCache.GetQuadAction( ref rectangle, ref textureCoordRectangle,
					texture, intColor, clamp, ref clipRectangle, correctAspectRatio );
				if( action != null )
					actions.Add( action );
			}
		}

		public void AddText( string text, Vec2 position )
		{
			Rect clipRectangle = new Rect( 0, 0, 1, 1 );
			ColorValue color = new ColorValue( 1, 1, 1 );
			AddText( null, text, position, HorizontalAlign.Left, VerticalAlign.Top, color, clipRectangle, true );
		}

		public void AddText( string text, Vec2 position, HorizontalAlign horizontalAlign,
			VerticalAlign verticalAlign )
		{
			Rect clipRectangle = new Rect( 0, 0, 1, 1 );
			ColorValue color = new ColorValue( 1, 1, 1 );
			AddText( null, text, position, horizontalAlign, verticalAlign, color, clipRectangle, true );
		}

		public void AddText( string text, Vec2 position, HorizontalAlign horizontalAlign,
			VerticalAlign verticalAlign, ColorValue color )
		{
			Rect clipRectangle = new Rect( 0, 0, 1, 1 );
			AddText( null, text, position, horizontalAlign, verticalAlign, color, clipRectangle, true );
		}

		public void AddText( string text, Vec2 position, HorizontalAlign horizontalAlign,
			VerticalAlign verticalAlign, ColorValue color, Rect clipRectangle )
		{
			AddText( null, text, position, horizontalAlign, verticalAlign, color, clipRectangle, true );
		}

		public void AddText( string text, Vec2 position, HorizontalAlign horizontalAlign,
			VerticalAlign verticalAlign, ColorValue color, Rect clipRectangle, [MarshalAs( UnmanagedType.U1 )]bool correctAspectRatio )
		{
			AddText( null, text, position, horizontalAlign, verticalAlign, color, clipRectangle, correctAspectRatio );
		}

		public void AddText( Font font, string text, Vec2 position, HorizontalAlign horizontalAlign,
			VerticalAlign verticalAlign, ColorValue color )
		{
			Rect clipRectangle = new Rect( 0, 0, 1, 1 );
			AddText( font, text, position, horizontalAlign, verticalAlign, color, clipRectangle, true );
		}

		public void AddText( Font font, string text, Vec2 position, HorizontalAlign horizontalAlign,
			VerticalAlign verticalAlign, ColorValue color, Rect clipRectangle )
		{
			AddText( font, text, position, horizontalAlign, verticalAlign, color, clipRectangle, true );
		}

		public void AddText( Font font, string text, Vec2 position, HorizontalAlign horizontalAlign,
			VerticalAlign verticalAlign, ColorValue color, Rect clipRectangle, [MarshalAs( UnmanagedType.U1 )]bool correctAspectRatio )
		{
			if( RenderSystem.Instance.IsDeviceLost() )
				return;

			// Null or empty text returns before any font or cache work.
			if( string.IsNullOrEmpty( text ) )
				return;

			if( clipRectangle.IsCleared() )
			{
				clipRectangle = new Rect( -1000, -1000, 1000, 1000 );
			}

			// Falls back to defaultFont when the given font is null or not initialised. If that
			// font is unusable too, nothing is drawn.
			Font fnt = font;
			if( font == null || !font.IsInitialized )
				fnt = defaultFont;
			if( fnt == null || !fnt.IsInitialized )
				return;

			float height = fnt.height;

			//horizontalAlign
			Vec2 pos = position;
			// Alignment shifts the start point. With Center and a text length of 0.2, X moves left
			// by 0.1. Vertical alignment uses one font height, even for text with several lines.
			if( horizontalAlign == HorizontalAlign.Center )
				pos.X -= fnt.GetLength( text ) * 0.5f;
			else if( horizontalAlign == HorizontalAlign.Right )
				pos.X -= fnt.GetLength( text );

			//verticalAlign
			if( verticalAlign == VerticalAlign.Center )
				pos.Y -= height * 0.5f;
			else if( verticalAlign == VerticalAlign.Bottom )
				pos.Y -= height;

			Vec2 start = pos;

			uint intColor = RenderSystem.Instance.ConvertColorValue( color );

			// Text is split into chunks of at most 50 characters, each becoming its own action.
			// For example, 120 characters give chunks of 50, 50 and 20.
			while( text.Length != 0 )
			{
				string subString;
				if( text.Length > 50 )
				{
					subString = text.Substring( 0, 50 );
					text = text.Substring( 50 );
				}
				else
				{
					subString = text;
					text = "";
				}

				if( subString.Length != 0 )
				{
					GuiRenderer.Action action = actionCache.GetTextAction( fnt, subString, ref pos, intColor,
						ref clipRectangle, correctAspectRatio );
					if( action != null )
						actions.Add( action );

					// pos is advanced over the chunk just queued, so the next chunk starts where
					// this one ended. A '\n' returns X to the aligned start and moves down one
					// font height; any other character adds its glyph width.
					for( int n = 0; n < subString.Length; n++ )
					{
						char code = subString[ n ];
						if( code == '\n' )
						{
							pos.X = start.X;
							pos.Y += height;
							continue;
						}
						pos.X += fnt.GetGlyphWidth( code );
					}
				}
			}
		}

		/// <summary>
		/// Line i is placed at pos + i * step with the default font and a full-screen clip. Each
		/// line is aligned on its own.
		/// </summary>
		public void AddTextLines( string[] lines, Vec2 pos, Vec2 step, HorizontalAlign horizontalAlign,
			VerticalAlign verticalAlign, ColorValue color )
		{
			Vec2 position = pos;
			for( int index = 0; index < lines.Length; index++ )
			{
				string line = lines[ index ];
				Rect clipRectangle = new Rect( 0, 0, 1, 1 );
				AddText( null, line, position, horizontalAlign, verticalAlign, color, clipRectangle, true );
				position += step;
			}
		}

		public void AddLine( Vec2 start, Vec2 end, ColorValue color )
		{
			Rect clipRectangle = new Rect( 0, 0, 1, 1 );
			AddLine( start, end, color, clipRectangle, true );
		}

		public void AddLine( Vec2 start, Vec2 end, ColorValue color, Rect clipRectangle )
		{
			AddLine( start, end, color, clipRectangle, true );
		}

		public void AddLine( Vec2 start, Vec2 end, ColorValue color, Rect clipRectangle,
			[MarshalAs( UnmanagedType.U1 )]bool correctAspectRatio )
		{
			if( RenderSystem.Instance.IsDeviceLost() )
				return;

			if( clipRectangle.IsCleared() )
			{
				clipRectangle = new Rect( -1000, -1000, 1000, 1000 );
			}

			//transform to vertex normalized coordinates
			Vec2 corrStart = new Vec2();
			Vec2 corrEnd = new Vec2();

			// Endpoints are corrected for aspect ratio only when this is the screen renderer, the
			// caller asks for it and AllowCorrectAspectRatio is on.
			if( isScreen && correctAspectRatio && allowCorrectAspectRatio )
			{
				corrStart = CorrectAspectRatio( start, true );
				corrEnd = CorrectAspectRatio( end, true );
			}
			else
			{
				corrStart = start;
				corrEnd = end;
			}

			Vec2 p1, p2;
			// The return value counts the points where the segment crosses the clip border. With 0
			// crossings the segment is wholly inside or wholly outside, so testing the start
			// decides it. With 2, both ends are replaced by the crossings. With 1, whichever end
			// lies outside is moved to the crossing.
			int intersection = MathUtils.IntersectRectangleLine( clipRectangle, corrStart, corrEnd, out p1,
				out p2 );
			if( intersection == 0 )
			{
				if( !clipRectangle.IsContainsPoint( corrStart ) )
					return;
			}
			else if( intersection == 2 )
			{
				corrStart = p1;
				corrEnd = p2;
			}
			else if( intersection == 1 )
			{
				if( !clipRectangle.IsContainsPoint( corrStart ) )
					corrStart = p1;
				if( !clipRectangle.IsContainsPoint( corrEnd ) )
					corrEnd = p1;
			}

			// Maps 0..1 coordinates to -1..1 with Y flipped: (0,0) becomes (-1,1), (1,1) becomes
			// (1,-1) and (0.5,0.5) becomes (0,0). The Rect only carries the two endpoints, which
			// are read back through Minimum and Maximum.
			Rect normalizedLine = new Rect( corrStart.X * 2 - 1, ( corrStart.Y * 2 - 1 ) * -1, corrEnd.X * 2 - 1, ( corrEnd.Y * 2 - 1 ) * -1 );

			uint intColor = RenderSystem.Instance.ConvertColorValue( color );

			Vec2 lineStart = normalizedLine.Minimum;
			Vec2 lineEnd = normalizedLine.Maximum;
			GuiRenderer.Action action = actionCache.GetLineAction( ref lineStart,
				ref lineEnd, intColor );
			if( action != null )
				actions.Add( action );
		}

		public void AddRectangle( Rect rectangle, ColorValue color )
		{
			Rect clipRectangle = new Rect( 0, 0, 1, 1 );
			AddRectangle( rectangle, color, clipRectangle, true );
		}

		public void AddRectangle( Rect rectangle, ColorValue color, Rect clipRectangle )
		{
			AddRectangle( rectangle, color, clipRectangle, true );
		}

		/// <summary>
		/// Draws the outline as four separate lines, going top, right, bottom, then left. Each line
		/// is clipped and aspect-corrected on its own.
		/// </summary>
		public void AddRectangle( Rect rectangle, ColorValue color, Rect clipRectangle,
			[MarshalAs( UnmanagedType.U1 )]bool correctAspectRatio )
		{
			Vec2 rightTop = rectangle.RightTop;
			Vec2 leftTop = rectangle.LeftTop;
			AddLine( leftTop, rightTop, color, clipRectangle, correctAspectRatio );
			Vec2 rightBottom = rectangle.RightBottom;
			AddLine( rightTop, rightBottom, color, clipRectangle, correctAspectRatio );
			Vec2 leftBottom = rectangle.LeftBottom;
			AddLine( rightBottom, leftBottom, color, clipRectangle, correctAspectRatio );
			AddLine( leftBottom, leftTop, color, clipRectangle, correctAspectRatio );
		}

		public void AddTriangles( List<TriangleVertex> vertices )
		{
			AddTriangles( vertices, null, false, true );
		}

		public void AddTriangles( List<TriangleVertex> vertices, Texture texture,
			[MarshalAs( UnmanagedType.U1 )]bool clamp )
		{
			AddTriangles( vertices, texture, clamp, true );
		}

		public void AddTriangles( List<TriangleVertex> vertices, Texture texture,
			[MarshalAs( UnmanagedType.U1 )]bool clamp, [MarshalAs( UnmanagedType.U1 )]bool correctAspectRatio )
		{
			// An empty list returns before the vertex-count check. A count that is not a multiple
			// of three is logged as fatal.
			if( vertices.Count == 0 )
				return;
			if( vertices.Count % 3 != 0 )
				Log.Fatal( "GuiRenderer.AddTriangles: Invalid vertex count." );

			if( RenderSystem.Instance.IsDeviceLost() )
				return;

			// Vertices are sent in chunks of at most 192, which is 64 whole triangles, so no
			// triangle is split across actions. For example, 450 vertices give chunks of 192, 192
			// and 66.
			int offset = 0;
			while( offset < vertices.Count )
			{
				int count = Math.Min( vertices.Count - offset, 192 );

				GuiRenderer.TriangleVertex[] tempVertices = new TriangleVertex[ count ];
				for( int n = 0; n < count; n++ )
					tempVertices[ n ] = vertices[ n + offset ];

				GuiRenderer.Action action = actionCache.GetTrianglesAction( tempVertices, texture, clamp,
					correctAspectRatio );
				if( action != null )
					actions.Add( action );

				offset += count;
			}
		}

		public Font DefaultFont
		{
			get { return defaultFont; }
			set { defaultFont = value; }
		}

		public bool IsScreen
		{
			[return: MarshalAs( UnmanagedType.U1 )]
			get { return isScreen; }
		}

		public bool ApplyPostEffectsToScreenRenderer
		{
			[return: MarshalAs( UnmanagedType.U1 )]
			get { return applyPostEffectsToScreenRenderer; }
			[param: MarshalAs( UnmanagedType.U1 )]
			set
			{
				// Only the screen renderer may change this flag; the assert fails on any other
				// renderer.
				Trace.Assert( isScreen );
				applyPostEffectsToScreenRenderer = value;
			}
		}

		public bool AllowCorrectAspectRatio
		{
			[return: MarshalAs( UnmanagedType.U1 )]
			get { return allowCorrectAspectRatio; }
			[param: MarshalAs( UnmanagedType.U1 )]
			set { allowCorrectAspectRatio = value; }
		}

		/// <summary>
		/// Corrects the two corners separately.
		/// </summary>
		public Rect CorrectAspectRatio( Rect rectangle, [MarshalAs( UnmanagedType.U1 )]bool forward )
		{
			return new Rect( CorrectAspectRatio( rectangle.Minimum, forward ),
				CorrectAspectRatio( rectangle.Maximum, forward ) );
		}

		/// <summary>
		/// Fits a 4:3 layout into the window, centred. At 1920x1080 the ratio is about 1.78, so
		/// sizeWidth is 1440 and the factor is 0.75; going forward, x=0 maps to 0.125 and x=1 maps
		/// to 0.875. Going backward divides by the factor instead, which undoes the mapping.
		/// Windows narrower than 4:3 scale Y the same way. Ratios within 0.001 of 4:3, or a
		/// disabled correction, return the input unchanged.
		/// </summary>
		public Vec2 CorrectAspectRatio( Vec2 position, [MarshalAs( UnmanagedType.U1 )]bool forward )
		{
			if( !allowCorrectAspectRatio )
				return position;

			Vec2 p = position;
			Vec2i windowSize = RendererWorld.Instance.renderWindow.Size;
			Vec2 windowSizeFloat = windowSize.ToVec2();
			float aspectRatio = windowSizeFloat.X / windowSizeFloat.Y;
			if( Math.Abs( aspectRatio - ( 4.0f / 3.0f ) ) > .001f )
			{
				if( aspectRatio > ( 4.0f / 3.0f ) )
				{
					//correctionWidth
					float windowSizeHeight = windowSizeFloat.Y;
					float sizeWidth = windowSizeHeight * ( 4.0f / 3.0f );
					float factor = ( sizeWidth / windowSizeFloat.X );
					p.X -= 0.5f; //centered
					if( forward )
						p.X *= factor;
					else
						p.X /= factor;
					p.X += 0.5f;
				}
				else if( aspectRatio < ( 4.0f / 3.0f ) )
				{
					//correctionHeight
					float windowSizeWidth = windowSizeFloat.X;
					float sizeHeight = windowSizeWidth * ( 3.0f / 4.0f );
					float factor = ( sizeHeight / windowSizeFloat.Y );
					p.Y -= 0.5f; //centered
					if( forward )
						p.Y *= factor;
					else
						p.Y /= factor;
					p.Y += 0.5f;
				}
			}

			return p;
		}

		/// <summary>
		/// Loads the "Default" font at height .025. Only the screen renderer adds a render queue
		/// listener. Every renderer subscribes to render system events.
		/// </summary>
		internal void InitInternal()
		{
			defaultFont = FontManager.Instance.LoadFont( "Default", .025f );

			if( isScreen )
			{
				screenRenderQueueListener = new GuiRendererRenderQueueListener( this );
				SceneManager.Instance.AddRenderQueueListener( screenRenderQueueListener, false );
			}

			RenderSystem.Instance.RenderSystemEvent += RenderSystemEvent;
		}

		/// <summary>
		/// The sweep runs before the list is cleared, so cached actions whose lastUsed flag is
		/// unset are recycled.
		/// </summary>
		internal void Clear()
		{
			actionCache.RemoveNotUsedActionsAndResetLastUsedFlag();
			actions.Clear();
		}

		internal void RenderSystemEvent( string name )
		{
			// Both device lost and device restored destroy every cached buffer and drop the
			// actions queued so far.
			if( name == "DeviceRestored" || name == "DeviceLost" )
			{
				actionCache.DestroyAllBuffers();
				actions.Clear();
			}
		}

		/// <summary>
		/// If any action refers to the texture, including pooled ones, the whole cache is
		/// destroyed, not only the actions that use it.
		/// </summary>
		internal void RemoveCachedTexture( Texture texture )
		{
			if( actionCache.IsContainsTexture( texture ) )
			{
				actionCache.DestroyAllBuffers();
				actions.Clear();
			}
		}

		/// <summary>
		/// disposing is ignored; the same release runs either way.
		/// </summary>
		protected virtual void Dispose( [MarshalAs( UnmanagedType.U1 )]bool disposing )
		{
			DeleteUnmanagedResources();
		}

		public void Dispose()
		{
			Dispose( true );
			// Tells the garbage collector not to run a finalizer for this object, since its
			// resources are already released.
			GC.SuppressFinalize( this );
		}
	}
}
