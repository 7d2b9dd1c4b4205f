/*
 * Drives the phone app end to end through its console host by feeding scripted commands to
 * Phone.Main and checking the printed screens and the files left in isolated storage. Each test
 * gets a fresh instance, so the constructor resets the license flag and empties the store first. A
 * test may seed files through the app's own SaveData before calling Run, because the app reads
 * them when it starts. Every printed screen begins with a "== " header, so the helpers split or
 * search on that marker to pick out one screen, and a regex pulls contact names from the lstName
 * rows.
 */
using System.IO.IsolatedStorage;
using System.Text.RegularExpressions;
using Microsoft.Phone.Marketplace;
using Xunit;

// Tests share Console, Application.Current and the store, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NiftyHelper.Tests
{
    // Each test starts the app from the host, as the phone does, on an empty store, and types the user's commands.
    public class JobTests
    {
        // Group 1 in file order: Cy (2 calls), Bob (3), Ann (2); group 2: Dee (9).
        private const string Contacts = "<ContactNames>"
            + "<ContactDetails><ContactID>c</ContactID><GroupID>1</GroupID><NickName>Cy</NickName><PhoneNumber>333</PhoneNumber><TotalCalls>2</TotalCalls></ContactDetails>"
            + "<ContactDetails><ContactID>b</ContactID><GroupID>1</GroupID><NickName>Bob</NickName><PhoneNumber>222</PhoneNumber><TotalCalls>3</TotalCalls></ContactDetails>"
            + "<ContactDetails><ContactID>a</ContactID><GroupID>1</GroupID><NickName>Ann</NickName><PhoneNumber>111</PhoneNumber><TotalCalls>2</TotalCalls></ContactDetails>"
            + "<ContactDetails><ContactID>d</ContactID><GroupID>2</GroupID><NickName>Dee</NickName><PhoneNumber>444</PhoneNumber><TotalCalls>9</TotalCalls></ContactDetails>"
            + "</ContactNames>";

        public JobTests()
        {
            // Keeps the app unbought so every run opens with the trial notice, unless a test sets
            // this flag before running.
            LicenseInformation.Bought = false;
            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Deleting every file means the app starts with no contacts, groups or settings,
                // and the start test shows it then writes its own AllContacts.xml.
                foreach (string file in iso.GetFileNames())
                    iso.DeleteFile(file);
            }
        }

        /// <summary>
        /// Joins the commands into one newline-separated input, captures everything Main prints
        /// until it returns, and hands back all screens from the run, not just the last.
        /// </summary>
        private static string Run(params string[] commands)
        {
            Console.SetIn(new StringReader(string.Join("\n", commands)));
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Phone.Main();
            return output.ToString();
        }

        // Closes the trial notice first, as a user would.
        private static string Use(params string[] commands)
        {
            // The notice keeps btnCancel disabled for its first three seconds, so "wait 3" has to
            // come before the tap.
            return Run(new[] { "wait 3", "tap btnCancel" }.Concat(commands).ToArray());
        }

        private static string Last(string output)
        {
            // Cuts the output at the start of the final header; if nothing was printed,
            // LastIndexOf gives -1 and Substring throws.
            return output.Substring(output.LastIndexOf("== "));
        }

        private static string Names(string screen)
        {
            // Matches rows such as "lstName 1 *: Cy | 333 | 3", with or without the selection
            // star, and keeps the first word, so that row yields "Cy"; the names are joined with
            // commas in screen order.
            return string.Join(",", Regex.Matches(screen, @"lstName \d+ ?\*?: (\w+)").Select(m => m.Groups[1].Value));
        }

        private static void Store(string file, string text)
        {
            new App().SaveData(text, file);
        }

        private static string Read(string file)
        {
            return new App().LoadData(file);
        }

        [Fact]
        public void Start_ShowsGroupsAndEmptyContactsUnderTheTrialNotice()
        {
            string screen = Run();

            Assert.Contains("lstGroup 0: Family\nlstGroup 1: Friends\nlstGroup 2: Work\nlstGroup 3: Other\n", screen);
            Assert.DoesNotContain("lstName", screen);
            Assert.Contains("btnCancel (disabled)", screen);
            Assert.DoesNotContain("app bar:", screen);
            Assert.Contains("<ContactNames", Read("AllContacts.xml"));

            // A contact file that cannot be read stops the start and is kept as it is.
            string broken = Contacts.Replace("<TotalCalls>9<", "<TotalCalls>x<");
            Store("AllContacts.xml", broken);
            Assert.ThrowsAny<Exception>(() => Run());
            // The unreadable file is left exactly as stored rather than being replaced with a
            // default.
            Assert.Equal(broken, Read("AllContacts.xml"));
        }

        [Fact]
        public void Start_ListsGroupsNotHiddenByNumericOrder()
        {
            Store("Groups.xml", "<Groups>"
                + "<GroupDetail><GroupID>1</GroupID><GroupName>Ten</GroupName><Picture /><Order>10</Order><Hidden>0</Hidden></GroupDetail>"
                + "<GroupDetail><GroupID>2</GroupID><GroupName>Gone</GroupName><Picture /><Order>1</Order><Hidden>1</Hidden></GroupDetail>"
                + "<GroupDetail><GroupID>3</GroupID><GroupName>Nine</GroupName><Picture /><Order>9</Order><Hidden>0</Hidden></GroupDetail>"
                + "</Groups>");

            // Order 9 must come before 10, which a text sort would reverse; "Gone" has Hidden 1
            // and is not listed.
            Assert.Contains("lstGroup 0: Nine\nlstGroup 1: Ten\nbtnAdd", Run());
        }

        [Fact]
        public void TrialNotice_ClosesAfterThreeSeconds()
        {
            string output = Run("tap btnCancel", "wait 3", "tap btnCancel");

            // Index 0 of the split is whatever comes before the first header and index 1 is the
            // starting screen, so [2] is the screen after the early tap, when the notice is under
            // three seconds old and still open.
            Assert.Contains("btnCancel (disabled)", output.Split("== ")[2]);
            Assert.DoesNotContain("btnCancel", Last(output));
            Assert.Contains("app bar: sms group", Last(output));
        }

        [Fact]
        public void TrialNotice_OpensStorePagesAndBuyCloses()
        {
            string output = Run("tap btnTimeTeacher", "tap btnAntonyms", "tap btnMemory", "tap btnDeveloper");
            Assert.Contains("phone: store page of TIME_TEACHER_CONTENT_ID\n", output);
            Assert.Contains("phone: store page of ANTONYMS_CONTENT_ID\n", output);
            Assert.Contains("phone: store page of MEMORY_CONTENT_ID\n", output);
            Assert.Contains("phone: browser at http://www.developer.example\n", output);
            Assert.Contains("btnOk", Last(output));

            // A new run shows the notice again because the license is still unbought; btnOk opens
            // the app's own store page and closes the notice.
            output = Run("tap btnOk");
            Assert.Contains("phone: store page of this app\n", output);
            Assert.DoesNotContain("btnOk", Last(output));
            Assert.Contains("app bar:", Last(output));
        }

        [Fact]
        public void TrialNotice_StaysHiddenWhenBought()
        {
            LicenseInformation.Bought = true;

            string screen = Run();

            Assert.DoesNotContain("btnOk", screen);
            Assert.Contains("app bar:", screen);
        }

        [Theory]
        [InlineData("1|0", "Bob,Ann,Cy")]
        [InlineData("0|0", "Bob,Ann,Cy")]
        [InlineData("2|0", "Ann,Bob,Cy")]
        [InlineData("3|0", "Cy,Bob,Ann")]
        public void SelectGroup_ListsItsContactsInTheSetOrder(string settings, string names)
        {
            Store("AllContacts.xml", Contacts);
            Store("smartdialersettings.txt", settings);

            Assert.Equal(names, Names(Last(Use("select lstGroup 0"))));
        }

        [Fact]
        public void AddContact_SavesItInTheGroupWithNoCalls()
        {
            // Group row 1 is Friends, which is saved with GroupID 2, and the bare "555" line is
            // read as the new number.
            string screen = Last(Use("select lstGroup 1", "tap btnAdd", "555", "type txtName Eve", "tap btnNameOk"));

            Assert.Contains("lstName 0: Eve | 555 | 0\n", screen);
            // Whitespace is stripped so the check does not depend on how the saved XML is
            // indented.
            Assert.Contains("<GroupID>2</GroupID><NickName>Eve</NickName><PhoneNumber>555</PhoneNumber><TotalCalls>0</TotalCalls>", Regex.Replace(Read("AllContacts.xml"), @"\s", ""));

            Use("select lstGroup 1", "tap btnAdd", "666", "type txtName Fay", "tap btnNameCancel");
            Assert.DoesNotContain("Fay", Read("AllContacts.xml"));
        }

        [Fact]
        public void RenameContact_SavesTheNewNameAndBackClosesThePopup()
        {
            Store("AllContacts.xml", Contacts);

            // The first popup is closed with back, and the second one renames Bob, who keeps first
            // place with 3 calls.
            string output = Use("select lstGroup 0", "select lstName 0", "tap btnEdit", "back", "tap btnEdit", "type txtName Bobby", "tap btnNameOk");

            // Screen 7 follows "back" (starting screen, wait, cancel, two selects, edit, back) and
            // shows the main page with no name box.
            Assert.StartsWith("mainpivot", output.Split("== ")[7]);
            Assert.DoesNotContain("txtName", output.Split("== ")[7]);
            Assert.Equal("Bobby,Ann,Cy", Names(Last(output)));
            Assert.Contains("<NickName>Bobby</NickName>", Read("AllContacts.xml"));
        }

        [Fact]
        public void DeleteAndClear_AskFirst()
        {
            Store("AllContacts.xml", Contacts);

            // Rows 0 and 2 are Bob and Cy. Screen 6 is the confirmation after the first delete,
            // where the list is still whole.
            string output = Use("select lstGroup 0", "select lstName 0 2", "tap btnDelete", "cancel", "tap btnDelete", "ok");
            Assert.Equal("Bob,Ann,Cy", Names(output.Split("== ")[6]));
            Assert.Equal("Ann", Names(Last(output)));
            Assert.DoesNotContain("Bob", Read("AllContacts.xml"));

            // Clear only empties the selected group, so Dee, who is in group 2, stays in the file.
            Use("select lstGroup 0", "tap btnClear", "ok");
            Assert.DoesNotContain("Ann", Read("AllContacts.xml"));
            Assert.Contains("Dee", Read("AllContacts.xml"));
        }

        [Fact]
        public void Call_CountsSavesResortsAndCalls()
        {
            Store("AllContacts.xml", Contacts);

            // Row 2 is Cy. The call raises his count from 2 to 3, and the re-sort ties him with
            // Bob at 3, so Bob stays ahead by name.
            string output = Use("select lstGroup 0", "row lstName 2");

            Assert.Contains("phone: call Cy at 333\n", output);
            Assert.Equal("Bob,Cy,Ann", Names(Last(output)));
            Assert.Contains("lstName 1: Cy | 333 | 3\n", Last(output));
            Assert.Contains("<NickName>Cy</NickName><PhoneNumber>333</PhoneNumber><TotalCalls>3</TotalCalls>", Regex.Replace(Read("AllContacts.xml"), @"\s", ""));
        }

        [Fact]
        public void Text_GoesToTheListedOrTheSelectedContacts()
        {
            Store("AllContacts.xml", Contacts);

            string output = Use("select lstGroup 0", "menu sms group", "select lstName 0 2", "menu sms selected");

            // The group text goes to the numbers in listed order (Bob, Ann, Cy), while the
            // selected text goes only to rows 0 and 2.
            Assert.Contains("phone: text to [222;111;333;]: \n", output);
            Assert.Contains("phone: text to [222;333;]: \n", output);
        }

        [Fact]
        public void ClearCallHistory_ResetsTheListedCountsAndKeepsTheGroup()
        {
            Store("AllContacts.xml", Contacts);

            string screen = Last(Use("select lstGroup 1", "menu clear call history"));

            Assert.Contains("lstGroup 1 *: Friends", screen);
            Assert.Contains("lstName 0: Dee | 444 | 0\n", screen);
            // Only the listed Friends counts reset, so Bob's 3 in Family is still saved.
            Assert.Contains("<TotalCalls>3</TotalCalls>", Read("AllContacts.xml"));
        }

        [Fact]
        public void Settings_SavedBySaveOrBackAndFollowedByTheMainPage()
        {
            Store("AllContacts.xml", Contacts);

            // Radio 2 selects name order, and unticking the call box stores -1, which drops the
            // count column from the rows.
            string screen = Last(Use("menu settings", "tap rdo2", "tap chkTotalCalls", "tap save"));
            Assert.Equal("2|-1", Read("smartdialersettings.txt"));
            Assert.Contains("lstName 0: Ann | 111\nlstName 1: Bob | 222\n", screen);

            // Back saves as well, so the rdo3 choice is kept.
            string output = Use("menu settings", "tap rdo3", "back");
            Assert.Contains("lstName 0: Ann | 111\n", output.Split("== ")[1]);
            // Screen 4 is the settings page, which opens showing the values saved by the previous
            // run.
            Assert.Contains("( ) rdo1\n(o) rdo2\n( ) rdo3\n[ ] chkTotalCalls", output.Split("== ")[4]);
            Assert.Equal("3|-1", Read("smartdialersettings.txt"));
            Assert.Equal("Cy,Bob,Ann,Dee", Names(Last(output)));
        }

        [Fact]
        public void GroupEditor_RenamesHidesAndMovesGroups()
        {
            // Work (row 2) is renamed Office and moved above Friends, and Other (row 3) is hidden.
            string screen = Last(Use("menu group editor", "select lstGroups 2", "type txtGroupName Office", "tap btnUp", "select lstGroups 3", "tap chkHidden", "tap save"));
            Assert.Contains("lstGroup 0: Family\nlstGroup 1: Office\nlstGroup 2: Friends\nbtnAdd", screen);
            // A fresh run shows the saved order and Other still hidden.
            Assert.Contains("lstGroup 1: Office\nlstGroup 2: Friends\nbtnAdd", Run());

            screen = Last(Use("menu group editor", "select lstGroups 3", "tap chkHidden", "back"));
            Assert.Contains("lstGroup 3: Other", screen);
        }

        [Fact]
        public void Help_ShowsHowToUseTheMainPage()
        {
            string output = Use("menu help", "back");

            Assert.Contains("== help ==\nHELP\n", output);
            Assert.StartsWith("== mainpivot", Last(output));
        }

        [Fact]
        public void Share_TextsTheMessage()
        {
            Assert.Contains("phone: text to []: Try this speed-dial app", Use("menu share", "tap send"));
        }

        [Fact]
        public void Upgrade_AddsTotalCallsToAnOldContactFile()
        {
            // The one-character pattern matches all four single-digit counts, leaving a contact
            // file with no TotalCalls elements.
            Store("AllContacts.xml", Regex.Replace(Contacts, "<TotalCalls>.</TotalCalls>", ""));

            Assert.Contains("lstName 0: Ann | 111 | 0\n", Run());
            // Starting the app writes a zero count back for each of the four contacts.
            Assert.Equal(4, Regex.Matches(Read("AllContacts.xml"), "<TotalCalls>0</TotalCalls>").Count);
        }
    }
}
