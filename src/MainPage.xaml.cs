using System;
using System.Windows.Media.Imaging;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace ColorPhoto {
    public partial class MainPage : PhoneApplicationPage{
        private ApplicationBarIconButton btnPhoto;
        private PhotoChooserTask photoChooserTask;

        public MainPage(){
            InitializeComponent();
            textStatus.Text = "Take or choose a photo";

            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.IsVisible = true;
            btnPhoto = new ApplicationBarIconButton(new Uri("/Icons/appbar.feature.camera.rest.png", UriKind.Relative));
            btnPhoto.Text = "Photo";
            this.ApplicationBar.Buttons.Add(btnPhoto);
            btnPhoto.Click += new EventHandler(btnPhoto_Click);

            photoChooserTask = new PhotoChooserTask();
            photoChooserTask.ShowCamera = true;
            photoChooserTask.Completed += new EventHandler<PhotoResult>(photoChooserTask_Completed);
        }

        private void btnPhoto_Click(object sender, EventArgs e) {
            photoChooserTask.Show();
        }

        /// <summary>
        /// The effects page edits ModifiedImage in place, so it is made here with the photo's size.
        /// </summary>
        private void photoChooserTask_Completed(object sender, PhotoResult e) {
            if (e.TaskResult != TaskResult.OK) {
                textStatus.Text = "No photo was chosen";
                return;
            }
            App.CapturedImage = PictureDecoder.DecodeJpeg(e.ChosenPhoto);
            App.ModifiedImage = new WriteableBitmap(App.CapturedImage.PixelWidth, App.CapturedImage.PixelHeight);
            NavigationService.Navigate(new Uri("/Effect.xaml", UriKind.Relative));
        }
    }
}
