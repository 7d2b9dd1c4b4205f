// Stands in for Windows Phone's System.Windows: the members that the app calls, and
// Application.LoadComponent, which builds a component's elements from its embedded XAML.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Xml.Linq;

[assembly: InternalsVisibleTo("PhoneHost")]
[assembly: InternalsVisibleTo("NiftyHelper.Tests")]

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { OK, Cancel }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs : EventArgs { }

    // Nothing is drawn, so a margin keeps no values.
    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom) { }
    }

    public class Application
    {
        public static Application Current { get; private set; }

        public Application()
        {
            Current = this;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string name = resourceLocator.OriginalString.Split("component/")[1];
            using (Stream stream = component.GetType().Assembly.GetManifestResourceStream(name))
            {
                Xaml.Fill(component, XElement.Load(stream), component, null);
            }
        }
    }

    public class FrameworkElement
    {
        internal readonly Dictionary<string, object> names = new Dictionary<string, object>();
        public string Name { get; set; }
        public Visibility Visibility { get; set; }
        public object DataContext { get; set; }
        public object Tag { get; set; }
        public Thickness Margin { get; set; }
        public Dictionary<object, object> Resources { get; } = new Dictionary<object, object>();
        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            return names.GetValueOrDefault(name);
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    // Prints the message; where it offers OK and cancel, the user's answer, ok or cancel, is read from the console.
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("message: " + caption + " " + messageBoxText + (button == MessageBoxButton.OK ? "" : " [ok/cancel]"));
            if (button == MessageBoxButton.OK)
                return MessageBoxResult.OK;
            return Console.ReadLine()?.Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }

    public class DataTemplate
    {
        private readonly XElement template;
        private readonly object root;

        internal DataTemplate(XElement template, object root)
        {
            this.template = template;
            this.root = root;
        }

        // Builds the row of one item, which is the DataContext of each element in it.
        internal object Build(object item)
        {
            return Xaml.Create(template.Elements().First(), root, item);
        }
    }

    // Builds elements from XAML: the root's methods handle the events, x:Name goes into the root's name
    // scope, and what the stand-in lacks (attached properties, theme resources, other members) is skipped.
    internal static class Xaml
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Media.Animation" };

        internal static object Create(XElement element, object root, object item)
        {
            string xmlns = element.Name.NamespaceName;
            string[] namespaces = xmlns.StartsWith("clr-namespace:") ? new[] { xmlns.Substring(14).Split(';')[0] } : DefaultNamespaces;
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => namespaces.Select(n => a.GetType(n + "." + element.Name.LocalName)))
                .First(t => t != null);
            object obj = Activator.CreateInstance(type);
            Fill(obj, element, root, item);
            return obj;
        }

        internal static void Fill(object obj, XElement element, object root, object item)
        {
            Type type = obj.GetType();
            if (item != null && obj is FrameworkElement fe)
                fe.DataContext = item;
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name == X + "Name")
                {
                    ((FrameworkElement)root).names[attribute.Value] = obj;
                    type.GetProperty("Name")?.SetValue(obj, attribute.Value);
                }
                else if (attribute.Name.Namespace == XNamespace.None && !name.Contains('.'))
                {
                    EventInfo ev = type.GetEvent(name);
                    PropertyInfo property = type.GetProperty(name);
                    if (ev != null)
                        ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, root, attribute.Value));
                    else if (property != null && Value(attribute.Value, property.PropertyType, root, item) is object value)
                        property.SetValue(obj, value);
                }
            }
            foreach (XElement child in element.Elements())
            {
                string[] parts = child.Name.LocalName.Split('.');
                if (parts.Length == 1)
                {
                    object content = Create(child, root, item);
                    if (type.GetProperty("Children")?.GetValue(obj) is IList children)
                        children.Add(content);
                    else
                        type.GetProperty("Content").SetValue(obj, content);
                    continue;
                }
                PropertyInfo property = type.GetProperty(parts[1]);
                foreach (XElement e in child.Elements())
                {
                    object value = e.Name.LocalName == "DataTemplate" ? new DataTemplate(e, root) : Create(e, root, item);
                    if (property.GetValue(obj) is IDictionary dictionary)
                        dictionary[(string)e.Attribute(X + "Key") ?? (string)e.Attribute(X + "Name")] = value;
                    else if (property.GetValue(obj) is IList list)
                        list.Add(value);
                    else
                        property.SetValue(obj, value);
                }
            }
        }

        private static object Value(string text, Type type, object root, object item)
        {
            if (text.StartsWith("{StaticResource "))
                return ((FrameworkElement)root).Resources.GetValueOrDefault(text[16..^1]);
            if (!text.StartsWith("{Binding"))
                return type == typeof(object) ? text : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);

            // {Binding Path[, ElementName=...][, Converter={StaticResource ...}]}; with no path the source itself.
            object source = item;
            string path = "";
            IValueConverter converter = null;
            foreach (string part in text[8..^1].Split(',').Select(p => p.Trim()))
            {
                if (part.StartsWith("ElementName="))
                    source = ((FrameworkElement)root).FindName(part[12..]);
                else if (part.StartsWith("Converter="))
                    converter = (IValueConverter)Value(part[10..], null, root, item);
                else
                    path = part.Replace("Path=", "");
            }
            // The binding is read once, when the element is built, and is never updated. A
            // Silverlight binding instead follows the property changes that its source reports.
            object bound = path == "" ? source : source.GetType().GetProperty(path).GetValue(source);
            return converter == null ? bound : converter.Convert(bound, type, null, CultureInfo.CurrentCulture);
        }
    }
}
