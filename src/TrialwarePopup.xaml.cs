/*
 * A user control that prompts a trial user: OK opens this app's store details page, and OK or
 * Cancel collapses the control and raises PopupClosed so the host can react. Three other buttons
 * open store pages of other apps by content identifier, and one opens a web page in the browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;

namespace NiftyHelper
{
    public partial class TrialwarePopup : UserControl
    {
        public TrialwarePopup()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Raised only after OK or Cancel collapse the control; the other buttons leave it visible
        /// and raise nothing.
        /// </summary>
        public event Action PopupClosed;

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With no ContentIdentifier set, the task shows the current app's own details page.
            var detailsTask = new MarketplaceDetailTask();
            detailsTask.Show();
            this.Visibility = Visibility.Collapsed;
            this.PopupClosed();

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            this.PopupClosed();

        }

        private void timeTeacher_Click(object sender, RoutedEventArgs e)
        {
            // Setting ContentIdentifier targets that app's page instead of this one's.
            var detailsTask = new MarketplaceDetailTask()
            {
                ContentIdentifier = "TIME_TEACHER_CONTENT_ID"
            };

            detailsTask.Show();
        }

        private void antonyms_Click(object sender, RoutedEventArgs e)
        {
            var detailsTask = new MarketplaceDetailTask()
            {
                ContentIdentifier = "ANTONYMS_CONTENT_ID"
            };

            detailsTask.Show();
        }

        private void memory_Click(object sender, RoutedEventArgs e)
        {
            var detailsTask = new MarketplaceDetailTask()
            {
                ContentIdentifier = "MEMORY_CONTENT_ID"
            };

            detailsTask.Show();
        }

        private void solderel_Click(object sender, RoutedEventArgs e)
        {
            // The popup stays visible while the browser opens.
            WebBrowserTask browserTask = new WebBrowserTask();
            browserTask.URL = "http://www.developer.example";
            browserTask.Show();
        }
    }
}
