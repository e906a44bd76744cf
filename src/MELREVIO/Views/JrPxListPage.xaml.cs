/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML.
 */
using Xamarin.Forms;

namespace MELREVIO.Views
{
    public partial class JrPxListPage : ContentPage
    {
        public JrPxListPage()
        {
            // Builds the XAML-defined controls, which exist only after this call.
            InitializeComponent();
        }
    }
}
