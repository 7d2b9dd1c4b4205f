using System;
using System.Windows;
using System.Windows.Controls;

namespace NiftyHelper
{
    public partial class GetUserName : UserControl
    {
        public string UserName { get; set; }

        /// <summary>
        /// Raised with the typed name on OK, once the pop-up has hidden itself.
        /// </summary>
        public event Action<string> OnNameChanged;

        public GetUserName()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            UserName = txtName.Text;
            this.Visibility = Visibility.Collapsed;
            this.OnNameChanged(UserName);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }
    }
}
