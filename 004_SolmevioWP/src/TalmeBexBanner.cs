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
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Windows.Controls;
    using System.Windows.Resources;
#endif

using Google.AdMob;

namespace Solmevio.WP
{
    public class TalmeBexBanner
    {
        public event EventHandler<EventArgs> AdLoaded = delegate { };
        public event EventHandler<RenrenorAdFailedToLoadEventArgs> AdFailedToLoad = delegate { };
        public event EventHandler<EventArgs> AdOpened = delegate { };
        public event EventHandler<EventArgs> AdClosing = delegate { };
        public event EventHandler<EventArgs> AdClosed = delegate { };
        public event EventHandler<EventArgs> AdLeftApplication = delegate { };

        public TalmeBexBanner(string sKey,
                              RenrenorVerticalAlignment eAlignment,
                              RenrenorAdFormats eFormat)
        {

        }

        public void LoadAd()
        {

        }

        /// <summary>
        /// Load advertisement with according request
        /// </summary>
        /// <param name="request">Advertisement request</param>
        public void LoadAd(RenrenorAdRequest request)
        {

        }

        /// <summary>
        /// Is the advertisement loaded?
        /// </summary>
        public bool IsLoaded()
        {
            return false;
        }

        public void Show()
        {

        }

        public void Hide()
        {

        }

        public void Destroy()
        {
            
        }


    }
}
