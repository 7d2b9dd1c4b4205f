// Stands in for Windows Phone's System.Windows.Controls: plain objects with the properties and events
// that the app and its XAML use. Nothing is drawn.
using System.Collections;

namespace System.Windows.Controls
{
    public enum SelectionMode { Single, Multiple }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
    /// <summary>
    /// This stub carries no AddedItems or RemovedItems, unlike the real SelectionChangedEventArgs,
    /// which lists both.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public object Content { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<FrameworkElement> Children { get; } = new List<FrameworkElement>();
    }

    public class StackPanel : Panel { }

    public class Grid : Panel { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class CheckBox : ContentControl
    {
        public bool? IsChecked { get; set; } = false;
    }

    public class RadioButton : CheckBox
    {
        public string GroupName { get; set; }
    }

    public class ListBox : Control
    {
        private IEnumerable itemsSource;
        public DataTemplate ItemTemplate { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public IList SelectedItems { get; } = new List<object>();
        public event SelectionChangedEventHandler SelectionChanged;

        // A new source clears the selection, as its old items are gone.
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource = value; Select(); }
        }

        /// <summary>
        /// In this stub an ItemsSource that is not an IList gives no items, while a real ListBox
        /// lists the items of any IEnumerable source.
        /// </summary>
        public IList Items => itemsSource as IList ?? new List<object>();

        public int SelectedIndex
        {
            get { return SelectedItems.Count == 0 ? -1 : Items.IndexOf(SelectedItems[0]); }
            set { Select(value == -1 ? new object[0] : new[] { Items[value] }); }
        }

        public object SelectedItem
        {
            get { return SelectedItems.Count == 0 ? null : SelectedItems[0]; }
            set { Select(Items.Contains(value) ? new[] { value } : new object[0]); }
        }

        // SelectionChanged is raised only when the selection changes.
        internal void Select(params object[] items)
        {
            if (SelectedItems.Cast<object>().SequenceEqual(items))
                return;
            SelectedItems.Clear();
            foreach (object item in items)
                SelectedItems.Add(item);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }
    }
}
