/*
 * Plays an Ogg file with a video stream and an optional audio stream, reading the file in
 * 4096-byte blocks through an ogg sync state and handing complete pages to a Theora decoder and a
 * Vorbis output. Initialize first matches beginning-of-stream pages to whichever component accepts
 * their first packet, then feeds pages until both have read their remaining headers, and only then
 * initializes synthesis and the decoder. Each Update adds its delta to CurrentTime and keeps
 * pulling data and decoding frames until the video time passes it. While the sound is really
 * playing, the sound's playback time caps CurrentTime. Dispose, Update, SetPaused and
 * SetSoundPosition all take syncLock.
 */
using System;
using Engine;
using Engine.MathEx;
using Engine.FileSystem;
using OggVorbisTheora;
using ogg = OggVorbisTheora.ogg;
using TheoraPlayback;
namespace Audio.OggPlayback {
    internal sealed class OggStreamPlayer : IDisposable {
        internal VirtualFileStream SourceStream;
        TheoraDecoderBase decoder;
        VorbisStreamBase output;
        ogg.SyncState syncState;
        ogg.Page page;
        bool audioStarted;
        internal float CurrentTime;
        bool endOfStream;
        bool paused;
        bool in3D;
        Vec3 soundPosition;
        /// <summary>
        /// Engine time of the last Update that got past the null, end and pause checks, including
        /// calls later skipped for a delta over 1.
        /// </summary>
        float lastUpdateTime;
        /// <summary>
        /// ApplyPlaybackState takes no lock of its own. It relies on being called from Update,
        /// which already holds this lock.
        /// </summary>
        internal object syncLock = new object();

        /// <summary>
        /// The order matters: InitializeSynthesis and InitDecoder run only after both header
        /// passes. A component that claimed no stream has already been disposed and set to null by
        /// then, so the null checks skip it.
        /// </summary>
        public void Initialize( VirtualFileStream stream,
            TheoraDecoderBase decoder, VorbisStreamBase output,
            bool in3D ) {
            this.SourceStream = stream;
            this.output = output;
            this.decoder = decoder;
            this.in3D = in3D;
            if( decoder != null )
                decoder.Host = this;
            if( output != null )
                output.Player = this;
            syncState = ( new ogg.SyncState() );
            page = ( new ogg.Page() );
            ReadStreamHeaders();
            ReadRemainingHeaders();
            if( this.output != null )
                this.output.InitializeSynthesis();
            if( this.decoder != null )
                this.decoder.InitDecoder();
            // With a zero delta, audio is not started and the catch-up loop runs once before a
            // blit is requested.
            Update( 0.0f );
        }

        /// <summary>
        /// Pausing comes first, so the output still receives OnSetPause while it exists. The nulled
        /// fields make any later Update return at the decoder check. SetPaused takes the same lock
        /// again, which is allowed because Monitor locks are reentrant.
        /// </summary>
        public void Dispose() {
            lock( syncLock ) {
                SetPaused( true );
                if( decoder != null ) {
                    decoder.Dispose();
                    decoder = null;
                }
                if( output != null ) {
                    output.Dispose();
                    output = null;
                }
                if( syncState != null ) {
                    syncState.Dispose();
                    syncState = null;
                }
                if( page != null ) {
                    page.Dispose();
                    page = null;
                }
                if( SourceStream != null ) {
                    SourceStream.Close();
                    SourceStream = null;
                }
            }
        }

        public VorbisStreamBase Output { get { return output; } }
        public TheoraDecoderBase Decoder { get { return decoder; } }
        public bool EndOfStream { get { return endOfStream; } }

        /// <summary>
        /// Returns 0 once the stream has no more bytes. Callers treat that as the end of the file,
        /// or as an error while headers are still being read.
        /// </summary>
        private int ReadData() {
            IntPtr buffer = syncState.buffer( 4096 );
            int bytesRead = SourceStream.ReadUnmanaged( buffer, 4096 );
            syncState.wrote( bytesRead );
            return bytesRead;
        }

        /// <summary>
        /// Running out of data before the first page that does not begin a stream throws.
        /// </summary>
        private void ReadStreamHeaders() {
            ogg.Packet packet = new ogg.Packet();
            bool searching = true;
            int audioFound = 0;
            int videoFound = 0;
            while( searching ) {
                if( ReadData() == 0 ) {
                    packet.Dispose();
                    throw new Exception( StringHelpers.DecodeBase64Unicode( "SQBuAHYAYQBsAGkAZAAgAG8AZwBnACAAZgBpAGwAZQA=" ) );
                }
                // Example: a video BOS page, then an audio BOS page, then a data page. This sets
                // up two stream states, and the data page goes to both components and ends the
                // search.
                while( syncState.pageout( page ) > 0 ) {
                    if( page.bos() == 0 ) {
                        if( decoder != null && videoFound > 0 )
                            decoder.SubmitPage( page );
                        if( output != null && audioFound > 0 )
                            output.SubmitPage( page );
                        // The first page that does not begin a stream still carries data. It is
                        // submitted to the components that were found instead of being dropped.
                        searching = false;
                        break;
                    }
                    ogg.StreamState streamState = new ogg.StreamState();
                    streamState.init( page.serialno() );
                    streamState.pagein( page );
                    streamState.packetout( packet );
                    // An accepted stream state skips the Dispose below, so it stays alive after
                    // this loop.
                    if( decoder != null && decoder.ReadHeader( packet, streamState ) ) {
                        videoFound = 1;
                        continue;
                    }
                    if( output != null && output.ReadStreamHeader( packet, streamState ) ) {
                        audioFound = 1;
                        continue;
                    }
                    streamState.Dispose();
                }
            }
            // A component that recognised no stream is dropped here. Later code then sees it as
            // null and skips it.
            if( videoFound == 0 && decoder != null ) {
                decoder.Dispose();
                decoder = null;
            }
            if( audioFound == 0 && output != null ) {
                output.Dispose();
                output = null;
            }
            packet.Dispose();
        }

