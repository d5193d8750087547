using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;

namespace ColorPhoto {
    public partial class App : Application{
        /// <summary>
        /// The photo as the start page got it, and the bitmap of the same size that the effects
        /// page edits.
        /// </summary>
        public static WriteableBitmap CapturedImage;
        public static WriteableBitmap ModifiedImage;

        /// <summary>
        /// The text that the help page shows, set by the page that opens it.
        /// </summary>
        public static string helpString;

        public PhoneApplicationFrame RootFrame { get; private set; }

        public App(){
            InitializeComponent();
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
        }
    }
}
