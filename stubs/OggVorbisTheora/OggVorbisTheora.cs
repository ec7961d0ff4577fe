// The OggVorbisTheora binding that the Engine's playback code (OggStreamPlayer, VorbisStreamBase,
// TheoraDecoderBase, TheoraVideoTexture) calls: a thin P/Invoke layer over Debian's libogg0
// (libogg.so.0), libvorbis0a (libvorbis.so.0) and libtheora0 (libtheora.so.0, its legacy theora_*
// API). Those libraries do all the demuxing and decoding. Each C struct lives in a zeroed
// unmanaged block; the fields read here are at their offsets on 64-bit Linux (C long is 64-bit).
using System;
using System.Runtime.InteropServices;

namespace OggVorbisTheora
{
	/// <summary>
	/// One C struct in a zeroed 1 KiB block, larger than any struct bound here; Dispose lets the
	/// library clear it, then frees the block.
	/// </summary>
	internal abstract class NativeStruct : IDisposable
	{
		internal const string Ogg = "libogg.so.0";
		internal const string Vorbis = "libvorbis.so.0";
		internal const string Theora = "libtheora.so.0";

		internal IntPtr pointer;

		protected NativeStruct()
		{
			pointer = Marshal.AllocHGlobal( 1024 );
			Marshal.Copy( new byte[ 1024 ], 0, pointer, 1024 );
		}

		protected virtual void Clear()
		{
		}

		public void Dispose()
		{
			if( pointer != IntPtr.Zero )
			{
				Clear();
				Marshal.FreeHGlobal( pointer );
				pointer = IntPtr.Zero;
			}
		}
	}
}

namespace OggVorbisTheora.ogg
{
	/// <summary>ogg_sync_state: the file's bytes, cut into pages.</summary>
	internal class SyncState : NativeStruct
	{
		public SyncState()
		{
			ogg_sync_init( pointer );
		}

		protected override void Clear()
		{
			ogg_sync_clear( pointer );
		}

		public IntPtr buffer( int size )
		{
			return ogg_sync_buffer( pointer, size );
		}

		public int wrote( int bytes )
		{
			return ogg_sync_wrote( pointer, bytes );
		}

		public int pageout( Page page )
		{
			return ogg_sync_pageout( pointer, page.pointer );
		}

		[DllImport( Ogg )] static extern int ogg_sync_init( IntPtr oy );
		[DllImport( Ogg )] static extern int ogg_sync_clear( IntPtr oy );
		[DllImport( Ogg )] static extern IntPtr ogg_sync_buffer( IntPtr oy, nint size );
		[DllImport( Ogg )] static extern int ogg_sync_wrote( IntPtr oy, nint bytes );
		[DllImport( Ogg )] static extern int ogg_sync_pageout( IntPtr oy, IntPtr og );
	}

	/// <summary>ogg_page: its data belongs to the sync state.</summary>
	internal class Page : NativeStruct
	{
		public int bos()
		{
			return ogg_page_bos( pointer );
		}

		public int serialno()
		{
			return ogg_page_serialno( pointer );
		}

		[DllImport( Ogg )] static extern int ogg_page_bos( IntPtr og );
		[DllImport( Ogg )] static extern int ogg_page_serialno( IntPtr og );
	}

	/// <summary>ogg_packet: its data belongs to the stream state, so it is not cleared.</summary>
	internal class Packet : NativeStruct
	{
	}

	/// <summary>ogg_stream_state: the pages of one logical stream, cut into packets.</summary>
	internal class StreamState : NativeStruct
	{
		protected override void Clear()
		{
			ogg_stream_clear( pointer );
		}

		public int init( int serialno )
		{
			return ogg_stream_init( pointer, serialno );
		}

		/// <summary>-1 for a page of another stream, which is then left alone.</summary>
		public int pagein( Page page )
		{
			return ogg_stream_pagein( pointer, page.pointer );
		}

		/// <summary>1 a packet, 0 more data needed, below 0 a gap.</summary>
		public int packetout( Packet packet )
		{
			return ogg_stream_packetout( pointer, packet.pointer );
		}

