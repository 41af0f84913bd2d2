using System;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

#if WINDOWS
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Media;
    using Windows.UI.Xaml.Shapes;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Media.Imaging;
    using Windows.UI.Xaml.Resources;
#else
    using System.Windows;
    using System.Windows.Threading;
    using System.Windows.Controls;
    using System.Windows.Resources;
#endif

namespace Solmevio.WP
{
    public class RenrenorAdFailedToLoadEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets a description of the error.
        /// </summary>
        public string Message { get; set; }
    }
}
