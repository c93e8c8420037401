[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PanelStandIn")]
// The runtime tests (tests/Ace/Runtime) drive the internal transport classes directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MasterPanel.Tests")]
