using Microsoft.Phone.Controls;

namespace ColorPhoto {
    public partial class Help : PhoneApplicationPage{
        public Help(){
            InitializeComponent();
            helpText.Text = App.helpString;
        }
    }
}
