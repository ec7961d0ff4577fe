// The test assembly drives the playback classes (OggStreamPlayer, TheoraVideoTexture, VideoLoadOptions).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo( "Tests" )]
