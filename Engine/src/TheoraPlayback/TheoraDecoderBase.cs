/*
 * Decodes a Theora stream in order: ReadHeader takes the first header packet and adopts its stream
 * state, ProcessPacket reads the remaining header packets and raises OnInit once with the frame
 * size, and DecodeFrame then writes frames into a shared YUV buffer that subclasses read via
 * GetFrameBuffer. SubmitPage feeds Ogg pages into the adopted stream.
 */
using System;
using Engine;
using Engine.MathEx;
using OggVorbisTheora.ogg;
using OggVorbisTheora.theora;

namespace TheoraPlayback {
	abstract class TheoraDecoderBase : IDisposable {
		internal Audio.OggPlayback.OggStreamPlayer Host;
		Info info;
		Comment comment;
		StreamState stream;
		State state;
		Packet workPacket;
		/// <summary>
		/// The value is 0 before any header and 1 after ReadHeader, and it rises by one per header
		/// packet; reaching 3 triggers OnInit, and 4 means the headers are done.
		/// </summary>
		int headerStage;

		YUVBuffer yuvBuffer;

		/// <summary>
		/// This stays false until DecodeFrame succeeds, so RequestBlit never blits an undecoded
		/// buffer.
		/// </summary>
		bool frameReady;

		protected abstract void OnInit( Vec2i size );

		protected abstract void OnBlit();

		protected YUVBuffer GetFrameBuffer()
		{
			return yuvBuffer;
		}

		public TheoraDecoderBase()
		{
			info = new Info();
			comment = new Comment();
			state = new State();
			yuvBuffer = new YUVBuffer();
			workPacket = new Packet();
		}

		public virtual void Dispose()
		{
			if( workPacket != null )
			{
				workPacket.Dispose();
				workPacket = null;
			}

			if( yuvBuffer != null )
			{
				yuvBuffer.Dispose();
				yuvBuffer = null;
			}

			if( state != null )
			{
				state.Dispose();
				state = null;
			}

			if( info != null )
			{
				info.Dispose();
				info = null;
			}

			if( comment != null )
			{
				comment.Dispose();
				comment = null;
			}

			if( stream != null )
			{
				stream.Dispose();
				stream = null;
			}
		}

		public void RequestBlit()
		{
			if( frameReady )
				OnBlit();
		}

		internal void InitDecoder()
		{
			// decode_init
			state.decode_init( info );
		}

		/// <summary>
		/// stream is only set by a successful ReadHeader, so calling this earlier throws on null.
		/// </summary>
		internal void SubmitPage( Page page )
		{
			// pagein
			stream.pagein( page );
		}

		internal bool ReadHeader( Packet packet, StreamState tmpStream )
		{
			// decode_header
			int er = info.decode_header( comment, packet );
			if( er >= 0 )
			{
				// next stage
				stream = tmpStream;
				headerStage = 1;
				return true;
			}
			else
				return false;
		}

		internal bool ProcessPacket( Packet packet, ref bool needMoreData )
		{
			needMoreData = false;

			// For example, ReadHeader sets 1, two header packets raise it to 3, and the next call
			// reports the size and stops.
			if( headerStage == 3 )
			{
				OnInit( new Vec2i( (int)info.width, (int)info.height ) );
				headerStage = 4;
				return false;
			}

			if( headerStage == 4 )
				return false;

			int result = stream.packetout( packet );
			if( result == 1 )
			{
				result = info.decode_header( comment, packet );
				if( result != 0 )
				{
					throw new Exception( StringHelpers.DecodeBase64Unicode( "aQBuAHYAYQBsAGkAZAAgAHMAdAByAGUAYQBtAA==" ) );
				}

				headerStage = headerStage + 1;
				return true;
			}

			if( result < 0 )
			{
				throw new Exception( StringHelpers.DecodeBase64Unicode( "aQBuAHYAYQBsAGkAZAAgAHMAdAByAGUAYQBtAA==" ) );
			}

			// packetout returned 0, meaning there is no complete packet yet, so the caller should
			// submit another page.
			needMoreData = true;
			return true;
		}

		internal bool DecodeFrame()
		{
			int er = stream.packetout( workPacket );
			// When there is no packet or a gap, the previous frame and frameReady are kept.
			if( er <= 0 )
			{
				return false;
			}

			state.decode_packetin( workPacket );

			state.decode_YUVout( yuvBuffer );

			frameReady = true;

			return true;
		}

		internal float GetTime()
		{
			return (float)state.granule_time( state.granulepos );
		}

		internal Vec2i GetFrameSize()
		{
			return new Vec2i( (int)info.width, (int)info.height );
		}
	}
}
