// Stand-in for Prism.Services.Dialogs (Prism.Forms), written for MelroNex: a dialog is its
// registered view shown as a modal page, closed by its view model's RequestClose.
using System;
using System.Collections.Generic;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Services.Dialogs
{
    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public interface IDialogAware
    {
        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);

        event Action<IDialogParameters> RequestClose;
    }

    public interface IDialogParameters
    {
        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    public class DialogParameters : ParametersBase, IDialogParameters
    {
    }

    public interface IDialogResult
    {
        Exception Exception { get; }

        IDialogParameters Parameters { get; }
    }

    public class DialogResult : IDialogResult
    {
        public Exception Exception { get; set; }

        public IDialogParameters Parameters { get; set; }
    }

    public class DialogService : IDialogService
    {
        private readonly IContainerExtension _container;

        public DialogService(IContainerExtension container)
        {
            _container = container;
        }

        /// <summary>
        /// Shows the dialog registered under the name as a modal page (a ContentPage around it
        /// unless it is a page). The callback gets what the view model passes to RequestClose,
        /// or empty parameters if the page was closed otherwise (back); an error at opening
        /// reaches the callback as the result's Exception.
        /// </summary>
        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            try
            {
                // The name is looked up exactly as given. Prism itself first splits off any
                // parameters written after a question mark in the name and adds them to the
                // dialog's parameters.
                if (!_container.IsRegistered(typeof(object), name))
                {
                    throw new KeyNotFoundException($"No dialog is registered under the name '{name}'.");
                }

                var view = _container.Resolve(typeof(object), name) as BindableObject
                    ?? throw new InvalidOperationException($"The dialog '{name}' is not a view.");
                if (view.BindingContext == null)
                {
                    ViewModelLocator.Autowire(view);
                }

                var dialogAware = view.BindingContext as IDialogAware
                    ?? throw new InvalidOperationException($"The view model of the dialog '{name}' is not an IDialogAware.");
                // Prism itself lays the dialog view over the current page as a popup. This stub
                // pushes it as a modal page instead, so the dialog is followed through the
                // application's ModalPopping and ModalPopped events.
                var page = view as Page ?? new ContentPage { Content = (View)view };
                var app = Application.Current;
                var navigation = app?.MainPage?.Navigation ?? throw new InvalidOperationException("There is no page to show the dialog over.");
                var closing = false;
                Action<IDialogParameters> onRequestClose = null;
                EventHandler<ModalPoppingEventArgs> onPopping = null;
                EventHandler<ModalPoppedEventArgs> onPopped = null;

                void Unhook()
                {
                    dialogAware.RequestClose -= onRequestClose;
                    app.ModalPopping -= onPopping;
                    app.ModalPopped -= onPopped;
                }

                void Closed(IDialogParameters result)
                {
                    Unhook();
                    dialogAware.OnDialogClosed();
                    callback?.Invoke(new DialogResult { Parameters = result ?? new DialogParameters() });
                }

                onRequestClose = async result =>
                {
                    if (closing || !dialogAware.CanCloseDialog())
                    {
                        return;
                    }

                    closing = true;
                    if (PageUtilities.IsTopModal(page))
                    {
                        await app.MainPage.Navigation.PopModalAsync();
                    }

                    Closed(result);
                };
                onPopping = (sender, e) =>
                {
                    if (!closing && e.Modal == page && !dialogAware.CanCloseDialog())
                    {
                        e.Cancel = true;
                    }
                };
                onPopped = (sender, e) =>
                {
                    if (!closing && e.Modal == page)
                    {
                        closing = true;
                        Closed(null);
                    }
                };

                dialogAware.RequestClose += onRequestClose;
                app.ModalPopping += onPopping;
                app.ModalPopped += onPopped;
                dialogAware.OnDialogOpened(parameters ?? new DialogParameters());

                var push = navigation.PushModalAsync(page);
                if (push.IsFaulted)
                {
                    Unhook();
                    throw push.Exception.InnerException;
                }
            }
            catch (Exception ex)
            {
                callback?.Invoke(new DialogResult { Exception = ex, Parameters = new DialogParameters() });
            }
        }
    }
}
