/*
 * Manages the native items the GUI renderer draws with. ActionCache keeps one cache per kind
 * (quad, text, line, triangles), each mapping a hash key to actions, and each action owns a native
 * renderable with its own vertex array. A Get*Action call first looks for an equal action not yet
 * marked used, and Find marks it. Otherwise it builds vertices, takes a renderable from that
 * kind's free stack or allocates one, and files the new action under the key. Every renderable
 * points at the owner's transformData, which SetTransform fills, so one world matrix places all
 * items.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Renderer
{
	public partial class GuiRenderer
	{
		bool RendererInternalShutdowned
		{
			get { return Module1.rendererShutdowned; }
		}

		/// <summary>
		/// Places the renderer's items: position, orientation and the world matrix (translation *
		/// rotation * scale, row-major) that the native renderables read.
		/// </summary>
		unsafe void SetTransform( Vec3 position, Quat rotation, Vec3 scale )
		{
			// Rotation and translation are also stored apart from the matrix. The native
			// quaternion takes w first.
			transformData->position = new Ogre.Vector3( position.X, position.Y, position.Z );
			transformData->orientation = new Ogre.Quaternion( rotation.W, rotation.X, rotation.Y, rotation.Z );
			// Each column of the rotation-scale block is a local axis, scaled and then rotated.
			// With identity rotation and scale (2, 1, 1), the axes are (2,0,0), (0,1,0) and
			// (0,0,1), so m[0] = 2.
			Vec3[] axes = { rotation * new Vec3( scale.X, 0, 0 ), rotation * new Vec3( 0, scale.Y, 0 ), rotation * new Vec3( 0, 0, scale.Z ) };
			float* m = transformData->worldMatrix.m;
			// Element (row, column) sits at m[row * 4 + column], so translation lands in m[3],
			// m[7] and m[11].
			for( int row = 0; row < 3; row++ )
			{
				for( int column = 0; column < 3; column++ )
					m[ row * 4 + column ] = axes[ column ][ row ];
				m[ row * 4 + 3 ] = position[ row ];
			}
			// The bottom row 0, 0, 0, 1 keeps the matrix affine.
			m[ 12 ] = m[ 13 ] = m[ 14 ] = 0;
			m[ 15 ] = 1;
		}

		/// <summary>Undoes InitInternal: the device event and, for the screen, the render queue listener.</summary>
		void ShutdownInternal()
		{
			// Each singleton is checked for null, so this shutdown does not throw when it is
			// already gone.
			if( RenderSystem.Instance != null )
				RenderSystem.Instance.RenderSystemEvent -= RenderSystemEvent;
			if( screenRenderQueueListener != null )
			{
				// The listener is removed from the scene manager before it is disposed.
				if( SceneManager.Instance != null )
					SceneManager.Instance.RemoveRenderQueueListener( screenRenderQueueListener );
				screenRenderQueueListener.Dispose();
				screenRenderQueueListener = null;
			}
		}

		/// <summary>
		/// Called for the screen renderer at the overlay render queue group; notes whether this
		/// frame had queued items to draw.
		/// </summary>
		internal void ScreenRenderFromListener()
		{
			// The value reflects the action count at the moment the overlay group renders; an
			// empty list gives false.
			lastFrameRendered = actions.Count != 0;
		}

		internal partial class ActionCache
		{
			/// <summary>Frees every native item, in use or free; the actions go back to the pool.</summary>
			public unsafe void DestroyAllBuffers()
			{
				// Cached actions are handled first and the free stacks second, so renderables in
				// both places are freed.
				foreach( Dictionary<int, List<Action>> cache in new[] { quadCache, textCache, lineCache, trianglesCache } )
				{
					foreach( List<Action> list in cache.Values )
					{
						foreach( Action action in list )
						{
							FreeRenderable( (IntPtr)action.renderable );
							// Clearing renderable leaves no pooled action pointing at freed
							// memory.
							action.renderable = null;
							freeActions.Push( action );
						}
					}
					// The cache is cleared only after its lists are walked, since a dictionary
					// cannot change during enumeration.
					cache.Clear();
				}
				foreach( Stack<IntPtr> stack in new[] { freeQuadRenderables, freeTextRenderables, freeLineRenderables, freeTrianglesRenderables } )
				{
					while( stack.Count != 0 )
						FreeRenderable( stack.Pop() );
				}
			}

			static unsafe void FreeRenderable( IntPtr pointer )
			{
				// The vertex array is freed before the item that holds its pointer, because the
				// item is gone after the second delete.
				GuiRendererItemRenderable* renderable = (GuiRendererItemRenderable*)pointer;
				Ogre.NativeHeap.Delete( renderable->vertices );
				Ogre.NativeHeap.Delete( renderable );
			}

			/// <summary>An action of this frame's cache that is equal to the request and not used yet in this frame.</summary>
			static Action Find( Dictionary<int, List<Action>> cache, int key, Predicate<Action> equal )
			{
				List<Action> list;
				if( cache.TryGetValue( key, out list ) )
				{
					foreach( Action action in list )
					{
						// Keys are hash combinations and can collide, so equal re-checks every
						// input. The lastUsed flag keeps two identical requests from sharing one
						// action.
						if( !action.lastUsed && equal( action ) )
						{
							action.lastUsed = true;
							return action;
						}
					}
				}
				return null;
			}

			/// <summary>A new cached action whose native item (reused from the free stack when possible) holds the vertices.</summary>
			unsafe Action Add( Dictionary<int, List<Action>> cache, Stack<IntPtr> freeRenderables, int key, Action.Type type,
				List<BufferVertex> vertices, RenderOperationType operationType )
			{
				Action action = GetFreeAction();
				action.type = type;
				action.lastUsed = true;
				// A reused renderable keeps its vertex array, which is only regrown when too
				// small. With capacity 12, six new vertices reuse it and vertexCount becomes 6.
				GuiRendererItemRenderable* r = freeRenderables.Count != 0 ? (GuiRendererItemRenderable*)freeRenderables.Pop() :
					Ogre.NativeHeap.New<GuiRendererItemRenderable>();
				r->operationType = (int)operationType;
				// All items share the owner's transform block, so SetTransform moves them
				// together.
				r->transformData = owner.transformData;
				if( r->vertexCapacity < vertices.Count )
				{
					Ogre.NativeHeap.Delete( r->vertices );
					r->vertices = (BufferVertex*)Ogre.NativeHeap.Alloc( vertices.Count * sizeof( BufferVertex ) );
					r->vertexCapacity = vertices.Count;
				}
				r->vertexCount = vertices.Count;
				for( int n = 0; n < vertices.Count; n++ )
					r->vertices[ n ] = vertices[ n ];
				action.renderable = r;

				List<Action> list;
				// Different inputs with equal keys share one list, and Find tells them apart.
				if( !cache.TryGetValue( key, out list ) )
					cache.Add( key, list = new List<Action>() );
				list.Add( action );
				return action;
			}

			/// <summary>Screen position (0..1, Y down) to vertex space (-1..1, Y up), aspect-corrected when asked.</summary>
			BufferVertex Vertex( Vec2 position, uint color, Vec2 texCoord, bool correctAspectRatio )
			{
				// Aspect correction applies only to the screen renderer.
				if( owner.isScreen && correctAspectRatio )
					position = owner.CorrectAspectRatio( position, true );
				BufferVertex v = new BufferVertex();
				// The screen point (0.25, 0.25) becomes (-0.5, 0.5), so the Y axis flips.
				v.pos = new Ogre.Vector3( position.X * 2 - 1, 1 - position.Y * 2, 0 );
				v.color = color;
				v.tex_coord = new Ogre.Vector2( texCoord.X, texCoord.Y );
				return v;
			}

			/// <summary>Two triangles covering the rectangle clipped to clip, texture coordinates cut to match.</summary>
			void AddQuadVertices( List<BufferVertex> vertices, Rect rect, Rect texRect, uint color, Rect clip, bool correctAspectRatio )
			{
				// The quad is intersected with the clip rectangle before any vertex is made.
				Rect r = new Rect( Math.Max( rect.Left, clip.Left ), Math.Max( rect.Top, clip.Top ),
					Math.Min( rect.Right, clip.Right ), Math.Min( rect.Bottom, clip.Bottom ) );
				// A fully clipped quad adds no vertices, which the callers turn into a null
				// action.
				if( r.Left >= r.Right || r.Top >= r.Bottom )
					return;
				// The two triangles are left-top, right-top, right-bottom and left-top,
				// right-bottom, left-bottom.
				Vec2[] corners = { r.LeftTop, r.RightTop, r.RightBottom, r.LeftTop, r.RightBottom, r.LeftBottom };
				foreach( Vec2 p in corners )
				{
					// Texture coordinates follow the clipped corner's place in the unclipped
					// rectangle. With rect 0..1, texRect 0..1 and clip right 0.5, the right
					// corners get u = 0.5.
					Vec2 t = new Vec2(
						texRect.Left + ( p.X - rect.Left ) / ( rect.Right - rect.Left ) * ( texRect.Right - texRect.Left ),
						texRect.Top + ( p.Y - rect.Top ) / ( rect.Bottom - rect.Top ) * ( texRect.Bottom - texRect.Top ) );
					vertices.Add( Vertex( p, color, t, correctAspectRatio ) );
				}
			}

			public Action GetQuadAction( ref Rect rect, ref Rect texRect, Texture texture, uint color, bool clamp, ref Rect clip,
				bool correctAspectRatio )
			{
				Rect r = rect, t = texRect, c = clip;
				// Texture, clamp and the aspect flag are not hashed, but the predicate still
				// compares them.
				int key = r.GetHashCode() ^ t.GetHashCode() * 7 ^ color.GetHashCode() * 13 ^ c.GetHashCode() * 17;
				Action action = Find( quadCache, key, a => a.rectangle == r && a.textureCoordRectangle == t && a.texture == texture &&
					a.color == color && a.clamp == clamp && a.clipRectangle == c && a.correctAspectRatio == correctAspectRatio );
				if( action != null )
					return action;

				List<BufferVertex> vertices = new List<BufferVertex>();
				AddQuadVertices( vertices, rect, texRect, color, clip, correctAspectRatio );
				// Nothing visible means nothing is cached, and the caller gets null.
				if( vertices.Count == 0 )
					return null;
				action = Add( quadCache, freeQuadRenderables, key, Action.Type.Quad, vertices, RenderOperationType.TriangleList );
				action.rectangle = rect;
				action.textureCoordRectangle = texRect;
				action.texture = texture;
				action.color = color;
				action.clamp = clamp;
				action.clipRectangle = clip;
				action.correctAspectRatio = correctAspectRatio;
				return action;
			}

			/// <summary>
			/// One quad per glyph (font height high, glyph width wide), clipped; a newline starts a
			/// new line at the start position. Null when nothing is visible.
			/// </summary>
			public Action GetTextAction( Font font, string text, ref Vec2 position, uint color, ref Rect clip, bool correctAspectRatio )
			{
				Vec2 p = position;
				Rect c = clip;
				// The bounds span the widest line and one font height.
				Rect bounds = new Rect( p.X, p.Y, p.X + font.GetLength( text ), p.Y + font.height );
				// The font enters the key by its hash, and enters the match through bounds, which
				// depend on its glyph widths and height.
				int key = text.GetHashCode() ^ p.GetHashCode() * 7 ^ color.GetHashCode() * 13 ^ c.GetHashCode() * 17 ^ font.GetHashCode() * 19;
				Action action = Find( textCache, key, a => a.text == text && a.position == p && a.rectangle == bounds &&
					a.color == color && a.clipRectangle == c && a.correctAspectRatio == correctAspectRatio );
				if( action != null )
					return action;

				List<BufferVertex> vertices = new List<BufferVertex>();
				Vec2 pen = p;
				foreach( char character in text )
				{
					if( character == '\n' )
					{
						// A newline returns the pen to the start X and moves it down one font
						// height.
						pen = new Vec2( p.X, pen.Y + font.height );
						continue;
					}
					float width = font.GetGlyphWidth( character );
					// Every glyph quad uses the full 0..1 texture rectangle.
					AddQuadVertices( vertices, new Rect( pen.X, pen.Y, pen.X + width, pen.Y + font.height ), new Rect( 0, 0, 1, 1 ),
						color, clip, correctAspectRatio );
					pen.X += width;
				}
				if( vertices.Count == 0 )
					return null;
				action = Add( textCache, freeTextRenderables, key, Action.Type.Text, vertices, RenderOperationType.TriangleList );
				action.text = text;
				action.position = p;
				action.rectangle = bounds;
				action.texture = null;
				action.color = color;
				action.clipRectangle = clip;
				action.correctAspectRatio = correctAspectRatio;
				return action;
			}

			/// <summary>A line between two points already in vertex space (-1..1).</summary>
			public Action GetLineAction( ref Vec2 start, ref Vec2 end, uint color )
			{
				// The start and end points are kept in a Rect only to compare requests.
				Rect line = new Rect( start.X, start.Y, end.X, end.Y );
				int key = line.GetHashCode() ^ color.GetHashCode() * 13;
				Action action = Find( lineCache, key, a => a.rectangle == line && a.color == color );
				if( action != null )
					return action;

				List<BufferVertex> vertices = new List<BufferVertex>();
				foreach( Vec2 p in new[] { start, end } )
				{
					BufferVertex v = new BufferVertex();
					// No conversion is applied here, unlike Vertex, so the points must already be
					// in vertex space.
					v.pos = new Ogre.Vector3( p.X, p.Y, 0 );
					v.color = color;
					vertices.Add( v );
				}
				action = Add( lineCache, freeLineRenderables, key, Action.Type.Line, vertices, RenderOperationType.LineList );
				action.rectangle = line;
				action.texture = null;
				action.color = color;
				return action;
			}

			/// <summary>The triangles as given; they are not compared with cached ones, so each call makes a new item.</summary>
			public Action GetTrianglesAction( TriangleVertex[] triangleVertices, Texture texture, bool clamp, bool correctAspectRatio )
			{
				List<BufferVertex> vertices = new List<BufferVertex>();
				foreach( TriangleVertex v in triangleVertices )
					vertices.Add( Vertex( v.Position, RenderSystem.Instance.ConvertColorValue( v.Color ), v.TexCoord, correctAspectRatio ) );
				// The key is the vertex count, so lists group items of equal size, and each call
				// adds an action.
				Action action = Add( trianglesCache, freeTrianglesRenderables, vertices.Count, Action.Type.Triangles, vertices,
					RenderOperationType.TriangleList );
				action.texture = texture;
				action.clamp = clamp;
				action.correctAspectRatio = correctAspectRatio;
				return action;
			}
		}
	}
}