		[DllImport( Ogg )] static extern int ogg_stream_init( IntPtr os, int serialno );
		[DllImport( Ogg )] static extern int ogg_stream_clear( IntPtr os );
		[DllImport( Ogg )] static extern int ogg_stream_pagein( IntPtr os, IntPtr og );
		[DllImport( Ogg )] static extern int ogg_stream_packetout( IntPtr os, IntPtr op );
	}
}

namespace OggVorbisTheora.vorbis
{
	using OggVorbisTheora.ogg;

	/// <summary>vorbis_info.</summary>
	internal class Info : NativeStruct
	{
		public Info()
		{
			vorbis_info_init( pointer );
		}

		protected override void Clear()
		{
			vorbis_info_clear( pointer );
		}

		/// <summary>0 when the packet is the stream's next header.</summary>
		public int synthesis_headerin( Comment comment, Packet packet )
		{
			return vorbis_synthesis_headerin( pointer, comment.pointer, packet.pointer );
		}

		public int channels
		{
			get { return Marshal.ReadInt32( pointer, 4 ); }
		}

		[DllImport( Vorbis )] static extern void vorbis_info_init( IntPtr vi );
		[DllImport( Vorbis )] static extern void vorbis_info_clear( IntPtr vi );
		[DllImport( Vorbis )] static extern int vorbis_synthesis_headerin( IntPtr vi, IntPtr vc, IntPtr op );
	}

	/// <summary>vorbis_comment.</summary>
	internal class Comment : NativeStruct
	{
		public Comment()
		{
			vorbis_comment_init( pointer );
		}

		protected override void Clear()
		{
			vorbis_comment_clear( pointer );
		}

		[DllImport( Vorbis )] static extern void vorbis_comment_init( IntPtr vc );
		[DllImport( Vorbis )] static extern void vorbis_comment_clear( IntPtr vc );
	}

	/// <summary>vorbis_dsp_state: the decoder's state; it must be cleared before its Info.</summary>
	internal unsafe class DspState : NativeStruct
	{
		protected override void Clear()
		{
			vorbis_dsp_clear( pointer );
		}

		public int synthesis_init( Info info )
		{
			return vorbis_synthesis_init( pointer, info.pointer );
		}

		/// <summary>The count of decoded frames ready; pcm[channel][frame].</summary>
		public int synthesis_pcmout( out float** pcm )
		{
			float** channels;
			int frames = vorbis_synthesis_pcmout( pointer, &channels );
			pcm = channels;
			return frames;
		}

		public int synthesis_read( int samples )
		{
			return vorbis_synthesis_read( pointer, samples );
		}

		public int synthesis_blockin( Block block )
		{
			return vorbis_synthesis_blockin( pointer, block.pointer );
		}

		public long granulepos
		{
			get { return Marshal.ReadInt64( pointer, 88 ); }
		}

		public double granule_time( long granulepos )
		{
			return vorbis_granule_time( pointer, granulepos );
		}

		[DllImport( Vorbis )] static extern void vorbis_dsp_clear( IntPtr v );
		[DllImport( Vorbis )] static extern int vorbis_synthesis_init( IntPtr v, IntPtr vi );
		[DllImport( Vorbis )] static extern int vorbis_synthesis_pcmout( IntPtr v, float*** pcm );
		[DllImport( Vorbis )] static extern int vorbis_synthesis_read( IntPtr v, int samples );
		[DllImport( Vorbis )] static extern int vorbis_synthesis_blockin( IntPtr v, IntPtr vb );
		[DllImport( Vorbis )] static extern double vorbis_granule_time( IntPtr v, long granulepos );
	}

	/// <summary>vorbis_block: one packet's worth of decoding.</summary>
	internal class Block : NativeStruct
	{
		protected override void Clear()
		{
			vorbis_block_clear( pointer );
		}

		public int init( DspState dspState )
		{
			return vorbis_block_init( dspState.pointer, pointer );
		}

		/// <summary>0 when the packet was decoded.</summary>
		public int synthesis( Packet packet )
		{
			return vorbis_synthesis( pointer, packet.pointer );
		}

