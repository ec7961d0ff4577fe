/*
 * Round-trips integer index lists through hardware index buffers. It checks which index width is
 * chosen, 16 or 32 bit, reading back into arrays and lists, slicing an array, data with no buffer,
 * and restarting the hardware buffer manager after shutdown.
 */
using System;
using System.Collections.Generic;
using Engine.Renderer;
using Xunit;

namespace Tests.Renderer
{
	[Collection( "VirtualFileSystem" )]
	public class RendererABuffersTests
	{
		[Fact]
		public void IndexListsRoundTripIn16And32Bits()
		{
			using( new RendererRun() )
			{
				// 65534 still fits in 16 bits, so a 16-bit buffer is chosen.
				List<int> small = new List<int> { 0, 1, 2, 2, 1, 65534 };
				using( IndexData data = IndexData.CreateFromList( small, false ) )
				{
					Assert.Equal( HardwareIndexBuffer.IndexType._16Bit, data.IndexBuffer.Type );
					Assert.Equal( small.ToArray(), data.GetIndices() );
				}

				// A few indices, one of them past 16 bits: the width follows the values, not the count.
				List<int> wide = new List<int> { 9, 8, 7, 70000, 3 };
				using( IndexData data = IndexData.CreateFromList( wide, false ) )
				{
					Assert.Equal( HardwareIndexBuffer.IndexType._32Bit, data.IndexBuffer.Type );
					Assert.Equal( wide.ToArray(), data.GetIndices() );
				}

				List<int> large = new List<int>();
				// 70000 entries with values up to 209997, well past 16 bits.
				for( int n = 0; n < 70000; n++ )
					large.Add( n * 3 );
				using( IndexData data = IndexData.CreateFromList( large, true ) )
				{
					Assert.Equal( HardwareIndexBuffer.IndexType._32Bit, data.IndexBuffer.Type );
					// The list is passed by ref and starts null, so GetIndices must create it.
					List<int> read = null;
					data.GetIndices( ref read );
					Assert.Equal( large, read );
					using( IndexData copy = data.Clone() )
						Assert.Equal( large.ToArray(), copy.GetIndices() );
				}

				// Index data with no buffer reads as empty, into an array or a list.
				using( IndexData data = new IndexData() )
				{
					Assert.Empty( data.GetIndices() );
					List<int> read = null;
					data.GetIndices( ref read );
					Assert.Empty( read );
				}
			}
		}

		[Fact]
		public void CreateFromArraySizesTheBufferByTheSlice()
		{
			using( new RendererRun() )
			{
				// Values n % 1000 stay below 1000, so only the slice decides the width.
				int[] indices = new int[ 70000 ];
				for( int n = 0; n < indices.Length; n++ )
					indices[ n ] = n % 1000;
				using( IndexData data = IndexData.CreateFromArray( indices, 10, 30, false ) )
				{
					// Only 30 indices from offset 10 are copied, and the 70000-entry array itself
					// does not force 32 bits.
					Assert.Equal( 30, data.IndexBuffer.IndexCount );
					Assert.Equal( HardwareIndexBuffer.IndexType._16Bit, data.IndexBuffer.Type );
					Assert.Equal( new ArraySegment<int>( indices, 10, 30 ), data.GetIndices() );
				}
				// Index 20 lies inside the slice, so 70000 there makes the slice need 32 bits; it
				// reads back as element 10 (20 - 10).
				indices[ 20 ] = 70000;
				using( IndexData data = IndexData.CreateFromArray( indices, 10, 30, false ) )
					Assert.Equal( 70000, data.GetIndices()[ 10 ] );
			}
		}

		[Fact]
		public void HardwareBufferManagerStartsAgainAfterShutdown()
		{
			using( new RendererRun() )
			{
				// After _Shutdown the manager is gone, and _Init with default shader limits brings
				// it back before RendererRun is disposed.
				RendererWorld._Shutdown();
				Assert.Null( HardwareBufferManager.Instance );
				Assert.True( RendererWorld._Init( "", false, default( RenderSystem.MaxPixelShaders ), default( RenderSystem.MaxVertexShaders ) ) );
				Assert.NotNull( HardwareBufferManager.Instance );
			}
		}
	}
}
