// Replacement of Prism, written from how this app calls it: alerts shown on the page the user sees.
using System.Threading.Tasks;
using Prism.Unity;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);

        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    internal class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return PrismApplication._current.TopPage().DisplayAlert(title, message, cancelButton);
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return PrismApplication._current.TopPage().DisplayAlert(title, message, acceptButton, cancelButton);
        }
    }
}