        private void ReadRemainingHeaders() {
            ogg.Packet packet = new ogg.Packet();
            bool videoPending = true;
            bool audioPending = true;
            // Each component drains packets until it returns false (its headers are done) or asks
            // for more data. Then one buffered page goes to both components, or else another block
            // is read.
            while( ( decoder != null && videoPending ) || ( output != null && audioPending ) ) {
                // This flag is shared: once video asks for more data, the audio loop is skipped in
                // the same pass.
                bool needMoreData = false;
                while( decoder != null && videoPending && !needMoreData )
                    videoPending = decoder.ProcessPacket( packet, ref needMoreData );
                while( output != null && audioPending && !needMoreData )
                    audioPending = output.DecodePacket( packet, ref needMoreData );
                if( syncState.pageout( page ) > 0 ) {
                    if( decoder != null )
                        decoder.SubmitPage( page );
                    if( output != null )
                        output.SubmitPage( page );
                }
                else {
                    if( ReadData() == 0 ) {
                        packet.Dispose();
                        throw new Exception( StringHelpers.DecodeBase64Unicode( "SQBuAHYAYQBsAGkAZAAgAG8AZwBnACAAZgBpAGwAZQA=" ) );
                    }
                }
            }
            packet.Dispose();
        }

        /// <summary>
        /// More data is read only when a requested fill or decode reports it is not ready. Every
        /// complete page from that block is then submitted to both components. A zero-byte read
        /// sets endOfStream, which ends the decode loop in Update.
        /// </summary>
        internal void ApplyPlaybackState( bool fillAudio, bool decodeVideo ) {
            bool audioReady = true;
            bool videoReady = true;
            if( fillAudio && output != null ) {
                audioReady = output.FillPcmBuffer();
            }
            if( decodeVideo && decoder != null ) {
                videoReady = decoder.DecodeFrame();
            }
            if( EndOfStream )
                return;
            if( audioReady && videoReady )
                return;
            int bytesRead = ReadData();
            while( syncState.pageout( page ) > 0 ) {
                if( decoder != null )
                    decoder.SubmitPage( page );
                if( output != null )
                    output.SubmitPage( page );
            }
            if( bytesRead == 0 )
                endOfStream = true;
        }

        public void Update( float delta ) {
            lock( syncLock ) {
                if( decoder == null )
                    return;
                if( EndOfStream )
                    return;
                if( IsPaused )
                    return;
                lastUpdateTime = EngineApp.Instance.Time;
                // A delta over 1 is dropped, so CurrentTime does not jump. Example: a 1.5 delta
                // returns here and the clock stays put.
                if( delta > 1.0f )
                    return;
                // Audio starts on the first nonzero delta, not during Initialize's Update(0).
                if( output != null && !audioStarted && delta != 0f ) {
                    output.StartAudioStream();
                    audioStarted = true;
                }
                bool catchUp;
                do {
                    CurrentTime += delta;
                    bool playing = false;
                    if( output != null )
                        playing = output.IsSoundRealPlaying();
                    // PCM is refilled here only while the sound is not really playing. Video
                    // frames are always decoded until the decoder's time passes CurrentTime.
                    while( CurrentTime > decoder.GetTime() && !EndOfStream )
                        ApplyPlaybackState( !playing, true );
                    catchUp = false;
                    if( output != null && playing ) {
                        if( CurrentTime > output.GetPlaybackTime() )
                            CurrentTime = output.GetPlaybackTime();
                        // While the sound is playing it is the clock. CurrentTime may not pass the
                        // sound time, and if it falls more than 0.4 s behind, another delta is
                        // added. For example, sound at 2.0 and video at 1.5 gives 1.9 < 2.0, so
                        // the loop runs again. A zero delta cannot close the gap, so it runs once.
                        catchUp = delta != 0f && CurrentTime + 0.4f < output.GetPlaybackTime();
                    }
                } while( catchUp );
                // One blit request per Update, made after all catch-up passes.
                decoder.RequestBlit();
            }
        }

        public bool IsPaused { get { return paused; } }

        /// <summary>
        /// The output is notified on every call, even when the value does not change.
        /// </summary>
        public void SetPaused( bool value ) {
            lock( syncLock ) {
                paused = value;
                if( output != null ) {
                    output.OnSetPause( paused );
                }
            }
        }

        public bool In3D { get { return in3D; } }

        public Vec3 SoundPosition { get { return soundPosition; } }

        /// <summary>
        /// The output is notified only when the position actually changes.
        /// </summary>
        public void SetSoundPosition( Vec3 position ) {
            lock( syncLock ) {
                if( soundPosition != position ) {
                    soundPosition = position;
                    if( output != null )
                        output.OnUpdateSoundPosition();
                }
            }
        }

        public float LastUpdateTime { get { return lastUpdateTime; } }
    }
}