		[DllImport( Vorbis )] static extern int vorbis_block_clear( IntPtr vb );
		[DllImport( Vorbis )] static extern int vorbis_block_init( IntPtr v, IntPtr vb );
		[DllImport( Vorbis )] static extern int vorbis_synthesis( IntPtr vb, IntPtr op );
	}
}

namespace OggVorbisTheora.theora
{
	using OggVorbisTheora.ogg;

	/// <summary>theora_info.</summary>
	internal class Info : NativeStruct
	{
		public Info()
		{
			theora_info_init( pointer );
		}

		protected override void Clear()
		{
			theora_info_clear( pointer );
		}

		/// <summary>0 when the packet is the stream's next header, below 0 when it is not one.</summary>
		public int decode_header( Comment comment, Packet packet )
		{
			return theora_decode_header( pointer, comment.pointer, packet.pointer );
		}

		/// <summary>The encoded frame's width, a multiple of 16.</summary>
		public uint width
		{
			get { return (uint)Marshal.ReadInt32( pointer, 0 ); }
		}

		/// <summary>The encoded frame's height, a multiple of 16.</summary>
		public uint height
		{
			get { return (uint)Marshal.ReadInt32( pointer, 4 ); }
		}

		[DllImport( Theora )] static extern void theora_info_init( IntPtr ci );
		[DllImport( Theora )] static extern void theora_info_clear( IntPtr ci );
		[DllImport( Theora )] static extern int theora_decode_header( IntPtr ci, IntPtr cc, IntPtr op );
	}

	/// <summary>theora_comment.</summary>
	internal class Comment : NativeStruct
	{
		public Comment()
		{
			theora_comment_init( pointer );
		}

		protected override void Clear()
		{
			theora_comment_clear( pointer );
		}

		[DllImport( Theora )] static extern void theora_comment_init( IntPtr cc );
		[DllImport( Theora )] static extern void theora_comment_clear( IntPtr cc );
	}

	/// <summary>theora_state: the decoder; it must be cleared before its Info.</summary>
	internal class State : NativeStruct
	{
		protected override void Clear()
		{
			theora_clear( pointer );
		}

		public int decode_init( Info info )
		{
			return theora_decode_init( pointer, info.pointer );
		}

		public int decode_packetin( Packet packet )
		{
			return theora_decode_packetin( pointer, packet.pointer );
		}

		public int decode_YUVout( YUVBuffer buffer )
		{
			return theora_decode_YUVout( pointer, buffer.pointer );
		}

		public long granulepos
		{
			get { return Marshal.ReadInt64( pointer, 8 ); }
		}

		public double granule_time( long granulepos )
		{
			return theora_granule_time( pointer, granulepos );
		}

		[DllImport( Theora )] static extern void theora_clear( IntPtr th );
		[DllImport( Theora )] static extern int theora_decode_init( IntPtr th, IntPtr c );
		[DllImport( Theora )] static extern int theora_decode_packetin( IntPtr th, IntPtr op );
		[DllImport( Theora )] static extern int theora_decode_YUVout( IntPtr th, IntPtr yuv );
		[DllImport( Theora )] static extern double theora_granule_time( IntPtr th, long granulepos );
	}

	/// <summary>yuv_buffer: the planes point into the decoder's memory.</summary>
	internal class YUVBuffer : NativeStruct
	{
		public int y_width
		{
			get { return Marshal.ReadInt32( pointer, 0 ); }
		}

		public int y_height
		{
			get { return Marshal.ReadInt32( pointer, 4 ); }
		}

		public int y_stride
		{
			get { return Marshal.ReadInt32( pointer, 8 ); }
		}

		public int uv_stride
		{
			get { return Marshal.ReadInt32( pointer, 20 ); }
		}

		public IntPtr y
		{
			get { return Marshal.ReadIntPtr( pointer, 24 ); }
		}

		public IntPtr u
		{
			get { return Marshal.ReadIntPtr( pointer, 32 ); }
		}

		public IntPtr v
		{
			get { return Marshal.ReadIntPtr( pointer, 40 ); }
		}
	}
}
