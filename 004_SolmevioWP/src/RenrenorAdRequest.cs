using System;
using System.Collections.Generic;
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

using Google.AdMob;

namespace Solmevio.WP
{
    public class RenrenorAdRequest 
    {
        public RenrenorAdRequest()
        {
            
        }

        /// <summary>
        /// Gets and sets the user's d a t e of birth.
        /// </summary>
        public DateTimeOffset? Birthday { get; set; }

        /// <summary>
        /// Gets or sets a dictionary of custom R e q u e s t extras to use when fetching advertising.
        /// For a complete list of supported parameters, please have a look at the AdMob iOS network
        /// integration guide: https://developers.google.com/mobile-ads-sdk/docs/ios/adnetworks
        /// </summary>
        public IDictionary<string, string> Extras { get; set; }

        /// <summary>
        /// Gets or sets the flag that determines whether to enable testing.
        /// </summary>
        /// <value><c>true</c> if test mode; otherwise, <c>false</c>.</value>
        public bool ForceTesting { get; set; }

        /// <summary>
        /// Keywords
        /// </summary>
        /// <value>The keywords.</value>
        public string[] Keywords { get; set; }


        
    }
}
