// Stand-in for Prism.Services.IPageDialogService (Prism.Forms), written for MelroNex: alerts go
// to Xamarin.Forms' own DisplayAlert of the page on top.
using System;
using System.Threading.Tasks;
using Prism.Common;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);

        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);

        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);

        Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "");
    }

    /// <summary>
    /// Prism itself shows these on the application's MainPage. This stub shows them on the page
    /// PageUtilities.CurrentPage returns, and throws InvalidOperationException when there is none.
    /// </summary>
    public class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return TopPage().DisplayAlert(title, message, cancelButton);
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return TopPage().DisplayAlert(title, message, acceptButton, cancelButton);
        }

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
        {
            return TopPage().DisplayActionSheet(title, cancelButton, destroyButton, otherButtons);
        }

        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
        {
            return TopPage().DisplayPromptAsync(title, message, accept, cancel, placeholder, maxLength, keyboard, initialValue);
        }

        private static Page TopPage()
        {
            return PageUtilities.CurrentPage() ?? throw new InvalidOperationException("There is no page to show the dialog on.");
        }
    }
}
