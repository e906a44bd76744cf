using Xamarin.Forms;

namespace Cyrotor.Views
{
    /// <summary>
    /// Base of pages shown modally.
    /// </summary>
    public class ModalPage : ContentPage
    {
    }
}
