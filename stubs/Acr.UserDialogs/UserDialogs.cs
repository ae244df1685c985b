// Stands in for Acr.UserDialogs' IUserDialogs / UserDialogs.Instance: every dialog is handed on to Xamarin.Forms' own
// DisplayAlert / DisplayActionSheet / DisplayPromptAsync on Application.Current.MainPage (the text screen answers them);
// the loading indicator only keeps its state.
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);
        IDisposable Toast(string message, TimeSpan? dismissTimer = null);
        IDisposable Toast(ToastConfig config);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();
    }

    public class UserDialogsImpl : IUserDialogs
    {
        /// <summary>True between ShowLoading and HideLoading.</summary>
        public bool IsLoading { get; private set; }

        /// <summary>The title of the loading indicator shown last.</summary>
        public string LoadingTitle { get; private set; }

        private static Page CurrentPage => Application.Current?.MainPage
            ?? throw new InvalidOperationException("No Application.Current.MainPage to show the dialog on.");

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            _ = AlertAsync(message, title, okText);
            // Disposing this returned object does nothing, whereas in the library disposing the
            // alert's handle dismisses the dialog.
            return new Nothing();
        }

        /// <summary>
        /// Every cancelToken in this class is ignored, whereas the library closes the dialog when
        /// the token is cancelled.
        /// </summary>
        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
            => CurrentPage.DisplayAlert(title, message, okText ?? "OK");

        public Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
            => AlertAsync(config.Message, config.Title, config.OkText, cancelToken);

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
            => CurrentPage.DisplayAlert(title, message, okText ?? "OK", cancelText ?? "Cancel");

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
            => ConfirmAsync(config.Message, config.Title, config.OkText, config.CancelText, cancelToken);

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
            => CurrentPage.DisplayActionSheet(title, cancel, destructive, buttons);

        public async Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            string text = await CurrentPage.DisplayPromptAsync(
                config.Title,
                config.Message,
                config.OkText ?? "OK",
                config.IsCancellable ? config.CancelText ?? "Cancel" : null,
                config.Placeholder,
                config.MaxLength ?? -1,
                KeyboardFor(config.InputType),
                config.Text ?? "");
            var result = new PromptResult(text != null, text ?? "");
            config.OnAction?.Invoke(result);
            return result;
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null)
            => PromptAsync(new PromptConfig
            {
                Message = message,
                Title = title,
                OkText = okText ?? "OK",
                CancelText = cancelText ?? "Cancel",
                Placeholder = placeholder,
                InputType = inputType
            }, cancelToken);

        public IDisposable Toast(string message, TimeSpan? dismissTimer = null)
            => Toast(new ToastConfig(message) { Duration = dismissTimer ?? TimeSpan.FromSeconds(2.5) });

        /// <summary>A toast is shown as an alert with a single OK; nothing waits for it.</summary>
        public IDisposable Toast(ToastConfig config)
        {
            // Duration, colours and position are ignored and the alert stays until tapped, unlike
            // the library's toast, which hides itself after its Duration.
            _ = CurrentPage.DisplayAlert(null, config.Message, "OK");
            return new Nothing();
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            LoadingTitle = title;
            IsLoading = true;
        }

        public void HideLoading()
        {
            IsLoading = false;
        }

        private static Keyboard KeyboardFor(InputType inputType)
        {
            switch (inputType)
            {
                case InputType.EmailAddress: return Keyboard.Email;
                case InputType.Phone: return Keyboard.Telephone;
                case InputType.Url: return Keyboard.Url;
                case InputType.Number:
                case InputType.DecimalNumber:
                case InputType.NumericPassword: return Keyboard.Numeric;
                case InputType.Name: return Keyboard.Text;
                // Password input is not hidden here, as DisplayPromptAsync has no masking, while
                // the library masks Password and NumericPassword text.
                default: return Keyboard.Default;
            }
        }

        private sealed class Nothing : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
