// Stand-in for the Windows Phone 7.1 SDK's phone parts (Microsoft.Phone..., Microsoft.Xna.Framework.Media,
// Microsoft.Devices): pages and their frame, the application bar, the photo chooser and the picture
// library, only as far as ColorPhoto calls them. The phone itself answers the chooser and taps the bar.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls {
    public class PhoneApplicationPage : Page {
        public ApplicationBar ApplicationBar { get; set; }
    }

    /// <summary>Shows one page at a time; pages navigated away from wait on the back stack.</summary>
    public class PhoneApplicationFrame : FrameworkElement {
        private readonly Stack<object> backStack = new Stack<object>();
        private readonly NavigationService navigationService;

        public PhoneApplicationFrame() {
            navigationService = new NavigationService(this);
        }

        public object Content { get; private set; }
        public bool CanGoBack => backStack.Count > 0;

        /// <summary>Creates the x:Class of the XAML at that path in the application's assembly and shows it.</summary>
        public void Navigate(Uri source) {
            Assembly app = Application.Current.GetType().Assembly;
            string type = (string)Application.ReadXaml(app, source.OriginalString.TrimStart('/')).Root.Attribute(Application.Xaml + "Class");
            PhoneApplicationPage page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(type, true));
            page.NavigationService = navigationService;
            if (Content != null) backStack.Push(Content);
            Content = page;
        }

        public void GoBack() => Content = backStack.Pop();
    }
}

namespace Microsoft.Phone.Shell {
    public class ApplicationBar {
        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        public List<ApplicationBarMenuItem> Buttons { get; } = new List<ApplicationBarMenuItem>();
        public List<ApplicationBarMenuItem> MenuItems { get; } = new List<ApplicationBarMenuItem>();
    }

    public class ApplicationBarMenuItem {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        /// <summary>The user's tap, on the UI thread.</summary>
        public void Tap() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem {
        public ApplicationBarIconButton(Uri iconUri) { }
    }
}

namespace Microsoft.Phone.Tasks {
    public enum TaskResult { OK, Cancel }

    public class PhotoResult : EventArgs {
        public TaskResult TaskResult { get; internal set; }
        public Stream ChosenPhoto { get; internal set; }
    }

    /// <summary>The phone's camera and picture picker: the phone answers it with a JPEG file or cancels.</summary>
    public class PhotoChooserTask {
        /// <summary>The chooser on the screen, waiting for the user.</summary>
        public static PhotoChooserTask Shown { get; private set; }

        public bool ShowCamera { get; set; }
        public event EventHandler<PhotoResult> Completed;

        public void Show() => Shown = this;

        /// <summary>The user picks the JPEG file at path, or cancels with null; the app hears of it on its UI thread.</summary>
        public void Choose(string path) {
            PhotoResult result = new PhotoResult { TaskResult = path == null ? TaskResult.Cancel : TaskResult.OK };
            if (path != null) result.ChosenPhoto = new MemoryStream(File.ReadAllBytes(path));
            Shown = null;
            Deployment.Current.Dispatcher.BeginInvoke(() => Completed?.Invoke(this, result));
        }
    }
}

namespace Microsoft.Xna.Framework.Media {
    /// <summary>The phone's picture library: a folder, MEDIA_LIBRARY or "Saved Pictures" under the current directory.</summary>
    public class MediaLibrary {
        /// <summary>Adds the picture as a new file; an earlier one of the same name is kept.</summary>
        public void SavePicture(string name, Stream source) {
            string folder = Environment.GetEnvironmentVariable("MEDIA_LIBRARY") ?? Path.Combine(Directory.GetCurrentDirectory(), "Saved Pictures");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            for (int n = 2; File.Exists(path); n++)
                path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + " (" + n + ")" + Path.GetExtension(name));
            using (FileStream file = new FileStream(path, FileMode.CreateNew))
                source.CopyTo(file);
        }
    }
}

namespace Microsoft.Devices {
    public sealed class VibrateController { }
}
