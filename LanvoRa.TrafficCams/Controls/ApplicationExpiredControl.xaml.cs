/*
 * Shows the expiry notice that App puts in place of a page's content; its button opens a
 * Marketplace search limited to applications.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Tasks;

namespace LanvoRa.TrafficCams.Controls
{
    public partial class ApplicationExpiredControl : UserControl
    {
        public ApplicationExpiredControl()
        {
            InitializeComponent();
            goToMarketplaceButton.Click += new RoutedEventHandler(GoToMarketplaceButton_Click);
        }

        private void GoToMarketplaceButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the control stops repeated taps while the search task launches.
            IsEnabled = false;
            var task = new MarketplaceSearchTask { SearchTerms = "Traffic Cams", ContentType = MarketplaceContentType.Applications };
            task.Show();            
        }
    }
}
