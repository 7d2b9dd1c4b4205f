/*
 * Lets the user rename, hide and reorder the groups held in App.GroupsDocument, then writes them
 * to Groups.xml. The list shows GroupDetails objects built from the GroupDetail elements and
 * sorted by Order. Edits go into these objects, taken from the text box and check box when the
 * selection changes or when saving. Only SaveGroups copies them back into the XML, matching each
 * element by GroupID. Saving happens on the save button, which then goes back, and on the back
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using NiftyHelper.objects;

namespace NiftyHelper
{
    public partial class groupeditor : PhoneApplicationPage
    {
        private App thisApp;
        private GroupDetails selectedGroup;

        public groupeditor()
        {
            InitializeComponent();

            // Each GroupDetail needs GroupID, GroupName, Picture, Order and Hidden children, and
            // an Order that parses as an integer, or building the list below throws.
            thisApp = Application.Current as App;

            // Hidden groups are listed too, so that they can be shown again.
            lstGroups.ItemsSource = (from element in thisApp.GroupsDocument.Descendants("GroupDetail")
                                     orderby Int32.Parse(element.Element("Order").Value)
                                     select new GroupDetails(element.Element("GroupID").Value, element.Element("GroupName").Value, element.Element("Picture").Value, element.Element("Order").Value, element.Element("Hidden").Value)).ToList();
        }

        /// <summary>
        /// KeepChanges runs while selectedGroup still names the group being left, so text typed for
        /// it is not lost. After a change of ItemsSource this can run with no item selected, and
        /// the null check then returns.
        /// </summary>
        private void lstGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The edits of the group selected before are kept before the next one is shown.
            KeepChanges();
            selectedGroup = lstGroups.SelectedItem as GroupDetails;
            if (selectedGroup == null) return;

            txtGroupName.Text = selectedGroup.GroupName;
            // Hidden is kept as the string "1" or "0", as it stands in the XML; any other value
            // shows as not hidden.
            chkHidden.IsChecked = selectedGroup.Hidden == "1";
        }

        private void KeepChanges()
        {
            if (selectedGroup == null) return;

            selectedGroup.GroupName = txtGroupName.Text;
            selectedGroup.Hidden = (bool)chkHidden.IsChecked ? "1" : "0";
        }

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            Move(-1);
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            Move(1);
        }

        // The group swaps Order with its neighbour in the list, so Order stays a number.
        private void Move(int step)
        {
            // With orders 1, 2, 3 and the second group selected, Move(-1) gives index 0. The two
            // groups swap Order to 2 and 1, and re-sorting puts the moved group first.
            List<GroupDetails> groups = lstGroups.Items.Cast<GroupDetails>().ToList();
            GroupDetails moved = selectedGroup;
            int index = groups.IndexOf(moved) + step;
            // With nothing selected IndexOf gives -1, so Move(1) would reach the valid index 0;
            // the null test is what stops the move then.
            if (moved == null || index < 0 || index >= groups.Count) return;

            string order = groups[index].Order;
            groups[index].Order = moved.Order;
            moved.Order = order;
            // Sorting by Order keeps the shown order equal to the Order values. A new list is
            // assigned so that the ListBox shows it.
            lstGroups.ItemsSource = groups.OrderBy(group => Int32.Parse(group.Order)).ToList();
            // A new source can drop the selection, so the moved group is selected again, ready for
            // the next move.
            lstGroups.SelectedItem = moved;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            SaveGroups();
            // Goes back only when there is a page to return to; otherwise the page stays open
            // after saving.
            if (NavigationService.CanGoBack)
                NavigationService.GoBack();
        }

        /// <summary>
        /// Back is not cancelled, so the groups are saved and the page then closes as normal.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            SaveGroups();
        }

        // App reads Groups.xml at the next start.
        void SaveGroups()
        {
            // Picks up edits to the group still selected, which have not yet gone through a
            // selection change.
            KeepChanges();
            foreach (GroupDetails group in lstGroups.Items)
            {
                // Single throws if a listed GroupID is absent from the document or appears in it
                // more than once.
                XElement element = thisApp.GroupsDocument.Descendants("GroupDetail")
                                   .Single(g => g.Element("GroupID").Value == group.GroupID);
                element.SetElementValue("GroupName", group.GroupName);
                element.SetElementValue("Order", group.Order);
                element.SetElementValue("Hidden", group.Hidden);
            }
            // The whole document is written, so fields the editor does not touch, such as Picture,
            // are kept as loaded.
            thisApp.SaveData(thisApp.GroupsDocument.ToString(), "Groups.xml");
        }
    }
}
