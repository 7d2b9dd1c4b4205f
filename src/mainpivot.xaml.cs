/*
 * Shows a phone page with a list of contact groups and the contacts that belong to the chosen
 * group. All contacts live in one XML document, kept in isolated storage as AllContacts.xml and
 * held in memory as AllContacts. Each change (adding, renaming, deleting, clearing call counts or
 * counting a call) edits AllContacts, writes the whole document back with SaveContactFile, and
 * rebuilds the name list with LoadContacts. Handlers save lstGroup.SelectedIndex in
 * SelectedItemIndex before such a change and restore it afterwards. The name popup, phone chooser,
 * call and SMS tasks exchange data with the page through events and shared properties such as
 * GroupID, Number, ContactID and NewContact.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Xml.Linq;
using NiftyHelper.objects;
using Microsoft.Phone.Tasks;
using System.Text;
using System.Windows.Threading;

namespace NiftyHelper
{
    public partial class mainpivot : PhoneApplicationPage, INotifyPropertyChanged
    {
        public string ContactName { get; set; }
        /// <summary>
        /// Holds the ContactID of the contact last chosen for editing or calling;
        /// getUserName1_OnNameChanged looks up the element to rename by this value.
        /// </summary>
        public string ContactID { get; set; }
        /// <summary>
        /// Set by the phone number chooser's Completed handler and read when
        /// getUserName1_OnNameChanged builds a new contact element.
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// Group filter for LoadContacts and listBox_SelectionChanged, and the GroupID stamped on a
        /// newly added contact.
        /// </summary>
        public string GroupID { get; set; }
        /// <summary>
        /// Keeps the group list position across a LoadContacts call so handlers can put the
        /// selection back afterwards.
        /// </summary>
        public int SelectedItemIndex { get; set; }
        /// <summary>
        /// Tells getUserName1_OnNameChanged whether the entered name creates a contact (true, set
        /// by btnAdd_Click) or renames the one in ContactID (false).
        /// </summary>
        public bool NewContact { get; set; }
        /// <summary>
        /// In-memory copy of AllContacts.xml: a ContactNames root holding ContactDetails elements,
        /// each with ContactID, GroupID, NickName, PhoneNumber and TotalCalls children.
        /// </summary>
        public XDocument AllContacts;
        private App thisApp;

        /// <summary>
        /// Delays enabling the trial popup's cancel button; EnableButton stops it on its first
        /// tick, so it fires once.
        /// </summary>
        DispatcherTimer dt = new DispatcherTimer();
        public mainpivot()
        {
            InitializeComponent();
            thisApp = Application.Current as App;
            // Contacts load before the groups are bound, so lstGroup has no selection yet and
            // LoadContacts lists every contact without a group filter.
            CreateContacts();
            LoadGroupItems();
            Loaded += new RoutedEventHandler(mainpivot_Loaded);

            //if the app is a trial.. display warning that has to be dismissed
            if (thisApp.IsTrial)
            {
                ApplicationBar.IsVisible = false;
                // 3000 ms, so the trial popup cannot be dismissed for three seconds.
                dt.Interval = new TimeSpan(0, 0, 0, 0, 3000);
                trialwarePopup1.btnCancel.IsEnabled = false;
                dt.Tick += (EnableButton);
                dt.Start();
                trialwarePopup1.Visibility = Visibility.Visible;
            }
            else
                trialwarePopup1.Visibility = System.Windows.Visibility.Collapsed;

            // Binding to the page itself lets XAML bindings reach TotalCallsVisibility, and
            // NotifyPropertyChanged refreshes them when it changes.
            DataContext = this;
            TotalCallsVisibility = thisApp.TotalCallsVisibility;
            trialwarePopup1.PopupClosed += new Action(trialwarePopup1_PopupClosed);
            getUserName1.OnNameChanged += new Action<string>(getUserName1_OnNameChanged);
        }
         
        /// <summary>
        /// While the name popup is open, the back key only closes the popup; otherwise the default
        /// back navigation runs.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (getUserName1.Visibility == Visibility.Visible)
            {
                getUserName1.Visibility = Visibility.Collapsed;
                e.Cancel = true;
            }
        }

        private void EnableButton(object sender, EventArgs e)
        {
            trialwarePopup1.btnCancel.IsEnabled = true;
            dt.Stop();
        }

        void trialwarePopup1_PopupClosed()
        {
            trialwarePopup1.Visibility = System.Windows.Visibility.Collapsed;
            ApplicationBar.IsVisible = true;
        }

        private void mainpivot_Loaded(object sender, RoutedEventArgs e)
        {
            // With a group already selected the storyboard is played; with none, the name list
            // gets a 42-pixel top margin instead.
            if (lstGroup.SelectedIndex != -1)
                sbItemSelected.Begin();
            else
                lstName.Margin = new System.Windows.Thickness(0, 42, 0, 0);
        }

        /// <summary>
        /// Coming back from another page rebinds groups and contacts and re-reads
        /// TotalCallsVisibility, so edits made on those pages show up here.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            LoadGroupItems();
            LoadContacts();
            TotalCallsVisibility = thisApp.TotalCallsVisibility;
        }

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against a cleared selection so GroupID is never read from a null item.
            if (lstGroup.SelectedIndex == -1 || lstGroup.SelectedItem == null) return;

            GroupID = ((GroupDetails)lstGroup.SelectedItem).GroupID;

            IEnumerable<XElement> elements;
            // SettingsValue picks the order. Value 1 and any unknown value sort by TotalCalls
            // descending, with ties broken by NickName; 2 sorts by NickName; 3 keeps document
            // order. Example for value 1: Bob 5, Cy 2, Ann 2 gives Bob, Ann, Cy.
            switch (thisApp.SettingsValue)
            {
                case 1:
                    // TotalCalls is converted to an int so that 10 sorts above 9; comparing the
                    // strings would put "9" first.
                    elements = from element in AllContacts.Descendants("ContactDetails")
                               orderby Convert.ToInt32(element.Element("TotalCalls").Value) descending, element.Element("NickName").Value
                               where element.Element("GroupID").Value == GroupID
                               select element;
                    break;
                case 2:
                    elements = from element in AllContacts.Descendants("ContactDetails")
                               orderby element.Element("NickName").Value
                               where element.Element("GroupID").Value == GroupID
                               select element;
                    break;
                case 3:
                    elements = from element in AllContacts.Descendants("ContactDetails")
                               where element.Element("GroupID").Value == GroupID
                               select element;
                    break;
                default:
                    elements = from element in AllContacts.Descendants("ContactDetails")
                               orderby Convert.ToInt32(element.Element("TotalCalls").Value) descending, element.Element("NickName").Value
                               where element.Element("GroupID").Value == GroupID
                               select element;
                    break;
            }
            
            List<ContactDetails> Contacts = new List<ContactDetails>();
            foreach (XElement element in elements)
            {
                // The constructor takes ContactID, GroupID, NickName, PhoneNumber and TotalCalls
                // in that order, matching the element names.
                Contacts.Add(new ContactDetails(element.Element("ContactID").Value, element.Element("GroupID").Value, element.Element("NickName").Value, element.Element("PhoneNumber").Value, element.Element("TotalCalls").Value));
            }
            lstName.ItemsSource = Contacts;
            sbItemSelected.Begin();
        }

        private void LoadGroupEditor(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/groupeditor.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Opens the phone chooser and the name popup together. The chooser's Completed handler
        /// fills Number, and the popup's OnNameChanged adds the contact under the GroupID captured
        /// here.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            SelectedItemIndex = lstGroup.SelectedIndex;
            GroupID = (lstGroup.SelectedItem as GroupDetails).GroupID;
            PhoneNumberChooserTask phoneNumberChooserTask = new PhoneNumberChooserTask();
            phoneNumberChooserTask.Completed += new EventHandler<PhoneNumberResult>(PhoneNumberOfContact_Completed);
            phoneNumberChooserTask.Show();
            NewContact = true;
            // Clears any name left from an earlier edit so the popup starts empty.
            getUserName1.UserName = "";
            getUserName1.txtName.Text = "";
            getUserName1.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// GroupID and NewContact are set before the guard, so with no contact selected the method
        /// returns without showing the popup.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            SelectedItemIndex = lstGroup.SelectedIndex;
            GroupID = (lstGroup.SelectedItem as GroupDetails).GroupID;
            NewContact = false;
            if (lstName.SelectedIndex == -1 || lstName.Items.Count == 0) return;
            
            // Remembered so getUserName1_OnNameChanged can find this contact's element when the
            // new name arrives.
            ContactID = (lstName.SelectedItem as ContactDetails).ContactID;
            getUserName1.UserName = (lstName.SelectedItem as ContactDetails).NickName;
            getUserName1.txtName.Text = getUserName1.UserName;
            getUserName1.Visibility = Visibility.Visible;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelected(lstName.SelectedItems, "Are you sure about deleting the selected contact(s)? Press OK to confirm.");
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        { 
             // Passes every item currently shown in lstName, not just the selected ones.
             DeleteSelected(lstName.Items, "Are you sure about deleting all the contacts in this Group? Press OK to confirm.");
        }

        private void btnCall_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            // The button's Tag holds "name|number"; for example "Ann|123" gives displayName "Ann"
            // and phoneNumber "123".
            string displayName = btn.Tag.ToString().Split('|')[0];
            string phoneNumber = btn.Tag.ToString().Split('|')[1];

            //gathered to call after reload of the list while updating TotalCalls.
            SelectedItemIndex = lstGroup.SelectedIndex;
            // The button's DataContext is the contact row it sits in, so assigning it selects that
            // row.
            lstName.SelectedItem = btn.DataContext;            
           
            if (lstName.SelectedIndex == -1 || lstName.Items.Count == 0) return;

            ContactID = (lstName.SelectedItem as ContactDetails).ContactID;
            
            // Single expects exactly one element with this ContactID; new contacts get a fresh
            // GUID as their ContactID in getUserName1_OnNameChanged.
            XElement elementToUpdate = AllContacts.Descendants("ContactDetails")
                                    .Where(element => element.Element("ContactID").Value == ContactID)
                                    .Single();
            int counter = Int32.Parse(elementToUpdate.Element("TotalCalls").Value);
            // Pre-increment writes the raised count; a stored "3" becomes 4.
            elementToUpdate.SetElementValue("TotalCalls", ++counter);
           
            // The count is saved and the list reloaded before the call task opens, with the group
            // selection put back afterwards.
            SaveContactFile();
            LoadContacts();
            lstGroup.SelectedIndex = SelectedItemIndex;

            PhoneCallTask phoneCallTask = new PhoneCallTask();
            phoneCallTask.DisplayName = displayName;
            phoneCallTask.PhoneNumber = phoneNumber;
            phoneCallTask.Show();
        }

        private void sms_group_Click(object sender, EventArgs e)
        {
            // Texts everyone currently shown in the name list; sms_contact_Click below sends only
            // to the selected rows.
            SendGroupSMS(lstName.Items);
        }

        private void sms_contact_Click(object sender, EventArgs e)
        {
            SendGroupSMS(lstName.SelectedItems);
        }

        void PhoneNumberOfContact_Completed(object sender, PhoneNumberResult e)
        {
            // Number is stored even when the chooser is cancelled; the NewContact reset below is
            // what prevents a contact being added.
            Number = e.PhoneNumber;
            // A cancelled chooser closes the name popup that btnAdd_Click opened, so no contact is added.
            if (e.TaskResult != TaskResult.OK)
            {
                getUserName1.Visibility = Visibility.Collapsed;
                NewContact = false;
            }
        }

        private void help_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/help.xaml", UriKind.Relative));
        }

        private void setting_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/settings.xaml", UriKind.Relative));
        }

        private void share_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/share.xaml", UriKind.Relative));
        }

        #region INotify /TotalCallsVisibility
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when at least one handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private int _TotalCallsVisibility;
        public int TotalCallsVisibility
        {
            get { return _TotalCallsVisibility; }
            set
            {
                // Raises PropertyChanged only on a real change, so assigning the same value from
                // the app does not refresh the bindings.
                if (value != _TotalCallsVisibility)
                {
                    _TotalCallsVisibility = value;
                    NotifyPropertyChanged("TotalCallsVisibility");
                }
            }
        }
        #endregion

        void getUserName1_OnNameChanged(string name)
        {
            // NewContact chooses between renaming the contact in ContactID and appending a new
            // one.
            if (!NewContact)
            {
            XElement elementToUpdate = AllContacts.Descendants("ContactDetails")
                                    .Where(element => element.Element("ContactID").Value == ContactID)
                                    .Single();
             elementToUpdate.SetElementValue("NickName", name);
            }
            else
            {
                ContactName = name;
                // The new contact goes under the ContactNames root with a fresh GUID as its
                // ContactID and a call count of 0.
                AllContacts.Element("ContactNames").Add(
                       new XElement("ContactDetails",
                           new XElement("ContactID", Guid.NewGuid().ToString()),
                           new XElement("GroupID", GroupID),
                           new XElement("NickName", ContactName),
                           new XElement("PhoneNumber", Number),
                           new XElement("TotalCalls", "0")
                           ));
            }
            // Saving, reloading and restoring the group index make the list show the edited group;
            // NewContact is then cleared for the next use of the popup.
            SaveContactFile();
            LoadContacts();
            lstGroup.SelectedIndex = SelectedItemIndex;
            NewContact = false;
        }

        private void LoadGroupItems()
        {
            // Only groups whose Hidden value is "0" are listed, ordered by the numeric value of
            // Order, so 2 comes before 10.
            IOrderedEnumerable<XElement> elements = from element in thisApp.GroupsDocument.Descendants("GroupDetail")
                                                    where element.Element("Hidden").Value == "0"
                                                    orderby Int32.Parse(element.Element("Order").Value)
                                                    select element;

            List<GroupDetails> Groups = new List<GroupDetails>();
            foreach (XElement element in elements)
            {
                Groups.Add(new GroupDetails(element.Element("GroupID").Value, element.Element("GroupName").Value, element.Element("Picture").Value, element.Element("Order").Value, element.Element("Hidden").Value));
            }

            lstGroup.ItemsSource = Groups;
        
        }

        public void CreateNewFile()
        {
            // A missing file is replaced by an empty ContactNames root. LoadContacts
            // then reads that file back into AllContacts, so the blank document created here is
            // only temporary.
            thisApp.SaveData("<ContactNames></ContactNames>", "AllContacts.xml");
            AllContacts = new XDocument();
            LoadContacts();
        }

        /// <summary>
        /// If loading raises IsolatedStorageException, a new empty file is written and loaded
        /// instead.
        /// </summary>
        public void CreateContacts()
        {
            try
            {
                thisApp.LoadData("AllContacts.xml");
                LoadContacts();
            }
            catch (IsolatedStorageException) { CreateNewFile(); }
        }

        /// <summary>
        /// Always rereads AllContacts.xml from isolated storage, replacing the in-memory document,
        /// then rebuilds lstName with the same orderings as listBox_SelectionChanged.
        /// </summary>
        private void LoadContacts()
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Open requires the file to exist; CreateContacts and CreateNewFile make
                // sure it does before the first load.
                using (IsolatedStorageFileStream iss = new IsolatedStorageFileStream("AllContacts.xml", FileMode.Open, iso))
                {
                    AllContacts = XDocument.Load(iss);
                }
            }

            // The upgrade must run before the queries below, which read TotalCalls from every
            // contact.
            AdjustForVersion1_4();

            IEnumerable<XElement> elements;

            // With no group selected, every contact is listed; otherwise only those whose GroupID
            // matches the GroupID property.
            if (lstGroup.SelectedIndex == -1)
            {
                switch (thisApp.SettingsValue)
                {
                    case 1:
                        elements = from element in AllContacts.Descendants("ContactDetails")
                                   orderby Convert.ToInt32(element.Element("TotalCalls").Value) descending, element.Element("NickName").Value
                                   select element;
                        break;
                    case 2:
                        elements = from element in AllContacts.Descendants("ContactDetails")
                                   orderby element.Element("NickName").Value
                                   select element;
                        break;
                    case 3:
                        elements = from element in AllContacts.Descendants("ContactDetails")
                                   select element;
                        break;
                    default:
                        elements = from element in AllContacts.Descendants("ContactDetails")
                                   orderby Convert.ToInt32(element.Element("TotalCalls").Value) descending, element.Element("NickName").Value
                                   select element;
                        break;
                }
            }
            else
            {
                switch (thisApp.SettingsValue)
                {
                    case 1:
                        elements = from element in AllContacts.Descendants("ContactDetails")
                                   orderby Convert.ToInt32(element.Element("TotalCalls").Value) descending, element.Element("NickName").Value
                                   where element.Element("GroupID").Value == GroupID
                                   select element;
                        break;
                    case 2:
                        elements = from element in AllContacts.Descendants("ContactDetails")
                                   orderby element.Element("NickName").Value
                                   where element.Element("GroupID").Value == GroupID
                                   select element;
                        break;
                    case 3:
                        elements = from element in AllContacts.Descendants("ContactDetails")
                                   where element.Element("GroupID").Value == GroupID
                                   select element;
                        break;
                    default:
                        elements = from element in AllContacts.Descendants("ContactDetails")
                                   orderby Convert.ToInt32(element.Element("TotalCalls").Value) descending, element.Element("NickName").Value
                                   where element.Element("GroupID").Value == GroupID
                                   select element;
                        break;
                }
            }

            List<ContactDetails> Contacts = new List<ContactDetails>();
            foreach (XElement element in elements)
            {
                Contacts.Add(new ContactDetails(element.Element("ContactID").Value, element.Element("GroupID").Value, element.Element("NickName").Value, element.Element("PhoneNumber").Value, element.Element("TotalCalls").Value));
            }
            lstName.ItemsSource = Contacts;
        }

        private void AdjustForVersion1_4()
        {
            // adjust for version 1.4
            // if first contact doesn't have a TotalCalls element then a previous 1.0-1.3 version was installed
            // must go through and add TotalCalls with a 0 value
            var elements = from element in AllContacts.Descendants("ContactDetails") select element;
            // FirstOrDefault gives null when the document holds no contacts.
            XElement FirstElement = elements.FirstOrDefault();
            // Skips the upgrade when the document text equals the empty root that CreateNewFile
            // writes.
            if (AllContacts.ToString() != "<ContactNames></ContactNames>")
            {
                try
                {
                    //good... has the most recent version
                    (FirstElement.Element("TotalCalls").Value == null).ToString();
                }
                catch (Exception)
                {
                    // old version must add TotalCalls
                    foreach (XElement element in AllContacts.Descendants("ContactDetails"))
                    {
                        element.Add(new XElement("TotalCalls", 0));
                    }
                    SaveContactFile();
                }
            }
        }

        /// <summary>
        /// Resets TotalCalls to "0" for every contact shown in the list, then reloads once and
        /// restores the group selection.
        /// </summary>
        private void ClearHistory(object sender, EventArgs e)
        {
            SelectedItemIndex = lstGroup.SelectedIndex;
            foreach (ContactDetails item in lstName.Items)
            {
                XElement elementToUpdate = AllContacts.Descendants("ContactDetails")
                                  .Where(element => element.Element("ContactID").Value == item.ContactID)
                                  .Single();
                elementToUpdate.SetElementValue("TotalCalls", "0");
                SaveContactFile();
            }
            LoadContacts();
            lstGroup.SelectedIndex = SelectedItemIndex;
        }

        /// <summary>
        /// Returns on Cancel. Otherwise each contact in Items is removed from AllContacts, saved
        /// and the list reloaded, with the group selection restored after each one.
        /// </summary>
        private void DeleteSelected(System.Collections.IList Items, string Message)
        {
         
            if (MessageBox.Show(Message, "Confirm", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                return;

            SelectedItemIndex = lstGroup.SelectedIndex;
            // Refreshing GroupID makes each LoadContacts call filter on the group that is selected
            // now.
            GroupID = (lstGroup.SelectedItem as GroupDetails).GroupID;

            // Items is copied with ToList first, because LoadContacts replaces lstName's
            // ItemsSource inside the loop and the original collection can change while it is being
            // read.
            foreach (ContactDetails cd in Items.Cast<ContactDetails>().ToList())
            {
                XElement elementToDelete = AllContacts.Descendants("ContactDetails")
                                     .Where(element => element.Element("ContactID").Value == cd.ContactID)
                                     .FirstOrDefault();
                elementToDelete.Remove();
                SaveContactFile();
                LoadContacts();
                lstGroup.SelectedIndex = SelectedItemIndex;
            }
        }

        private void SaveContactFile()
        {
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates the file, so each save rewrites the whole document.
                using (IsolatedStorageFileStream iss = new IsolatedStorageFileStream("AllContacts.xml", FileMode.Create, iso))
                {
                    // A save error is shown in a message box instead of being thrown to the
                    // caller.
                    try
                    {
                        AllContacts.Save(iss);
                    }
                    catch (Exception error)
                    { MessageBox.Show(error.Message); }
                }
            }
        }

        /// <summary>
        /// Builds one SMS draft to all the given contacts; each number is followed by ";", so two
        /// contacts give "111;222;".
        /// </summary>
        private void SendGroupSMS(System.Collections.IList Items)
        {
            SmsComposeTask sms = new SmsComposeTask();
            StringBuilder phonelist = new StringBuilder();
            foreach (ContactDetails item in Items)
            {
                phonelist.Append(item.PhoneNumber);
                phonelist.Append(";");
            }
            sms.To = phonelist.ToString();
            sms.Show();
        }
    }
}
