/*
 * Opens the phone's text-message editor with the typed message as its body, leaving the recipient
 * for the user to fill in.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace NiftyHelper
{
    public partial class share : PhoneApplicationPage
    {
        public share()
        {
            InitializeComponent();
        }

        private void send_Click(object sender, RoutedEventArgs e)
        {
            SmsComposeTask sms = new SmsComposeTask();
            sms.Body = txtMessage.Text;
            sms.Show();
        }
    }
}
