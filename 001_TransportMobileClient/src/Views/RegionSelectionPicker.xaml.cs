/*
 * A reusable grid control shows the currently selected region and passes taps on to a bound
 * command. Each change to SelectedRegion, including a change to null, runs UpdateSelectedRegion,
 * which switches the labels between the region's details and a placeholder. The constructor runs
 * the same update once so the placeholder shows before any binding arrives.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using TransportMobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegionSelectionPicker : Grid
    {
        /// <summary>
        /// Each new value, including null, goes to UpdateSelectedRegion, which keeps the labels in
        /// step with the bound selection.
        /// </summary>
        public static readonly BindableProperty SelectedRegionProperty =
            BindableProperty.Create(
                nameof(SelectedRegion),
                typeof(RegionVM),
                typeof(RegionSelectionPicker),
                null,
                BindingMode.TwoWay,
                propertyChanged: (bindable, _, newValue) =>
                    UpdateSelectedRegion((RegionSelectionPicker)bindable, (RegionVM)newValue));

        public static readonly BindableProperty RegionsProperty =
            BindableProperty.Create(
                nameof(Regions),
                typeof(List<RegionVM>),
                typeof(RegionSelectionPicker),
                null,
                BindingMode.OneWay);

        public static readonly BindableProperty ChooseRegionCommandProperty =
            BindableProperty.Create(
                nameof(ChooseRegionCommand),
                typeof(ICommand),
                typeof(RegionSelectionPicker),
                null,
                BindingMode.TwoWay);

        public RegionSelectionPicker()
        {
            InitializeComponent();

            // The property-changed callback does not run for the default null value, so this call
            // sets up the empty state explicitly.
            UpdateSelectedRegion(this, null);
        }

        private static void UpdateSelectedRegion(
            RegionSelectionPicker picker,
            RegionVM region)
        {
            // With no region the id row is hidden, so any stale RegionId text left from an earlier
            // region stays invisible.
            picker.RegionIdGrid.IsVisible = region is not null;
            
            if (region is not null)
            {
                // For example, a region whose Id is 7 shows the text "7".
                picker.RegionId.Text = region.Id.ToString();
                picker.RegionName.Text = region.Name;
            }
            else
            {
                picker.RegionName.Text = "Выберите регион";
            }
        }

        public RegionVM SelectedRegion
        {
            get => (RegionVM)GetValue(SelectedRegionProperty);
            set => SetValue(SelectedRegionProperty, value);
        }

        public List<RegionVM> Regions
        {
            get => (List<RegionVM>)GetValue(RegionsProperty);
            set => SetValue(RegionsProperty, value);
        }

        public ICommand ChooseRegionCommand
        {
            get => (ICommand)GetValue(ChooseRegionCommandProperty);
            set => SetValue(ChooseRegionCommandProperty, value);
        }

        private void OnTapped(object sender, EventArgs e)
        {
            // With no command bound, a tap does nothing.
            if (ChooseRegionCommand is null)
            {
                return;
            }
            
            // The command gets a null parameter for both CanExecute and Execute, so it must work
            // out the context itself.
            if (ChooseRegionCommand.CanExecute(null))
            {
                ChooseRegionCommand.Execute(null);
            }
        }
    }
}
