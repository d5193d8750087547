/*
 * Lets the user apply image effects to the photo held in App.CapturedImage and then either save
 * the result or go back to the original. Each menu item or the Auto button starts one worker
 * thread. That thread unpacks App.ModifiedImage's pixels into a B, G, R, A byte buffer, changes
 * the colour bytes, packs them back, and then hands control to the UI thread to redraw the image
 * and re-enable the controls. The doneOnce flag decides whether an effect starts from the captured
 * photo or builds on the last result. Accept encodes App.ModifiedImage to JPEG in isolated storage
 * and then copies that file into the media library, while Reject shows the original photo again
 * and clears doneOnce.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Media;
using Microsoft.Devices;
using Microsoft.Phone;
using Microsoft.Phone.Shell;
using System.Windows.Controls.Primitives;

namespace ColorPhoto {
    public partial class Effect : PhoneApplicationPage{
        /// <summary>
        /// Auto runs histogram equalization (equalizePic). It is disabled while any worker runs and
        /// is re-enabled by each worker's UI-thread callback or by Reject.
        /// </summary>
        private ApplicationBarIconButton btnAuto;//auto
        private ApplicationBarIconButton btnAccept;
        private ApplicationBarIconButton btnReject;
        private ApplicationBarIconButton btnHelp;

        // Menu items
        private ApplicationBarMenuItem gray;
        private ApplicationBarMenuItem diff;
        private ApplicationBarMenuItem soft;
        private ApplicationBarMenuItem sharp;
        private ApplicationBarMenuItem old;
        private ApplicationBarMenuItem statue;
        private ApplicationBarMenuItem comic;

        /// <summary>
        /// Holds the most recently started worker; each click replaces it with a new thread and
        /// nothing joins or stops the old one.
        /// </summary>
        private Thread ARGBThread;
        /// <summary>
        /// Only used by close_Click, which closes it; help text is otherwise shown by navigating to
        /// the Help page.
        /// </summary>
        Popup help = new Popup();

        /// <summary>
        /// False means App.ModifiedImage has not yet received an effect since the page opened or
        /// since Reject, so the next effect first copies the captured photo into it. Workers read
        /// it, but it is only written on the UI thread, inside their dispatcher callbacks and in
        /// btnReject_Click.
        /// </summary>
        private bool doneOnce;

        public Effect(){
            InitializeComponent();
            textStatus.Text = "Select Effects to modify photos";
            // The untouched capture is displayed until some effect finishes and swaps the source
            // to App.ModifiedImage.
            DisplayedImageElement.Source = App.CapturedImage;

            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.IsVisible = true;
            this.ApplicationBar.IsMenuEnabled = true;

            btnAuto = new ApplicationBarIconButton(new Uri("/Icons/appbar.edit.rest.png", UriKind.Relative));
            btnAccept = new ApplicationBarIconButton(new Uri("/Icons/appbar.check.rest.png", UriKind.Relative));
            btnReject = new ApplicationBarIconButton(new Uri("/Icons/appbar.cancel.rest.png", UriKind.Relative));
            btnHelp = new ApplicationBarIconButton(new Uri("/Icons/appbar.questionmark.rest.png", UriKind.Relative));

                // Create the menu items and their event handlers.
            gray = new ApplicationBarMenuItem();
            diff = new ApplicationBarMenuItem();
            soft = new ApplicationBarMenuItem();
            sharp = new ApplicationBarMenuItem();
            old = new ApplicationBarMenuItem();
            statue = new ApplicationBarMenuItem();
            comic = new ApplicationBarMenuItem();

            btnAuto.Text = "Auto";
            btnAccept.Text = "Accept";
            btnReject.Text = "Reject";
            btnHelp.Text = "Help";
            gray.Text = "Gray the Photo";
            diff.Text = "Opposition";
            soft.Text = "Smooth";
            sharp.Text = "Sharpen";
            old.Text = "Sephia";
            statue.Text = "Emboss";
            comic.Text = "Comic";

            this.ApplicationBar.Buttons.Add(btnAuto);
            this.ApplicationBar.Buttons.Add(btnAccept);
            this.ApplicationBar.Buttons.Add(btnReject);
            this.ApplicationBar.Buttons.Add(btnHelp);
            this.ApplicationBar.MenuItems.Add(gray);
            this.ApplicationBar.MenuItems.Add(diff);
            this.ApplicationBar.MenuItems.Add(soft);
            this.ApplicationBar.MenuItems.Add(sharp);
            this.ApplicationBar.MenuItems.Add(old);
            this.ApplicationBar.MenuItems.Add(statue);
            this.ApplicationBar.MenuItems.Add(comic);
                // Assign the event handler for the buttons.
            btnAuto.Click += new EventHandler(btnAuto_Click);
            btnAccept.Click += new EventHandler(btnAccept_Click);
            btnReject.Click += new EventHandler(btnReject_Click);
            btnHelp.Click += new EventHandler(btnHelp_Click);

                // Assign the event handlers for the menu items.
            gray.Click += new EventHandler(gray_Click);
            diff.Click += new EventHandler(diff_Click);
            soft.Click += new EventHandler(soft_Click);
            sharp.Click += new EventHandler(sharp_Click);
            old.Click += new EventHandler(old_Click);
            statue.Click += new EventHandler(statue_Click);
            comic.Click += new EventHandler(comic_Click);

            // Accept and Reject start disabled, because there is no modified image to save or
            // discard until the first effect completes.
            disableBtn();
            doneOnce = false;
        }

            #region in case accepted or rejected
        /// <summary>
        /// Equalization runs on a worker thread so the page stays responsive. The menu is disabled
        /// so that no second effect writes the same pixel array at the same time, and Accept and
        /// Reject so that neither acts on a half-done image.
        /// </summary>
        private void btnAuto_Click(object sender, EventArgs e) {
            btnAuto.IsEnabled = false;
            disableMenu();
            disableBtn();

            textStatus.Text = "This method is being constructed..";
            ARGBThread = new Thread(new ThreadStart(equalizePic));
            ARGBThread.Start();
            
        }

        /// <summary>
        /// Saving runs on a worker so the UI stays responsive during JPEG encoding and the media
        /// library write. Only Accept is disabled, which blocks a second save of the same image;
        /// savePic never re-enables it, so it stays off until the next effect's enableBtn call.
        /// </summary>
        private void btnAccept_Click(object sender, EventArgs e) {

            btnAccept.IsEnabled = false;
            textStatus.Text = "Saving Photo....";

            ARGBThread = new Thread(new ThreadStart(savePic));
            ARGBThread.Start();

        }
        #endregion

            #region different private events
        /// <summary>
        /// Each effect handler follows the same pattern: disable Auto, the menu, Accept and Reject,
        /// show a status message, then run the effect on a new thread.
        /// </summary>
        private void gray_Click(object sender, EventArgs e) {

            btnAuto.IsEnabled = false;
            disableMenu();
            disableBtn();

            textStatus.Text = "I'm Working Hard.....";
            ARGBThread = new Thread(new ThreadStart(grayPic));
            ARGBThread.Start();

        }

        private void diff_Click(object sender, EventArgs e) {

            btnAuto.IsEnabled = false;
            disableMenu();
            disableBtn();

            textStatus.Text = "I'm Working Hard.....";
            ARGBThread = new Thread(new ThreadStart(diffPic));
            ARGBThread.Start();

        }

        private void soft_Click(object sender, EventArgs e) {

            btnAuto.IsEnabled = false;
            disableMenu();
            disableBtn();

            textStatus.Text = "I'm Working Hard.....";
            ARGBThread = new Thread(new ThreadStart(softPic));
            ARGBThread.Start();
        }

        private void sharp_Click(object sender, EventArgs e) {

            btnAuto.IsEnabled = false;
            disableMenu();
            disableBtn();

            textStatus.Text = "I'm Working Hard.....";
            ARGBThread = new Thread(new ThreadStart(sharpenPic));
            ARGBThread.Start();

        }

        private void old_Click(object sender, EventArgs e) {

            btnAuto.IsEnabled = false;
            disableMenu();
            disableBtn();

            textStatus.Text = "I'm Working Hard.....";
            ARGBThread = new Thread(new ThreadStart(sepiaPic));
            ARGBThread.Start();
        }

        private void statue_Click(object sender, EventArgs e) {

            btnAuto.IsEnabled = false;
            disableMenu();
            disableBtn();
            textStatus.Text = "I'm Working Hard.....";
            ARGBThread = new Thread(new ThreadStart(statuePic));
            ARGBThread.Start();
        }

        private void comic_Click(object sender, EventArgs e) {
            btnAuto.IsEnabled = false;
            disableMenu();
            disableBtn();
            textStatus.Text = "I'm Working Hard.....";
            ARGBThread = new Thread(new ThreadStart(comicPic));
            ARGBThread.Start();
        }

        #endregion
        /// <summary>
        /// Called only from worker completion callbacks on the UI thread, once an image is ready to
        /// be accepted or rejected.
        /// </summary>
        private void enableBtn() {

            btnAccept.IsEnabled = true;
            btnReject.IsEnabled = true;
        }

        /// <summary>
        /// Used at construction, at the start of every effect and on Reject, so Accept and Reject
        /// are only usable while a finished, idle result is on screen.
        /// </summary>
        private void disableBtn() {
            btnReject.IsEnabled = false;
            btnAccept.IsEnabled = false;
        }

        /// <summary>
        /// Re-enables every effect item; called from each worker's UI-thread callback and from
        /// Reject.
        /// </summary>
        private void enableMenu() {
            gray.IsEnabled = true;
            diff.IsEnabled = true;
            soft.IsEnabled = true;
            sharp.IsEnabled = true;
            old.IsEnabled = true;
            statue.IsEnabled = true;
            comic.IsEnabled = true;
        }

        /// <summary>
        /// Called before each worker starts, so two effects never write App.ModifiedImage's pixels
        /// at the same time.
        /// </summary>
        private void disableMenu() {
            gray.IsEnabled = false;
            diff.IsEnabled = false;
            soft.IsEnabled = false;
            sharp.IsEnabled = false;
            old.IsEnabled = false;
            statue.IsEnabled = false;
            comic.IsEnabled = false;
        }
            #region help
        /// <summary>
        /// Passes the help text through the shared App.helpString field and then navigates to the
        /// help page, instead of opening the local Popup.
        /// </summary>
        private void btnHelp_Click(object sender, EventArgs e)
        {
            App.helpString = "Select effect to modify your photo\n\n" +
            "Some of the effects may take times.\n\n" +
            "Wait for a while before everything is done\n\n" +
            "You can save your photo, or back to original(press X)\n\n" +
            "By the way, the default auto button can do equalization";
            NavigationService.Navigate(new Uri("/Help.xaml", UriKind.Relative));
        }
        #endregion

        /// <summary>
        /// Inverts each colour channel, for example 200 becomes 55 and 0 becomes 255. The alpha
        /// byte (offset 3) is left unchanged.
        /// </summary>
        private void diffPic()
        {
            WriteableBitmap srcBmp = App.CapturedImage;
            // The effect writes straight into App.ModifiedImage's pixel array; the Invalidate call
            // in the UI-thread callback is what makes the new values appear on screen.
            int[] newbit = App.ModifiedImage.Pixels;

            // Four bytes per pixel, so the buffer must match the captured image's size;
            // App.ModifiedImage is assumed to have the same width and height, because both are
            // indexed with the captured image's pixel count.
            byte[] bits = new byte[srcBmp.PixelWidth * srcBmp.PixelHeight * 4];

            if (!doneOnce)//if no effect made to the image, we use original image as modified image
            {
                for (int i = 0; i < App.CapturedImage.PixelWidth * App.CapturedImage.PixelHeight; i++)
                {
                    newbit[i] = srcBmp.Pixels[i];
                }
            }
            // After unpacking, byte i is blue, i+1 green, i+2 red and i+3 alpha, which is why the
            // loops step by 4 and leave offset 3 alone.
            int2byte(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);
            
            for (int i = 0; i < bits.Length; i += 4)
            {
                bits[i] = (byte)(255 - bits[i]);
                bits[i + 1] = (byte)(255 - bits[i + 1]);
                bits[i + 2] = (byte)(255 - bits[i + 2]);
            }
            byte2int(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);

            // Bitmap updates and control changes must run on the UI thread. doneOnce is set here,
            // so any later effect stacks on this result instead of restarting from the captured
            // photo.
            Deployment.Current.Dispatcher.BeginInvoke(() => {
                btnAuto.IsEnabled = true;
                doneOnce = true;
                enableBtn();
                enableMenu();

                App.ModifiedImage.Invalidate();
                this.DisplayedImageElement.Source = App.ModifiedImage;

                textStatus.Text = "My work is done!！";
            });

        }

        /// <summary>
        /// Makes the image grey by replacing B, G and R with their integer mean, for example (10,
        /// 20, 31) gives 61 / 3 = 20 in all three channels. Alpha is kept.
        /// </summary>
        private void grayPic()
        {
            WriteableBitmap srcBmp = App.CapturedImage;
            int[] newbit = App.ModifiedImage.Pixels;
            byte[] bits = new byte[srcBmp.PixelWidth * srcBmp.PixelHeight * 4];

            if (!doneOnce)//if no effect made to the image, we use original image as modified image
            {
                for (int i = 0; i < App.CapturedImage.PixelWidth * App.CapturedImage.PixelHeight; i++)
                {
                    newbit[i] = srcBmp.Pixels[i];
                }
            }
            int2byte(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);

            for (int i = 0; i < bits.Length; i += 4)
            {
                int gray = (bits[i] + bits[i + 1] + bits[i + 2]) / 3;
                for (int k = 0; k < 3; k++)
                {
                    bits[i + k] = (byte)gray;
                }
            }
            byte2int(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);

            Deployment.Current.Dispatcher.BeginInvoke(() => {
                btnAuto.IsEnabled = true;
                doneOnce = true;

                enableBtn();
                enableMenu();

                App.ModifiedImage.Invalidate();
                this.DisplayedImageElement.Source = App.ModifiedImage;

                textStatus.Text = "My work is done";
            });
        }

        /// <summary>
        /// Blurs the image with a 3×3 weighted average and leaves the one-pixel border unchanged,
        /// as mask skips edge pixels.
        /// </summary>
        private void softPic()
        {
            WriteableBitmap srcBmp = App.CapturedImage;
            int[] newbit = App.ModifiedImage.Pixels;
            byte[] bits = new byte[srcBmp.PixelWidth * srcBmp.PixelHeight * 4];
            if (!doneOnce)//if no effect made to the image, we use original image as modified image
            {
                for (int i = 0; i < App.CapturedImage.PixelWidth * App.CapturedImage.PixelHeight; i++)
                {
                    newbit[i] = srcBmp.Pixels[i];
                }
            }
            int2byte(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);
            
            // Weights are 1/16, 2/16 and 4/16 (corners, edges, centre), which sum to 1, so a flat
            // region keeps its colour. For example, centre 160 with all eight neighbours at 80
            // gives 80·12/16 + 160·4/16 = 100.
            float a = 0.0625f;
            float[] kernel = new float[]{a,2*a,a,2*a,4*a,2*a,a,2*a,a};
            mask(bits, srcBmp.PixelWidth, srcBmp.PixelHeight, kernel);

            byte2int(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);

            Deployment.Current.Dispatcher.BeginInvoke(() => {
                btnAuto.IsEnabled = true;
                doneOnce = true;

                enableBtn();
                enableMenu();

                App.ModifiedImage.Invalidate();
                this.DisplayedImageElement.Source = App.ModifiedImage;

                textStatus.Text = "My work is done!";
            });
        }

        /// <summary>
        /// Same flow as softPic, but with a sharpening kernel; edge pixels again stay as they were.
        /// </summary>
        private void sharpenPic()
        {
            WriteableBitmap srcBmp = App.CapturedImage;
            int[] newbit = App.ModifiedImage.Pixels;
            byte[] bits = new byte[srcBmp.PixelWidth * srcBmp.PixelHeight * 4];
            if (!doneOnce)//if no effect made to the image, we use original image as modified image
            {
                for (int i = 0; i < App.CapturedImage.PixelWidth * App.CapturedImage.PixelHeight; i++)
                {
                    newbit[i] = srcBmp.Pixels[i];
                }
            }
            int2byte(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);

            // The weights sum to 1, so flat areas are unchanged while edges are amplified. The
            // result can leave the 0–255 range, so mask clamps it before the byte cast.
            float[] kernel = new float[]{0,-1,0,-1,5,-1,0,-1,0};
            mask(bits, srcBmp.PixelWidth, srcBmp.PixelHeight, kernel);

            byte2int(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);

            Deployment.Current.Dispatcher.BeginInvoke(() => {
                btnAuto.IsEnabled = true;
                doneOnce = true;

                enableBtn();
                enableMenu();

                App.ModifiedImage.Invalidate();
                this.DisplayedImageElement.Source = App.ModifiedImage;

                textStatus.Text = "My work is done!";
            });
        }

        /// <summary>
        /// Emboss-style filter: the kernel weights sum to 0, so uniform areas become 0 (black) and
        /// only local differences remain. Negative sums are clamped to 0 by checkRange.
        /// </summary>
        private void statuePic()
        {
            WriteableBitmap srcBmp = App.CapturedImage;
            int[] newbit = App.ModifiedImage.Pixels;
            byte[] bits = new byte[srcBmp.PixelWidth * srcBmp.PixelHeight * 4];
            if (!doneOnce)//if no effect made to the image, we use original image as modified image
            {
                for (int i = 0; i < App.CapturedImage.PixelWidth * App.CapturedImage.PixelHeight; i++)
                {
                    newbit[i] = srcBmp.Pixels[i];
                }
            }
            int2byte(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);
            
            // Corners are −1 and the centre is 4. A centre of 100 with all corners 100 gives 0,
            // while a centre of 200 with corners 100 gives 400, which is clamped to 255.
            float[] kernel = new float[]{-1,0,-1,0,4,0,-1,0,-1};
            mask(bits, srcBmp.PixelWidth, srcBmp.PixelHeight, kernel);

            byte2int(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);

            Deployment.Current.Dispatcher.BeginInvoke(() => {
                btnAuto.IsEnabled = true;
                doneOnce = true;

                enableBtn();
                enableMenu();

                App.ModifiedImage.Invalidate();
                this.DisplayedImageElement.Source = App.ModifiedImage;

                textStatus.Text = "My work is done!";
            });
        }

        /// <summary>
        /// Sepia tone: each output channel is a fixed weighted sum of the input red, green and
        /// blue.
        /// </summary>
        private void sepiaPic()
        {
            WriteableBitmap srcBmp = App.CapturedImage;
            int[] newbit = App.ModifiedImage.Pixels;
            byte[] bits = new byte[srcBmp.PixelWidth * srcBmp.PixelHeight * 4];
            if (!doneOnce)//if no effect made to the image, we use original image as modified image
            {
                for (int i = 0; i < App.CapturedImage.PixelWidth * App.CapturedImage.PixelHeight; i++)
                {
                    newbit[i] = srcBmp.Pixels[i];
                }
            }
            int2byte(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);
            
            for (int i = 0; i < bits.Length; i += 4)
            {

                // Offset 2 is red and offset 0 is blue in this little-endian unpacking, so r and b
                // are read from opposite ends of the pixel.
                float r = bits[i + 2];
                float g = bits[i + 1];
                float b = bits[i];
                int Dr = (int)(0.393 * r + 0.769 * g + 0.189 * b);
                int Dg = (int)(0.349 * r + 0.686 * g + 0.168 * b);
                int Db = (int)(0.272 * r + 0.534 * g + 0.131 * b);
                // All the coefficients are positive, so only the upper bound needs clamping. White
                // (255, 255, 255) gives R = 344 → 255, G = 306 → 255 and B = 238, a warm
                // off-white.
                if(Dr > 255)
                    Dr = 255;
                if(Dg > 255)
                    Dg = 255;
                if(Db > 255)
                    Db = 255;
                bits[i + 2] = (byte)Dr;
                bits[i + 1] = (byte)Dg;
                bits[i] = (byte)Db;
            }
            byte2int(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);

            Deployment.Current.Dispatcher.BeginInvoke(()=>{
                btnAuto.IsEnabled = true;
                doneOnce = true;

                enableBtn();
                enableMenu();

                App.ModifiedImage.Invalidate();
                this.DisplayedImageElement.Source = App.ModifiedImage;

                textStatus.Text = "My work is done";
            });
        }

        /// <summary>
        /// Applies a per-pixel colour mapping in which every output channel is scaled by the input
        /// red value, so pixels with no red come out black.
        /// </summary>
        private void comicPic()
        {
            WriteableBitmap srcBmp = App.CapturedImage;
            int[] newbit = App.ModifiedImage.Pixels;
            byte[] bits = new byte[srcBmp.PixelWidth * srcBmp.PixelHeight * 4];
            if (!doneOnce)//if no effect made to the image, we use original image as modified image
            {
                for (int i = 0; i < App.CapturedImage.PixelWidth * App.CapturedImage.PixelHeight; i++)
                {
                    newbit[i] = srcBmp.Pixels[i];
                }
            }
            int2byte(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);
            
            for (int i = 0; i < bits.Length; i += 4)
            {
                
                float r = bits[i + 2];
                float g = bits[i + 1];
                float b = bits[i];

                // Dr = |2r + g − b|·r/256, and Dg and Db share the expression |2b − g + r|·r/256,
                // so green and blue always end up equal. For example, mid-grey (128, 128, 128)
                // maps to 256·128/256 = 128 in every channel.
                int Dr = (int)((Math.Abs(r - b + g + r)) * r / 256);
                int Dg = (int)((Math.Abs(b - g + b + r)) * r / 256);
                int Db = (int)((Math.Abs(b - g + b + r)) * r / 256);
                // Math.Abs and a non-negative r make every result at least 0, so only values above
                // 255 need clamping. For example, pure red (255, 0, 0) gives Dr = 510·255/256 =
                // 508 → 255.
                if (Dr > 255)
                    Dr = 255;
                if (Dg > 255)
                    Dg = 255;
                if (Db > 255)
                    Db = 255;
                bits[i + 2] = (byte)Dr;
                bits[i + 1] = (byte)Dg;
                bits[i] = (byte)Db;
            }
            byte2int(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);

            Deployment.Current.Dispatcher.BeginInvoke(()=>{
                btnAuto.IsEnabled = true;
                doneOnce = true;

                enableBtn();
                enableMenu();

                App.ModifiedImage.Invalidate();
                this.DisplayedImageElement.Source = App.ModifiedImage;

                textStatus.Text = "My work is done";
            });
        }

        /// <summary>
        /// Runs on a worker thread. It writes the JPEG to a fixed isolated-storage file, then
        /// reopens that file for reading and copies it into the media library.
        /// </summary>
        private void savePic() {
            string TempJPEG = "TempJPEG.jpg";
            IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
            // Deletes any earlier temporary file so that CreateFile starts a fresh, empty file
            // instead of failing or appending.
            if (isf.FileExists(TempJPEG))
            {
                isf.DeleteFile(TempJPEG);
            }
            IsolatedStorageFileStream fileStream = isf.CreateFile(TempJPEG);
            // Saves at full size, with orientation 0 and JPEG quality 85. The bitmap belongs to the UI
            // thread, so it is encoded there while this thread waits.
            ManualResetEvent encoded = new ManualResetEvent(false);
            Deployment.Current.Dispatcher.BeginInvoke(()=>{
                App.ModifiedImage.SaveJpeg(fileStream, App.ModifiedImage.PixelWidth, App.ModifiedImage.PixelHeight, 0, 85);
                encoded.Set();
            });
            // Blocks the worker until the UI thread has written the whole JPEG, so the stream is
            // not closed while encoding is still going on.
            encoded.WaitOne();
            fileStream.Close();

            // The file is reopened read-only from the start, so the media library receives the
            // complete JPEG from byte 0.
            fileStream = isf.OpenFile(TempJPEG, FileMode.Open, FileAccess.Read);
            MediaLibrary library = new MediaLibrary();
            // Every save uses the same picture name; the media library stores each call as a new
            // picture.
            library.SavePicture("SavedPicture.jpg", fileStream);
            fileStream.Close();

            Deployment.Current.Dispatcher.BeginInvoke(()=>{
               textStatus.Text = "Your photo has been added to the Media library";
            });
        }

        /// <summary>
        /// Histogram equalization. It builds one histogram per channel, averages them into a single
        /// histogram, turns that into a cumulative distribution and maps every channel through it,
        /// so all three channels share one curve.
        /// </summary>
        private void equalizePic()
        {
            WriteableBitmap srcBmp = App.CapturedImage;
            int[] newbit = App.ModifiedImage.Pixels;
            byte[] bits = new byte[srcBmp.PixelWidth * srcBmp.PixelHeight * 4];
            // Row 0 counts blue values, row 1 green and row 2 red, indexed by byte value 0–255.
            int[,] hist = new int[3,256];

            if (!doneOnce)//if no effect made to the image, we use original image as modified image
            {
                for (int i = 0; i < App.CapturedImage.PixelWidth * App.CapturedImage.PixelHeight; i++)
                {
                    newbit[i] = srcBmp.Pixels[i];
                }
            }

            int2byte(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);

            for (int k = 0; k < 3; k++)
            {
                for (int i = 0; i < 256; i++)
                {
                    hist[k, i] = 0;
                }
            }
            for (int i = 0; i < bits.Length; i += 4)
            {
                hist[0, bits[i]]++;
                hist[1, bits[i + 1]]++;
                hist[2, bits[i + 2]]++;
            }


            // Integer division merges the three counts into row 0, which is then the only row
            // used. This can drop fractions, so the final cumulative value may end slightly below
            // 1.
            for (int i = 0; i < 256; i++)
            {
                hist[0, i] = (hist[0, i] + hist[1, i] + hist[2, i])/3;
            }


            // transform[v] is the fraction of pixels with a value at or below v. For example, a
            // two-pixel image with one pixel at 0 and one at 255 gives transform[0] = 0.5 and
            // transform[255] = 1.0, so 0 maps to 127 and 255 stays 255.
            double[] transform = new double[256];
            double sum = srcBmp.PixelWidth * srcBmp.PixelHeight;
            transform[0] = hist[0, 0] / sum;

            for (int i = 1; i < 256; i++)
            {
                transform[i] = transform[i - 1] + hist[0, i] / sum;
            }

            // The cast truncates, and transform never exceeds 1, so results stay within 0–255.
            // Alpha is not remapped.
            for (int i = 0; i < bits.Length; i += 4)
            {
                bits[i] = (byte)(255 * transform[bits[i]]);
                bits[i + 1] = (byte)(255 * transform[bits[i + 1]]);
                bits[i + 2] = (byte)(255 * transform[bits[i + 2]]);
            }
            byte2int(newbit, bits, srcBmp.PixelHeight * srcBmp.PixelWidth);

            Deployment.Current.Dispatcher.BeginInvoke(()=>{
                btnAuto.IsEnabled = true;
                doneOnce = true;

                enableBtn();
                enableMenu();
                App.ModifiedImage.Invalidate();
                this.DisplayedImageElement.Source = App.ModifiedImage;

                textStatus.Text = "My work is done";
            });
        }
        /// <summary>
        /// Applies a 3×3 kernel, in row-major order from top-left to bottom-right, to B, G and R in
        /// place. Reads come from the copy T, so every output uses unmodified neighbours no matter
        /// what order the pixels are processed in.
        /// </summary>
        private void mask(byte[] newbit, int width, int height, float[] a)
        {
            // Neighbour values for the current 3×3 window, indexed the same way as the kernel: 0–2
            // for the top row, 3–5 for the middle row and 6–8 for the bottom row.
            int[] r = new int[9], g = new int[9], b = new int[9];
            byte[] T = new byte[width * height * 4];
            for (int i = 0; i < width * height * 4; i++)
            {
                T[i] = newbit[i];
            }
            // t is the byte length of one image row, used to step the window up and down.
            int t = 4 * width;
            int start;
            float aver_r = 0, aver_g = 0, aver_b = 0;


            //forms 3*3 picture
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    aver_b = aver_g = aver_r = 0;
                    // Pixels in the first or last row or column have no full 3×3 neighbourhood and
                    // are left exactly as they were, including their alpha.
                    if (j != 0 && j != width - 1 && i != 0 && i != height - 1)
                    {
                        // Starts at the top-left neighbour (j−1, i−1) and walks right across the
                        // top row, down to the middle row's right end, left to its start, then
                        // down and right across the bottom row. Each element is stored at its
                        // row-major kernel index.
                        start = (j - 1) * 4 + (i - 1) * t;
                        r[0] = T[start + 2];
                        g[0] = T[start + 1];
                        b[0] = T[start];
                        start += 4;
                        r[1] = T[start + 2];
                        g[1] = T[start + 1];
                        b[1] = T[start];
                        start += 4;

                        r[2] = T[start + 2];
                        g[2] = T[start + 1];
                        b[2] = T[start];
                        // For a 3-pixel-wide image at (1, 1): t = 12 and start moves 0, 4, 8, 20,
                        // 16, 12, 24, 28, 32, visiting indices 0, 1, 2, 5, 4, 3, 6, 7, 8.
                        start += t;
                        r[5] = T[start + 2];
                        g[5] = T[start + 1];
                        b[5] = T[start];
                        start -= 4;
                        r[4] = T[start + 2];
                        g[4] = T[start + 1];
                        b[4] = T[start];
                        start -= 4;
                        r[3] = T[start + 2];
                        g[3] = T[start + 1];
                        b[3] = T[start];
                        start += t;
                        r[6] = T[start + 2];
                        g[6] = T[start + 1];
                        b[6] = T[start];
                        start += 4;
                        r[7] = T[start + 2];
                        g[7] = T[start + 1];
                        b[7] = T[start];
                        start += 4;
                        r[8] = T[start + 2];
                        g[8] = T[start + 1];
                        b[8] = T[start];
                        for (int l = 0; l < 9; l++)
                        {
                            aver_r += (a[l] * r[l]);
                            aver_g += (a[l] * g[l]);
                            aver_b += (a[l] * b[l]);
                        }
                        // The walk ends at the bottom-right neighbour, so going back one row and
                        // one pixel lands on the centre. In the example above, 32 − 12 − 4 = 16 =
                        // 1·12 + 1·4.
                        start = start - t - 4;
                        // The weighted sums can fall below 0 or rise above 255 (sharpen and emboss
                        // kernels), so they are clamped before the byte cast. The alpha byte at
                        // start + 3 is not written.
                        newbit[start] = (byte)checkRange(aver_b);
                        newbit[start + 1] = (byte)checkRange(aver_g);
                        newbit[start + 2] = (byte)checkRange(aver_r);
                    }
                }
            }
        }

        /// <summary>
        /// Clamps to the byte range, for example −30 becomes 0, 300 becomes 255 and 128.6 stays
        /// 128.6 until the caller's cast truncates it.
        /// </summary>
        private float checkRange(float a)
        {
            if (a > 0)
            {
                a = Math.Min(255, a);
            }
            else
            {
                a = Math.Max(0, a);
            }
            return a;
        }

        /// <summary>
        /// Splits each 32-bit ARGB pixel into four bytes, lowest first. For example, 0xFF336699
        /// becomes 0x99 (blue), 0x66 (green), 0x33 (red), 0xFF (alpha). count must not exceed
        /// ib.Length or bb.Length / 4.
        /// </summary>
        private void int2byte(int[] ib, byte[] bb, int count)
        {
            int a;
            for (int i = 0; i < count; i++)
            {
                a = ib[i];
                bb[i * 4] = (byte)a;
                bb[i * 4 + 1] = (byte)(a >> 8);
                bb[i * 4 + 2] = (byte)(a >> 16);
                bb[i * 4 + 3] = (byte)(a >> 24);
            }
        }

        /// <summary>
        /// The exact inverse of int2byte.
        /// </summary>
        private void byte2int(int[] ib, byte[] bb, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Each byte is widened to int before shifting, so an alpha of 0x80 or more sets
                // the sign bit and gives the same negative int the pixel had before unpacking.
                ib[i] = bb[i * 4] | (bb[i * 4 + 1] << 8) | (bb[i * 4 + 2] << 16) | (bb[i * 4 + 3] << 24);
            }
        }

        /// <summary>
        /// Does not clear App.ModifiedImage; because doneOnce becomes false, the next effect
        /// overwrites it with the captured photo before changing anything.
        /// </summary>
        private void btnReject_Click(object sender, EventArgs e) {

            DisplayedImageElement.Source = App.CapturedImage;

            // You MUST reset the doneOnce value, otherwise confusion may be archieved in later methods
            btnAuto.IsEnabled = true;
            doneOnce = false;
            enableMenu();
            // There is nothing new to accept or reject until another effect finishes, so both
            // buttons are turned off.
            disableBtn();
            textStatus.Text = "Enhance the photo automatically or select your effects";
            
        }
        /// <summary>
        /// Closes the page's help Popup; nothing in this class wires it to an event.
        /// </summary>
        private void close_Click(object sender, RoutedEventArgs e) {
            help.IsOpen = false;
        }
    }
}
