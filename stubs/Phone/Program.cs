// Stand-in for the phone that runs ColorPhoto: it launches the app on its start page, then takes one
// user action a line from standard input: the text of a bar button or menu item taps it, "back" presses
// the Back key, and while the photo chooser is open a line is the path of a JPEG (an empty line cancels).
// It prints the page's text blocks and enabled bar items when they change, and writes the picture that
// the page's Image shows to screen.png.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

var app = new ColorPhoto.App();
var ui = Deployment.Current.Dispatcher;
string screen = null;
WriteableBitmap picture = null;
int version = 0;

IEnumerable<ApplicationBarMenuItem> Bar() {
    ApplicationBar bar = ((PhoneApplicationPage)app.RootFrame.Content).ApplicationBar;
    return bar == null ? Enumerable.Empty<ApplicationBarMenuItem>() : bar.Buttons.Concat(bar.MenuItems);
}

void Show() {
    var page = (PhoneApplicationPage)app.RootFrame.Content;
    string now = string.Join("\n", page.NamedElements.OfType<TextBlock>().Select(t => t.Text))
        + "\n[" + string.Join("] [", Bar().Where(i => i.IsEnabled).Select(i => i.Text)) + "]\n";
    if (now != screen) Console.WriteLine(screen = now);
    if (page.NamedElements.OfType<Image>().FirstOrDefault()?.Source is WriteableBitmap shown && (shown != picture || shown.Version != version)) {
        (picture, version) = (shown, shown.Version);
        using (FileStream png = File.Create("screen.png")) shown.SavePng(png);
    }
}

var input = new BlockingCollection<string>();
new Thread(() => {
    for (string typed; (typed = Console.ReadLine()) != null;) input.Add(typed.Trim());
    input.CompleteAdding();
}) { IsBackground = true }.Start();

// When input ends, the UI thread goes on in the background while the runtime waits for the app's
// running work; then its last results are shown.
var last = new ManualResetEvent(false);
AppDomain.CurrentDomain.ProcessExit += (s, e) => { ui.BeginInvoke(() => { Show(); last.Set(); }); last.WaitOne(TimeSpan.FromSeconds(10)); };

app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
while (true) {
    string line = null;
    ui.RunUntil(() => { Show(); return input.IsCompleted || input.TryTake(out line); }, TimeSpan.MaxValue);
    if (line == null) break;
    try {
        ApplicationBarMenuItem item = Bar().FirstOrDefault(i => i.Text == line);
        if (PhotoChooserTask.Shown != null) PhotoChooserTask.Shown.Choose(line == "" ? null : line);
        else if (line == "back" && !app.RootFrame.CanGoBack) break;
        else if (line == "back") app.RootFrame.GoBack();
        else if (item == null) Console.WriteLine("No \"" + line + "\" on this page");
        else if (ui.RunUntil(() => { Show(); return item.IsEnabled; }, TimeSpan.FromMinutes(1))) item.Tap();
        else Console.WriteLine("\"" + line + "\" stays disabled");
    } catch (Exception e) {
        Console.WriteLine(e.Message);
    }
}
new Thread(() => ui.RunUntil(() => { Show(); return false; }, TimeSpan.MaxValue)) { IsBackground = true }.Start();
