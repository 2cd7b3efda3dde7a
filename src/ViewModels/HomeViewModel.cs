/*
 * Drives the home screen. LoadData stores the signed-in model and sets four visibility flags from
 * system settings and the selected billing account. Each command handler pushes a view and then
 * sends the same model to that view's view model through the default messenger. LoadData must run
 * before any command, because every handler passes _loginModel and OpenOrderFuel reads it
 * directly. Ordering fuel first passes a prepaid-balance check and a credit-hold check.
 */
using GalaSoft.MvvmLight.Messaging;
using phoneApp.Models;
using phoneApp.Views;
using Prism.Commands;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace phoneApp.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// The property setters below call InvokePropertyChanged and do not raise this event
        /// directly.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Customer search starts hidden, and only LoadData can turn it on.
        /// </summary>
        bool _customeSearchVisible;
        /// <summary>
        /// These three stay true until LoadData recomputes them.
        /// </summary>
        bool _paymentVisible = true;
        bool _serviceVisible = true;
        bool _orderFuelIsVisible = true;

        LoginModel _loginModel;

        public HomeViewModel()
        {
        }

        /// <summary>
        /// Each getter builds a new DelegateCommand on every read, so a binding gets a fresh
        /// instance each time it reads the property.
        /// </summary>
        public DelegateCommand OpenAccountInfoCommand { get { return new DelegateCommand(OpenAccountInfo); } }
        public DelegateCommand OpenBillingStatusCommand { get { return new DelegateCommand(OpenBillingStatus); } }
        public DelegateCommand OpenDeliveryStatusCommand { get { return new DelegateCommand(OpenDeliveryStatus); } }
        public DelegateCommand OpenServiceStatusCommand { get { return new DelegateCommand(OpenServiceStatus); } }
        public DelegateCommand OpenPaymentCommand { get { return new DelegateCommand(OpenPayment); } }
        public DelegateCommand OpenSettingsCommand { get { return new DelegateCommand(OpenSettings); } }
        public DelegateCommand OpenTransactionHistoryCommand { get { return new DelegateCommand(OpenTransactionHistory); } }
        public DelegateCommand OpenBillingInformationCommand { get { return new DelegateCommand(OpenBillingInformation); } }
        public DelegateCommand OpenOrderFuelCommand { get { return new DelegateCommand(OpenOrderFuel); } }
        public DelegateCommand OpenSearchCommand { get { return new DelegateCommand(OpenSearch); } }
        public DelegateCommand LogoutCommand { get { return new DelegateCommand(Logout); } }

        public bool CustomerSearchVisible {
            get { return _customeSearchVisible; } 
            set {
                _customeSearchVisible = value;
                InvokePropertyChanged("CustomerSearchVisible");
            }
        }
        public bool OrderFuelIsVisible { get { return _orderFuelIsVisible; } set { _orderFuelIsVisible = value; InvokePropertyChanged("OrderFuelIsVisible"); } }
        public bool PaymentVisible { get { return _paymentVisible; } set { _paymentVisible = value; InvokePropertyChanged("PaymentVisible"); } }
        public bool ServiceVisible { get { return _serviceVisible; } set { _serviceVisible = value; InvokePropertyChanged("ServiceVisible"); } }

        void OpenAccountInfo()
        {
            // The push isn't awaited, so the message is sent right after the view is created,
            // while the push may still be running.
            Application.Current.MainPage.Navigation.PushAsync(new AccountInfoView());
            Messenger.Default.Send<LoginModel, AccountInfoViewModel>(_loginModel);
        }

        void OpenBillingStatus()
        {
            Application.Current.MainPage.Navigation.PushAsync(new BillingView());
            Messenger.Default.Send<LoginModel, BillingViewModel>(_loginModel);
        }

        void OpenDeliveryStatus()
        {
            Application.Current.MainPage.Navigation.PushAsync(new DeliveryStatusView());
            Messenger.Default.Send<LoginModel, DeliveryStatusViewModel>(_loginModel);
        }

        void OpenServiceStatus()
        {
            Application.Current.MainPage.Navigation.PushAsync(new ServiceStatusView());
            Messenger.Default.Send<LoginModel, ServiceStatusViewModel>(_loginModel);
        }

        void OpenPayment()
        {
            Application.Current.MainPage.Navigation.PushAsync(new PaymentView());
            Messenger.Default.Send<LoginModel, PaymentViewModel>(_loginModel);
        }

        void OpenSettings()
        {
            Application.Current.MainPage.Navigation.PushAsync(new SettingsView());
            Messenger.Default.Send<LoginModel, SettingsViewModel>(_loginModel);
        }

        void OpenTransactionHistory()
        {
            Application.Current.MainPage.Navigation.PushAsync(new TransactionHistoryView());
            Messenger.Default.Send<LoginModel, TransactionHistoryViewModel>(_loginModel);
        }

        void OpenBillingInformation()
        {
            Application.Current.MainPage.Navigation.PushAsync(new BillingInformationView());
            Messenger.Default.Send<LoginModel, BillingInformationViewModel>(_loginModel);
        }

        /// <summary>
        /// Declared async void so it fits DelegateCommand's Action; anything thrown here isn't
        /// returned to the caller.
        /// </summary>
        async void OpenOrderFuel()
        {
            if (ForcePaymentPopup())
            {
                // The accept button is labelled "Cancel", so choosing "Make Payment" returns
                // false. The balance is formatted as currency with "C" in the current culture.
                var action = await Application.Current.MainPage.DisplayAlert("Make Payment", "We require your balance to be paid before placing a fuel order. Please click 'Make Payment' to pay your balance of " + _loginModel.CustBillingQuickLookupList[_loginModel.Index].Balance.ToString("C") + " below.", "Cancel", "Make Payment");

                if (!action)
                {
                    // Clears the busy flag before leaving for the payment screen.
                    IsBusy = false;
                    Application.Current.MainPage.Navigation.PushAsync(new PaymentView());
                    Messenger.Default.Send<LoginModel, PaymentViewModel>(_loginModel);
                }
            }
            else
            {
                // Checked only when no prepaid payment is forced; an account on fuel credit hold
                // gets a notice and no navigation.
                if (_loginModel.CustBillingQuickLookupList[_loginModel.Index].IsCreditHoldFuel)
                {
                    await Application.Current.MainPage.DisplayAlert("", "We are unable to process your request at this time. Please contact us for further details.", "OK");
                }
                else
                {
                    // Unlike the other handlers, this push is awaited before the model is sent.
                    await Application.Current.MainPage.Navigation.PushAsync(new OrderFuelView());
                    Messenger.Default.Send<LoginModel, OrderFuelViewModel>(_loginModel);
                }
            }
        }

        void OpenSearch()
        {
            Application.Current.MainPage.Navigation.PushAsync(new CustomerSearchView());
            Messenger.Default.Send<LoginModel, CustomerSearchViewModel>(_loginModel);
        }

        void Logout()
        {
            // Tells HomeView to pop its stack before the login view is pushed.
            Messenger.Default.Send<string, HomeView>("PopAll");
            Application.Current.MainPage.Navigation.PushAsync(new LoginView());
        }

        /// <summary>
        /// Index selects which entry of CustBillingQuickLookupList is the current account for every
        /// check here and in ForcePaymentPopup.
        /// </summary>
        public async Task LoadData(LoginModel _model)
        {
            _loginModel = _model;

            // Uses the non-short-circuit &, so both sides are evaluated. With the setting "1" and
            // payment method 2, payment shows. With method 1, or any other setting value, it
            // hides.
            if (_loginModel.GetSystemSettingsValue(_loginModel.SystemSettings, (int)SettingIndex.ManualPaymentByProcessingCenterMode) == "1" & _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDzAcceptedPaymentMethod != 1)
            {
                PaymentVisible = true;
            }
            else
            {
                PaymentVisible = false;
            }

            // Only the exact string "0" hides service; every other value shows it.
            if (_loginModel.GetSystemSettingsValue(_loginModel.SystemSettings, (int)SettingIndex.ServSchedulingOverride) == "0")
            {
                ServiceVisible = false;
            }
            else
            {
                ServiceVisible = true;
            }

            // The mode "1" hides order fuel for accounts whose accepted payment method isn't 1.
            // For example, mode "1" with method 3 hides it, and mode "1" with method 1 shows it.
            if (_loginModel.GetSystemSettingsValue(_loginModel.SystemSettings, (int)SettingIndex.OrderFuelMobileViewingMode) == "1" & _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDzAcceptedPaymentMethod != 1)
            {
                OrderFuelIsVisible = false;
            }
            else
            {
                OrderFuelIsVisible = true;
            }

            // This must stay after the block above. It can only hide order fuel, so a visible
            // result from above is overridden for the PastDue credit rule.
            if (_loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDzCreditRule == (int)CreditRules.PastDue
                && _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDzAcceptedPaymentMethod != 1)
            {
                // Hides the option for past-due accounts whose payment method isn't 1, even if the
                // block above made it visible.
                OrderFuelIsVisible = false;
            }

            // Reads only the first user in LoginUserList. The flag is set to true here and never
            // reset, so it stays on if LoadData runs again for a user without admin rights.
            if (_loginModel.LoginUserList[0].AdminRights > 0)
            {
                CustomerSearchVisible = true;
            }

        }

        /// <summary>
        /// Returns true for the PrePaid credit rule when the balance is above the MinimumPrepayBalance
        /// setting. For example, a balance of 150 against a minimum of 100 forces the popup, and a
        /// balance of exactly 100 does not. decimal.Parse throws if that setting is not a number.
        /// </summary>
        private bool ForcePaymentPopup()
        {
            // The comparison is strict, and the setting is parsed again on every call.
            if (_loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDzCreditRule == (int)CreditRules.PrePaid && _loginModel.CustBillingQuickLookupList[_loginModel.Index].Balance > decimal.Parse(_loginModel.GetSystemSettingsValue(_loginModel.SystemSettings, (int)SettingIndex.MinimumPrepayBalance)))
            {
                return true;
            }
            return false;
        }
    }
}
