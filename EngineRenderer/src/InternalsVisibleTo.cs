// The test assembly drives the wrappers' internal state (queued GUI items, native fields).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo( "Tests" )]
