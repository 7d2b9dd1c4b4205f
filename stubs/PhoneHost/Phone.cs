// Stands in for the Windows Phone itself: starts the app as the phone does, then takes the user's taps
// as typed commands, one a line from standard input, and prints the screen as text after each.
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using NiftyHelper;

public static class Phone
{
    private static PhoneApplicationFrame frame;

    public static void Main()
    {
        frame = new App().RootFrame;
        XElement task = XElement.Load(typeof(App).Assembly.GetManifestResourceStream("WMAppManifest.xml")).Descendants("DefaultTask").First();
        frame.Navigate(new Uri("/" + (string)task.Attribute("NavigationPage"), UriKind.Relative));
        Print();
        string line;
        // The end of standard input also ends the app here, whereas on the phone input lasts until
        // the app closes.
        while ((line = Console.ReadLine()) != null && Do(line.Trim().Split(' ')))
        {
            Action chooser = PhoneNumberChooserTask.Pending;
            PhoneNumberChooserTask.Pending = null;
            chooser?.Invoke();
            // Timers tick only here, between commands, while on the phone a DispatcherTimer ticks
            // on the UI thread whenever its interval passes.
            DispatcherTimer.TickDue();
            Print();
        }
    }

    // Runs one command; false ends the app.
    private static bool Do(string[] words)
    {
        PhoneApplicationPage page = frame.Content;
        string name = words.Length > 1 ? words[1] : "";
        FrameworkElement element = Visible(page).OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
        ListBox list = element as ListBox;
        switch (words[0])
        {
            case "tap" when element is RadioButton radio:
                foreach (RadioButton other in Visible(page).OfType<RadioButton>().Where(r => r.GroupName == radio.GroupName))
                    other.IsChecked = false;
                radio.IsChecked = true;
                break;
            case "tap" when element is CheckBox box:
                box.IsChecked = box.IsChecked != true;
                break;
            case "tap" when element is Button button:
                if (button.IsEnabled)
                    button.OnClick();
                break;
            case "type" when element is TextBox box:
                box.Text = string.Join(" ", words.Skip(2));
                break;
            case "select" when list != null:
                list.Select(words.Skip(2).Take(list.SelectionMode == SelectionMode.Single ? 1 : words.Length).Select(i => list.Items[int.Parse(i)]).ToArray());
                break;
            case "row" when list != null:
                Visible(list.ItemTemplate.Build(list.Items[int.Parse(words[2])])).OfType<Button>().First().OnClick();
                break;
            case "menu" when page.ApplicationBar != null && page.ApplicationBar.IsVisible:
                string text = string.Join(" ", words.Skip(1));
                page.ApplicationBar.MenuItems.FirstOrDefault(m => m.Text == text)?.OnClick();
                break;
            case "back":
                CancelEventArgs args = new CancelEventArgs();
                page.OnBackKeyPress(args);
                if (args.Cancel)
                    break;
                if (!frame.CanGoBack)
                    return false;
                frame.GoBack();
                break;
            case "wait":
                DispatcherTimer.Waited += TimeSpan.FromSeconds(double.Parse(name));
                break;
            default:
                Console.WriteLine("not on the screen: " + string.Join(" ", words));
                break;
        }
        return true;
    }

    private static void Print()
    {
        PhoneApplicationPage page = frame.Content;
        Console.WriteLine("== " + page.GetType().Name + " ==");
        foreach (object element in Visible(page))
        {
            switch (element)
            {
                case TextBlock block:
                    Console.WriteLine(block.Text);
                    break;
                case TextBox box:
                    Console.WriteLine(box.Name + " [" + box.Text + "]");
                    break;
                case RadioButton radio:
                    Console.WriteLine((radio.IsChecked == true ? "(o) " : "( ) ") + radio.Name);
                    break;
                case CheckBox box:
                    Console.WriteLine((box.IsChecked == true ? "[x] " : "[ ] ") + box.Name);
                    break;
                case Button button:
                    Console.WriteLine(button.Name + (button.IsEnabled ? "" : " (disabled)"));
                    break;
                case ListBox list:
                    for (int i = 0; i < list.Items.Count; i++)
                    {
                        object item = list.Items[i];
                        IEnumerable<string> texts = Visible(list.ItemTemplate.Build(item)).OfType<TextBlock>().Select(t => t.Text);
                        Console.WriteLine(list.Name + " " + i + (list.SelectedItems.Contains(item) ? " *" : "") + ": " + string.Join(" | ", texts));
                    }
                    break;
            }
        }
        if (page.ApplicationBar != null && page.ApplicationBar.IsVisible)
            Console.WriteLine("app bar: " + string.Join(" | ", page.ApplicationBar.MenuItems.Select(m => m.Text)));
    }

    // The element and what it holds, leaving out what is collapsed.
    private static IEnumerable<object> Visible(object element)
    {
        if (element is FrameworkElement framework && framework.Visibility == Visibility.Collapsed)
            yield break;
        yield return element;
        IEnumerable children = element is Panel panel ? panel.Children : new[] { (element as UserControl)?.Content ?? (element as ContentControl)?.Content };
        foreach (object child in children)
        {
            if (child != null)
                foreach (object inner in Visible(child))
                    yield return inner;
        }
    }
}
