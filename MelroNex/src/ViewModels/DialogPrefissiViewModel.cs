/*
 * Backs a Prism dialog listing phone prefixes, read once in the constructor from an embedded JSON
 * resource. Filtra rebuilds the shown list from the full copy on each search. Scegli closes the
 * dialog with the tapped prefix's value. CloseCommand closes it with empty parameters, so the
 * caller finds no "PrefissoScelto".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MelroNex.Models;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The list of countries' phone prefixes: the one tapped goes back as "PrefissoScelto".
    /// </summary>
    public class DialogPrefissiViewModel : BindableBase, IDialogAware
    {
        /// <summary>
        /// The full list, kept apart so each search filters every prefix and not the last result.
        /// </summary>
        private readonly List<Prefisso> _tuttiIPrefissi;

        public event Action<IDialogParameters> RequestClose;

        public DelegateCommand FiltroCommand => new DelegateCommand(Filtra);

        public DelegateCommand<Prefisso> SelectItemCommand => new DelegateCommand<Prefisso>(Scegli);

        public DelegateCommand CloseCommand => new DelegateCommand(() => RequestClose?.Invoke(new DialogParameters()));

        public bool IsVisibleSearchBarForiOS => Device.RuntimePlatform == Device.iOS;

        private ObservableCollection<Prefisso> _listaPrefissi;

        public ObservableCollection<Prefisso> ListaPrefissi
        {
            get { return _listaPrefissi; }
            set { SetProperty(ref _listaPrefissi, value); }
        }

        private string _testoRicerca;

        public string TestoRicerca
        {
            get { return _testoRicerca; }
            set { SetProperty(ref _testoRicerca, value); }
        }

        public DialogPrefissiViewModel()
        {
            // If the resource is missing, the stream is null and the StreamReader constructor
            // throws, so the dialog cannot be built.
            using (var stream = GetType().Assembly.GetManifestResourceStream("MelroNex.Resources.prefissi.json"))
            using (var reader = new StreamReader(stream))
            {
                _tuttiIPrefissi = JsonConvert.DeserializeObject<List<Prefisso>>(reader.ReadToEnd());
            }
            ListaPrefissi = new ObservableCollection<Prefisso>(_tuttiIPrefissi);
        }

        private void Filtra()
        {
            // Null search text counts as empty, and an empty string is found in every name, so
            // clearing the box brings back the whole list.
            string testo = (TestoRicerca ?? "").Trim();
            // A country name matches anywhere and ignoring case, so "ital" finds a name containing
            // "Italia". The prefix value is matched with a case-sensitive Contains.
            ListaPrefissi = new ObservableCollection<Prefisso>(_tuttiIPrefissi.Where(p =>
                p.Nazione.IndexOf(testo, StringComparison.OrdinalIgnoreCase) >= 0 || p.Valore.Contains(testo)));
        }

        private void Scegli(Prefisso prefisso)
        {
            // Only the prefix's Valore goes back, not the Prefisso object.
            RequestClose?.Invoke(new DialogParameters { { "PrefissoScelto", prefisso.Valore } });
        }

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
        }
    }
}
