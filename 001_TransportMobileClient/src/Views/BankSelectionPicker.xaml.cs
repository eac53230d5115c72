/*
 * Shows the name of the selected bank in the BankName label and passes taps on to a bound command.
 * The label changes only through UpdateSelectedBank, which runs once at construction and then on
 * each change of SelectedBank. SelectedBank binds two-way and ChooseBankCommand is called from
 * OnTapped. Banks is a one-way bindable list.
 */
using System.Collections.Generic;
using System.Windows.Input;
using TransportMobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TransportMobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BankSelectionPicker : Grid
    {
        public BankSelectionPicker()
        {
            InitializeComponent();
            // Sets the placeholder text right away, because the propertyChanged callback runs only
            // when SelectedBank changes, and it starts at its default of null.
            UpdateSelectedBank(this, null);
        }

        /// <summary>
        /// Static so the BindableProperty callback can call it with the instance cast from
        /// bindable. A null bank shows the fixed placeholder text instead of a name.
        /// </summary>
        private static void UpdateSelectedBank(BankSelectionPicker picker, BankVM bank)
        {
            picker.BankName.Text = bank != null ? bank.Name : "Не выбран";
        }

        public static readonly BindableProperty SelectedBankProperty
            = BindableProperty.Create(
                propertyName: "SelectedBank",
                returnType: typeof(BankVM),
                declaringType: typeof(BankSelectionPicker),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => UpdateSelectedBank((BankSelectionPicker)bindable, (BankVM)newValue));
        
        public static readonly BindableProperty BanksProperty
            = BindableProperty.Create(
                propertyName: "Banks",
                returnType: typeof(List<BankVM>),
                declaringType: typeof(BankSelectionPicker),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ChooseBankCommandProperty =
            BindableProperty.Create(
                propertyName: "ChooseBankCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(BankSelectionPicker),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        public BankVM SelectedBank
        {
            get => (BankVM)GetValue(SelectedBankProperty);
            set => SetValue(SelectedBankProperty, value);
        }

        public List<BankVM> Banks
        {
            get => (List<BankVM>)GetValue(BanksProperty);
            set => SetValue(BanksProperty, value);
        }

        public ICommand ChooseBankCommand
        {
            get => (ICommand)GetValue(ChooseBankCommandProperty);
            set => SetValue(ChooseBankCommandProperty, value);
        }

        private void OnTapped(object sender, System.EventArgs e)
        {
            // A tap does nothing while no command is bound.
            if (ChooseBankCommand == null) return;
            // The parameter is always null, so the command must get the bank from its own state,
            // such as the two-way SelectedBank.
            if (ChooseBankCommand.CanExecute(null)) ChooseBankCommand.Execute(null);
        }
    }
}
