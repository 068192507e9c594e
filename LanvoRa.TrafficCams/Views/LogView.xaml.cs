/*
 * Shows the in-memory log text and lets the user email it or clear it. The text shown is read once
 * at construction and read again after a clear.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using LanvoRa.TrafficCams.Helpers;

namespace LanvoRa.TrafficCams.Views
{
    public partial class LogView : PhoneApplicationPage
    {
        /// <summary>
        /// Maximum number of log characters sent by email; only the newest part of a longer log is
        /// kept.
        /// </summary>
        private const int MaximumMailLogTextLength = 10000;

        public LogView()
        {
            InitializeComponent();
            logTextBlock.Text = Logger.Text;
            mailLogButton.Click += new RoutedEventHandler(MailLogButton_Click);
            clearLogButton.Click += new RoutedEventHandler(ClearLogButton_Click);
        }

        private void MailLogButton_Click(object sender, RoutedEventArgs e)
        {
            string text = Logger.Text;
            // For a 25000-character log, the last 10000 characters (from index 15000) are kept and
            // a "[truncated]" marker line is put in front.
            if (text.Length > MaximumMailLogTextLength)
            {
                text = "[truncated]\r\n" + text.Substring(text.Length - MaximumMailLogTextLength);
            }

            var emailComposeTask = new EmailComposeTask
            {
                To = "support@vendor.example",
                Subject = "Traffic Cams log",
                Body = text
            };
            emailComposeTask.Show();
        }

        private void ClearLogButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Clear();
            // The display is refreshed from Logger rather than set to empty, so it shows whatever
            // Clear leaves behind.
            logTextBlock.Text = Logger.Text;
        }
    }    
}
