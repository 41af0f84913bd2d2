// Stand-in: namespaces that the built files import and that no library here gives.
// Each is declared empty; a namespace only has to exist for its `using` line to compile.

// The Windows Phone plug-ins' Silverlight imports (the `#else` branch of `#if WINDOWS`) and the WP AdMob SDK.
namespace System.Windows { }
namespace System.Windows.Controls { }
namespace System.Windows.Threading { }
namespace System.Windows.Resources { }
namespace System.Windows.Media.Animation { }
namespace Google.AdMob { }
