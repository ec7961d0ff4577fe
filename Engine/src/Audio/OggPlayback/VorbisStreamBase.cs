/*
 * Decodes an Ogg Vorbis logical stream into interleaved 16-bit little-endian PCM for a playback
 * subclass. Headers come first: ReadStreamHeader takes the first one, then DecodePacket reads more
 * until three are counted. InitializeSynthesis then builds the DSP state and block from the parsed
 * info. Pages passed to SubmitPage feed streamState, and FillPcmBuffer pulls packets from it,
 * synthesizes them and writes samples into pcmBuffer, advancing BufferWritePosition.
 */
using System;
using OggVorbisTheora.vorbis;
using OggVorbisTheora.ogg;

namespace Audio.OggPlayback
{
	internal abstract class VorbisStreamBase : IDisposable
	{
		protected const int SignBit = 32768;
		internal OggStreamPlayer Player;
		internal Info StreamInfo;
		private Comment comment;
		private DspState dspState;
		private Block block;
		private StreamState streamState;
		internal int BufferWritePosition;
		private Packet packet;
		private int headerCount;

		public abstract void StartAudioStream();

		public abstract bool IsSoundRealPlaying();

		private byte[] pcmBuffer = new byte[131072];

		public VorbisStreamBase()
		{
			StreamInfo = new Info();
			comment = new Comment();
			packet = new Packet();
		}

		public virtual void Dispose()
		{
			if (packet != null)
			{
				packet.Dispose();
				packet = null;
			}
			if (dspState != null)
			{
				dspState.Dispose();
				dspState = null;
			}
			if (block != null)
			{
				block.Dispose();
				block = null;
			}
			if (StreamInfo != null)
			{
				StreamInfo.Dispose();
				StreamInfo = null;
			}
			if (comment != null)
			{
				comment.Dispose();
				comment = null;
			}
			if (streamState != null)
			{
				streamState.Dispose();
				streamState = null;
			}
		}

		internal void InitializeSynthesis()
		{
			dspState = new DspState();
			dspState.synthesis_init(StreamInfo);
			block = new Block();
			block.init(dspState);
		}

		internal void SubmitPage(Page page)
		{
			streamState.pagein(page);
		}

		/// <summary>
		/// On success this adopts the caller's stream state for later packet reads and counts one
		/// header; on failure nothing is stored.
		/// </summary>
		internal bool ReadStreamHeader(Packet headerPacket, StreamState state)
		{
			int result = StreamInfo.synthesis_headerin(comment, headerPacket);
			if (result >= 0)
			{
				streamState = state;
				headerCount = 1;
				return true;
			}
			return false;
		}

		internal bool DecodePacket(Packet headerPacket, ref bool needMoreData)
		{
			needMoreData = false;
			// After three headers the header phase is over, so false tells the caller to stop
			// feeding header packets.
			if (headerCount == 3)
			{
				return false;
			}
			int result = streamState.packetout(headerPacket);
			if (result == 1)
			{
				int headerResult = StreamInfo.synthesis_headerin(comment, headerPacket);
				if (headerResult != 0)
				{
					string headerError = StringHelpers.DecodeBase64Unicode("SQBuAHYAYQBsAGkAZAAgAHMAdAByAGUAYQBtAA==");
					throw new Exception(headerError);
				}
				headerCount++;
				return true;
			}
			// Zero from packetout means the current pages hold no complete packet yet, so the
			// caller must submit another page.
			if (result >= 0)
			{
				needMoreData = true;
				return true;
			}
			string packetError = StringHelpers.DecodeBase64Unicode("SQBuAHYAYQBsAGkAZAAgAHMAdAByAGUAYQBtAA==");
			throw new Exception(packetError);
		}

		internal unsafe bool FillPcmBuffer()
		{
			// When not playing, buffered output is discarded and one loop pass consumes decoded
			// frames without writing them.
			bool playing = IsSoundRealPlaying();
			if (!playing)
			{
				BufferWritePosition = 0;
			}
			while (!IsBufferFull())
			{
				float** pcm;
				int frames = dspState.synthesis_pcmout(out pcm);
				if (frames > 0 && BufferWritePosition < pcmBuffer.Length)
				{
					int framesRead;
					if (playing)
					{
						int freeBytes = pcmBuffer.Length - BufferWritePosition;
						// Each frame takes two bytes per channel, so stereo with 1000 bytes free
						// fits 250 frames.
						int framesFree = freeBytes / (StreamInfo.channels * 2);
						for (framesRead = 0; framesRead < frames && framesRead < framesFree; framesRead++)
						{
							for (int channel = 0; channel < StreamInfo.channels; channel++)
							{
								// Samples are scaled to the 16-bit range and clamped; for example
								// 0.5 gives 16383, stored as low byte 0xFF, then high byte 0x3F.
								int sample = (int)(pcm[channel][framesRead] * 32767f);
								if (sample < -32768)
								{
									sample = -32768;
								}
								if (sample > 32767)
								{
									sample = 32767;
								}
								if (sample < 0)
								{
									sample |= SignBit;
								}
								pcmBuffer[BufferWritePosition++] = (byte)sample;
								pcmBuffer[BufferWritePosition++] = (byte)(sample >> 8);
							}
						}
					}
					else
					{
						framesRead = frames;
					}
					// Only the frames actually copied are marked consumed, so any left over stay
					// for the next call.
					dspState.synthesis_read(framesRead);
				}
				else
				{
					// With no decoded frames ready, the next packet is synthesized; false means
					// the stream needs more pages.
					int packetResult = streamState.packetout(packet);
					if (packetResult <= 0)
					{
						return false;
					}
					int blockResult = block.synthesis(packet);
					if (blockResult == 0)
					{
						dspState.synthesis_blockin(block);
					}
				}
				if (!playing)
				{
					break;
				}
			}
			return true;
		}

		public bool IsBufferFull()
		{
			// The buffer counts as full at 32768 written bytes, a quarter of pcmBuffer's size; a
			// single pass can still write past that point.
			return BufferWritePosition >= SignBit;
		}

		public virtual void OnSetPause(bool isPause)
		{
		}

		protected internal virtual void OnUpdateSoundPosition()
		{
		}

		/// <summary>
		/// Converts the DSP state's current granule position into seconds of decoded audio.
		/// </summary>
		internal float GetPlaybackTime()
		{
			return (float)dspState.granule_time(dspState.granulepos);
		}
	}
}
