// Stands in for Windows Phone's Microsoft.Phone and the rest of System.Windows that the app uses: pages
// and the frame, the application bar, launchers and choosers (which print a "phone:" line for what the
// phone would open), the licence, timers and converters. A storyboard's Begin does nothing.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public ApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }

        protected internal virtual void OnBackKeyPress(CancelEventArgs e) { }
    }

    public class PhoneApplicationFrame
    {
        private readonly Stack<PhoneApplicationPage> pages = new Stack<PhoneApplicationPage>();
        public PhoneApplicationPage Content => pages.Peek();
        public bool CanGoBack => pages.Count > 1;

        // Finds the page's XAML by its file name, whatever the case, and creates the class that it names.
        public bool Navigate(Uri source)
        {
            Assembly app = Application.Current.GetType().Assembly;
            string name = app.GetManifestResourceNames().First(n => string.Equals("/" + n, source.OriginalString, StringComparison.OrdinalIgnoreCase));
            using (Stream stream = app.GetManifestResourceStream(name))
            {
                string type = (string)XElement.Load(stream).Attribute(XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml") + "Class");
                PhoneApplicationPage page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(type));
                page.NavigationService = new NavigationService(this);
                pages.Push(page);
            }
            Show();
            return true;
        }

        public void GoBack()
        {
            pages.Pop();
            Show();
        }

        private void Show()
        {
            Content.OnNavigatedTo(new NavigationEventArgs());
            Content.RaiseLoaded();
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public List<ApplicationBarMenuItem> MenuItems { get; } = new List<ApplicationBarMenuItem>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;

        internal void OnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class PhoneCallTask
    {
        public string DisplayName { get; set; }
        public string PhoneNumber { get; set; }

        public void Show()
        {
            Console.WriteLine("phone: call " + DisplayName + " at " + PhoneNumber);
        }
    }

    public class SmsComposeTask
    {
        public string To { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            Console.WriteLine("phone: text to [" + To + "]: " + Body);
        }
    }

    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }

        // With no ContentIdentifier the store opens the page of the running app.
        public void Show()
        {
            Console.WriteLine("phone: store page of " + (ContentIdentifier ?? "this app"));
        }
    }

    public class WebBrowserTask
    {
        public string URL { get; set; }

        public void Show()
        {
            Console.WriteLine("phone: browser at " + URL);
        }
    }

    public enum TaskResult { OK, Cancel }

    public class PhoneNumberResult : EventArgs
    {
        public string PhoneNumber { get; internal set; }
        public TaskResult TaskResult { get; internal set; }
    }

    public class PhoneNumberChooserTask
    {
        // As on the phone, the chooser opens once the handler that showed it has returned; the host runs it then.
        internal static Action Pending;

        public event EventHandler<PhoneNumberResult> Completed;

        // The user's choice is read from the console; an empty answer cancels and gives no number.
        public void Show()
        {
            Pending = () =>
            {
                Console.WriteLine("phone: choose a phone number");
                string number = Console.ReadLine()?.Trim();
                bool chosen = !string.IsNullOrEmpty(number);
                Completed?.Invoke(this, new PhoneNumberResult { PhoneNumber = chosen ? number : null, TaskResult = chosen ? TaskResult.OK : TaskResult.Cancel });
            };
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public class LicenseInformation
    {
        // The app is not bought; only a test may say otherwise.
        internal static bool Bought;

        public bool IsTrial()
        {
            return !Bought;
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }

    public class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack => frame.CanGoBack;

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
        public void Begin() { }
    }
}

namespace System.Windows.Threading
{
    // Ticks are raised by the host between commands, once the interval has passed in real time plus
    // the time that the host's wait command lets pass.
    public class DispatcherTimer
    {
        private static readonly List<DispatcherTimer> running = new List<DispatcherTimer>();
        internal static TimeSpan Waited;
        private DateTime due;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        private static DateTime Now => DateTime.Now + Waited;

        public void Start()
        {
            due = Now + Interval;
            running.Add(this);
        }

        public void Stop()
        {
            running.Remove(this);
        }

        internal static void TickDue()
        {
            foreach (DispatcherTimer timer in running.Where(t => t.due <= Now).ToList())
            {
                timer.due = Now + timer.Interval;
                timer.Tick?.Invoke(timer, EventArgs.Empty);
            }
        }
    }
}
