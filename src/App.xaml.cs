/*
 * Sets up the state that the app's pages share: the root frame, whether the licence is a trial,
 * the saved sort option and call-count flag, and the groups XML that the group editor edits and
 * writes back through SaveData. LoadData reads each file from isolated storage. A missing or
 * malformed settings file leaves both numbers at 0, and a Groups.xml that is missing or unreadable
 * falls back to DefaultGroups.xml, which is embedded in the assembly.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;

namespace NiftyHelper
{
    public partial class App : Application
    {
        public PhoneApplicationFrame RootFrame { get; private set; }
        public int SettingsValue { get; set; }
        public int TotalCallsVisibility { get; set; }
        public bool IsTrial { get; private set; }
        public XDocument GroupsDocument { get; set; }

        public App()
        {
            InitializeComponent();
            RootFrame = new PhoneApplicationFrame();
            // The licence is asked once, at start, and the answer is kept for the app's life.
            IsTrial = new LicenseInformation().IsTrial();

            // Saved by the settings page as "option|flag". Until then both stay 0: the first sort
            // order, with call counts shown.
            try
            {
                // With "2|-1" the option is 2 and call counts are hidden. A file holding only "2"
                // sets the option and then throws at settings[1], so the flag stays 0.
                string[] settings = LoadData("smartdialersettings.txt").Split('|');
                SettingsValue = Int32.Parse(settings[0]);
                TotalCallsVisibility = Int32.Parse(settings[1]);
            }
            catch (Exception) { }

            // The group editor saves the groups to Groups.xml; until then the default groups are used.
            try
            {
                GroupsDocument = XDocument.Parse(LoadData("Groups.xml"));
            }
            catch (Exception)
            {
                // This also runs when Groups.xml exists but is not well-formed XML, since
                // XDocument.Parse then throws.
                GroupsDocument = XDocument.Load(GetType().Assembly.GetManifestResourceStream("DefaultGroups.xml"));
            }
        }

        /// <summary>
        /// FileMode.Create replaces any earlier file of that name, so each call writes the whole
        /// content.
        /// </summary>
        public void SaveData(string data, string fileName)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(fileName, FileMode.Create, iso)))
                {
                    writer.Write(data);
                }
            }
        }

        // Throws where the file is missing.
        public string LoadData(string fileName)
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (StreamReader reader = new StreamReader(new IsolatedStorageFileStream(fileName, FileMode.Open, iso)))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
