/*
 * A page with no code beyond loading its XAML.
 */
using Microsoft.Phone.Controls;

namespace NiftyHelper
{
    public partial class help : PhoneApplicationPage
    {
        public help()
        {
            InitializeComponent();
        }
    }
}
