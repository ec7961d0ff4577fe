// The test assembly drives the internal ImageButton and the resources class.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo( "Tests" )]
