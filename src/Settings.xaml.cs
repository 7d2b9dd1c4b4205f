/*
 * Settings page that shows the app's stored dial mode (1 to 3) and total-calls flag as radio
 * buttons and a checkbox, then writes the choices back. The constructor reads both values from the
 * running App instance. SaveSettings runs from both the save button and the back key, persisting
 * the pair to a file and updating the App's in-memory fields.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using System.Windows.Media.Animation;



namespace NiftyHelper
{
    public partial class Settings : PhoneApplicationPage
    {
        private App thisApp;

        public Settings()
        {
            InitializeComponent();

            thisApp = Application.Current as App;

            switch (thisApp.SettingsValue)
            {
                case 1:
                    this.rdo1.IsChecked = true;
                    break;
                case 2:
                    this.rdo2.IsChecked = true;
                    break;
                case 3:
                    this.rdo3.IsChecked = true;
                    break;
                // Any stored value other than 1 to 3, such as 0, falls back to the first option.
                default:
                    this.rdo1.IsChecked = true;
                    break;
            }

            // Only -1 means unchecked; any other value, including 0, checks the box.
            if (thisApp.TotalCallsVisibility == -1)
            {
                this.chkTotalCalls.IsChecked = false;
            }
            else
            {
                this.chkTotalCalls.IsChecked = true;
            }
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            SaveSettings();
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
        }

        /// <summary>
        /// The event is not cancelled, so back navigation still proceeds after saving.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            SaveSettings();
        }

        void SaveSettings()
        {
            // If no radio button is checked, settings stays 0, which the constructor's default
            // later shows as the first option.
            int settings = 0;
            int totalCalls = 0;
            if ((bool)rdo1.IsChecked)
                settings = 1;
            if ((bool)rdo2.IsChecked)
                settings = 2;
            if ((bool)rdo3.IsChecked)
                settings = 3;
            if ((bool)chkTotalCalls.IsChecked)
                totalCalls = 1;
            else
                totalCalls = -1;

            // For example, the second option with the box unchecked is saved as "2|-1".
            thisApp.SaveData(settings.ToString() + "|" + totalCalls.ToString(), "smartdialersettings.txt");
            thisApp.SettingsValue = settings;
            thisApp.TotalCallsVisibility = totalCalls;
        }
    }
}
