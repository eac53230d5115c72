/*
 * Dialog view model that lists regions and returns the chosen one. Picking a region closes the
 * dialog at once through Close. Close raises RequestClose with the current SelectedRegion under
 * Params.SelectedRegion, so closing without a pick returns null. The caller supplies the regions
 * and the CanCancel flag under the keys in Params.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace TransportMobileClient.ViewModels
{
    public class RegionVM
    {
        public int Id { get; }
        public string Name { get; }
        /// <summary>
        /// Shows the id and the name, for example "5 - North" for id 5.
        /// </summary>
        public string DisplayText => $"{Id} - {Name}";

        public RegionVM(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }

    public class RegionSelectionDialogVM : BindableBase, IDialogAware
    {
        public bool CanCloseDialog()
        {
            return true;
        }
        
        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            Regions = parameters.GetValue<List<RegionVM>>(Params.Regions);
            CanCancel = parameters.GetValue<bool>(Params.CanCancel);
            // The list gets 60 per row plus 10, with at least one row and a cap of 500. For
            // example, 3 regions give 190, 9 give 550 and are capped to 500, and an empty or null
            // list gives 70.
            var regionCount = Regions == null || Regions.Count == 0 ? 1 : Regions.Count;
            var height = 10 + 60 * regionCount;
            ListHeight = height > 500 ? 500 : height;
        }

        /// <summary>
        /// Raised by Close, and the Prism dialog service handles it to close the dialog with the
        /// given parameters.
        /// </summary>
        public event Action<IDialogParameters> RequestClose;

        public ICommand CloseCmd => new DelegateCommand(Close);

        private void Close()
        {
            RequestClose?.Invoke(new DialogParameters { { Params.SelectedRegion, SelectedRegion} });
        }
        
        private int _listHeight;

        public int ListHeight
        {
            get { return _listHeight; }
            private set  { SetProperty(ref _listHeight, value); }
        }

        private List<RegionVM> _regions;

        public List<RegionVM> Regions
        {
            get { return _regions; }
            private set { SetProperty(ref _regions, value); }
        }

        private RegionVM _selectedRegion;

        public RegionVM SelectedRegion
        {
            get { return _selectedRegion; }
            // SetProperty calls the callback only when the value actually changes, so choosing the
            // same region again does not close the dialog.
            set { SetProperty(ref _selectedRegion, value, OnSelectedRegionChanged); }
        }

        private bool _canCancel;

        public bool CanCancel
        {
            get { return _canCancel; }
            set { SetProperty(ref _canCancel, value); }
        }
        
        private void OnSelectedRegionChanged()
        {
            Close();
        }

        /// <summary>
        /// Keys shared by the caller and this dialog for passing parameters in and out.
        /// </summary>
        public static class Params
        {
            public const string Regions = nameof(Regions);
            public const string CanCancel = nameof(CanCancel);
            public const string SelectedRegion = nameof(SelectedRegion);
        }
    }
}
