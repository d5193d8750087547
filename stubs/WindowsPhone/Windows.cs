// Stand-in for the Silverlight runtime of Windows Phone 7.1 (System.Windows...): the application,
// its one UI thread, the elements that a page's XAML names, only as far as ColorPhoto calls them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows {
    public class Application {
        internal static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        public static Application Current { get; private set; }
        public FrameworkElement RootVisual { get; set; }

        public Application() {
            Current = this;
        }

        /// <summary>
        /// Reads the XAML that is embedded in the component's assembly under the path after
        /// "component/", creates each element that it names and registers it for FindName. Plain
        /// string attributes set the element's string properties; theme resources are skipped.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator) {
            XDocument xaml = ReadXaml(component.GetType().Assembly, resourceLocator.OriginalString.Split("component/")[1]);
            foreach (XElement e in xaml.Root.Descendants()) {
                string name = (string)e.Attribute(Xaml + "Name");
                if (name == null) continue;
                string clr = e.Name.NamespaceName.StartsWith("clr-namespace:")
                    ? e.Name.NamespaceName.Substring(14).Split(';')[0] : "System.Windows.Controls";
                object element = Activator.CreateInstance(typeof(Application).Assembly.GetType(clr + "." + e.Name.LocalName, true));
                foreach (XAttribute a in e.Attributes()) {
                    PropertyInfo property = element.GetType().GetProperty(a.Name.LocalName);
                    if (a.Name.Namespace == XNamespace.None && !a.Value.StartsWith("{") && property?.PropertyType == typeof(string))
                        property.SetValue(element, a.Value);
                }
                ((FrameworkElement)component).named[name] = element;
            }
        }

        internal static XDocument ReadXaml(Assembly assembly, string path) {
            using (Stream xaml = assembly.GetManifestResourceStream(path) ?? throw new FileNotFoundException("No page at " + path))
                return XDocument.Load(xaml);
        }
    }

    public class FrameworkElement {
        internal readonly Dictionary<string, object> named = new Dictionary<string, object>();

        public object FindName(string name) => named.TryGetValue(name, out object element) ? element : null;

        /// <summary>The elements that the XAML names, in its order: what the phone's screen shows.</summary>
        public IEnumerable<object> NamedElements => named.Values;
    }

    public class RoutedEventArgs : EventArgs { }

    public sealed class Deployment {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }
}

namespace System.Windows.Threading {
    /// <summary>The one UI thread: posted actions run in order on the thread that calls RunUntil.</summary>
    public sealed class Dispatcher {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public void BeginInvoke(Action action) => queue.Add(action);

        /// <summary>
        /// Runs posted actions until none is pending and done holds; false when the timeout passes first.
        /// </summary>
        public bool RunUntil(Func<bool> done, TimeSpan timeout) {
            Stopwatch clock = Stopwatch.StartNew();
            while (queue.Count > 0 || !done()) {
                if (clock.Elapsed > timeout) return false;
                if (queue.TryTake(out Action action, 20)) action();
            }
            return true;
        }
    }
}

namespace System.Windows.Navigation {
    public sealed class NavigationService {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) {
            this.frame = frame;
        }

        public void Navigate(Uri source) => frame.Navigate(source);
    }
}

namespace System.Windows.Controls {
    public class Page : FrameworkElement {
        public NavigationService NavigationService { get; internal set; }
    }

    public class Grid : FrameworkElement { }
    public class StackPanel : FrameworkElement { }
    public class Canvas : FrameworkElement { }

    public class TextBlock : FrameworkElement {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement {
        public ImageSource Source { get; set; }
    }
}

namespace System.Windows.Controls.Primitives {
    public sealed class Popup {
        public bool IsOpen { get; set; }
    }
}

namespace System.Windows.Media {
    public abstract class ImageSource { }
}

namespace System.Windows.Media.Animation {
    public sealed class Storyboard { }
}

namespace System.Windows.Ink {
    public sealed class Stroke { }
}
