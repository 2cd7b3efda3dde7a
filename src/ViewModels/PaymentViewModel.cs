/*
 * Runs the payment screen. After Register subscribes it to the messenger, a LoginModel message
 * fills the customer's billing summary, the address fields and the lists of saved cards and bank
 * accounts. Later int and string messages select saved rows, check for duplicates, open the policy
 * view or unsubscribe. Three mode buttons (saved, new card, bank) keep their state in their
 * colours, with LightGreen meaning chosen, and the ChooseExisting, ChooseNew and ChooseBank
 * toggles switch each other off. CheckInvalidInformation gates sending, but it flags fields only
 * after ConfirmPaymentAsync has set hasAttemptedSubmission; ConfirmPaymentAsync then turns the
 * chosen mode into a string dictionary for SendPayment and handles the fee, success, error,
 * decline and verification replies. The ccIndex and _index fields are shared positions into the
 * vault list and the customer list, so the LoginModel message has to arrive before any other
 * action uses them.
 */
using GalaSoft.MvvmLight.Messaging;
using phoneApp.Business_Entities;
using phoneApp.Services;
using phoneApp.Views;
using phoneApp.ListviewTemplates;
using phoneApp.Models;
using phoneApp.StaticProperties;
using phoneApp.ViewModels.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using XamForms.Controls;
using Prism.Commands;
using Microsoft.AppCenter.Crashes;
namespace phoneApp.ViewModels
{
    /// <summary>
    /// Relies on members it does not declare, such as IsBusy, ActivityColor, InvokePropertyChanged,
    /// UpdateSystemMessage, CheckValidEmail and CheckCardExpired. Most properties below only store
    /// a value and raise a change notice so that bound controls redraw; the comments point out the
    /// setters that do more.
    /// </summary>
    public class PaymentViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays false until ConfirmPaymentAsync runs for the first time. While it is false,
        /// CheckInvalidInformation returns true at once, so no field is flagged while the user is
        /// still filling the form. Nothing in this class sets it back to false.
        /// </summary>
        private bool hasAttemptedSubmission;
        bool _emailSwitch;
        bool _emailSwitchVisible;
        bool _ccMethodSwitch;
        bool _bankMethodSwitch;
        string _budgetAmountDue;
        string _nonBudgetAmountdue;
        bool _agingVisible;
        bool _budgetVisbile;
        /// <summary>
        /// Makes the LoginModel handler do its setup only for the first message it receives. Any
        /// later LoginModel message to the same instance is ignored, so showing a different
        /// customer needs a new view model.
        /// </summary>
        bool loaded = false;
        bool _creditCardCompanyVisible;
        bool _accountInfoVisible;
        string _paymentNotes = "";
        bool _creditCardButtonVisible = true;
        bool _bankButtonVisible = true;
        /// <summary>
        /// ChooseNew replaces this heading with "Billing Information:" and ChooseBank puts this
        /// text back, so the one address block serves both entry forms.
        /// </summary>
        string _accountInfoText = "Account Info As It Appears On Check:";
        /// <summary>
        /// These three start visible; the LoginModel handler then sets them from the saved-method
        /// lists it builds and from the system settings.
        /// </summary>
        bool _existingCCVisible = true;
        bool _existingBankVisible = true;
        bool _noPaymentVisible = true;
        /// <summary>
        /// Holds the chosen CustCCItemTemplate row itself, as set by SetCCBank or the duplicate
        /// prompt, or null when nothing is picked. CardEnding and ReceiveMessage(int) test which of
        /// the two selections is non-null, and they test the bank selection first.
        /// </summary>
        object _custCCListSelectedIndex;
        object _custBankListSelectedIndex;
        /// <summary>
        /// Display rows built from the vault when the customer loads. Each row's Index is its
        /// position in its own list, and its PIDCustomerCreditCard links it back to a vault entry.
        /// </summary>
        List<CustCCItemTemplate> _custCCList = new List<CustCCItemTemplate>();
        List<CustCCItemTemplate> _custBankAccountList = new List<CustCCItemTemplate>();
        /// <summary>
        /// Counts the pages moved by Continue, starting at 0, so the first Continue sends 1 to the
        /// view.
        /// </summary>
        int currentPage = 0;
        /// <summary>
        /// Set to 50 per row of the card list and the bank list, so each list control can be sized
        /// to its rows.
        /// </summary>
        double _heightRequest;
        double _heightRequest2;
        bool _confirmedSwitchEnabled;
        bool _payAmountVisible;
        bool _creditCardTypeVisible;
        bool _creditCardNumberVisible;
        bool _errorMessageVisible;
        bool _errorMessagesVisible;
        bool _expirationMonthVisible;
        bool _expirationYearVisible;
        bool _bankAccountTypeVisible;
        bool _routingNumberVisible;
        bool _bankAccountNumberVisible;
        bool _bankNameVisible;
        bool _bankAccountFirstNameVisible;
        bool _bankAccountLastNameVisible;
        bool _bankAccountStreetNumberVisible;
        bool _bankAccountStreetVisible;
        bool _bankAccountCityVisible;
        bool _bankAccountStateVisible;
        bool _bankAccountZipCodeVisible;
        /// <summary>
        /// Backs ConfirmPaymentEnabled, which becomes true only when both confirmation switches are
        /// on. A mode change, or a card number that is not exactly 16 characters long, clears it.
        /// </summary>
        bool _confirmPaymentEnabled;
        bool _confirmedSwitch;
        bool _policySwitch;
        List<string> _entryErrors = new List<string>();
        /// <summary>
        /// A value of -1 means no card type is picked; any other value is a position in CCCompanies
        /// that is matched by name against _model.CreditCardCompanies.
        /// </summary>
        int _pickerCardType = -1;
        string _invalidFields = "";
        string _emailReceipt = "";
        string _paymentCardConfirmText = "";
        string _paymentTotalConfirmText = "";
        List<string> _ccComapnies = new List<string>();
        /// <summary>
        /// Map two-letter codes to picker positions. Address lookups read them from code to
        /// position, and ConfirmPaymentAsync reads them back from position to code.
        /// </summary>
        Dictionary<string, int> _provinceDictionary = new Dictionary<string, int>();
        Dictionary<string, int> _stateDictionary = new Dictionary<string, int>();
        int _provinceIndex;
        int _stateIndex;
        /// <summary>
        /// A value of -1 means no bank account type is chosen; validation flags any negative value.
        /// </summary>
        int _bankAccountType = -1;
        string _bankFirstName = "";
        string _bankLastName = "";
        string _bankStreetNumber = "";
        string _bankStreet = "";
        string _bankStreet2 = "";
        string _bankCity = "";
        string _bankZipCode = "";
        bool _bankAccountVisible;
        bool _creditCardInfoVisible = true;
        bool _newCreditcardIsVisible;
        string _creditCardNumber = "";
        string _routingNumber = "";
        string _bankName = "";
        string _bankAccountNumber = "";
        string _expirationMonth = "";
        string _expirationYear = "";
        int _pickerIndex = -1;
        string _expiresOn = "";
        /// <summary>
        /// LightGray means the full amount is paid and the amount entry stays locked; LightGreen
        /// means the user types an amount. PayFullAmount switches between the two, and the colour
        /// is the only record of which state is active.
        /// </summary>
        Color _fullAmountColor = Color.LightGray;
        /// <summary>
        /// Stored as text. Validation parses it with double.TryParse and ConfirmPaymentAsync with
        /// decimal.Parse, so "0.00" and any text that cannot be parsed both count as zero in
        /// validation.
        /// </summary>
        string _payAmount = "0.00";
        bool _payAmountEnabled;
        bool _existingCreditCardVisbile;
        string _cardEnding = "";
        LoginModel _loginModel;
        PaymentModel _model;
        /// <summary>
        /// Position in _model.CustCreditCardVault of the chosen saved method, or -1 when none is
        /// chosen. ConfirmPaymentAsync uses it for the vault lookups of isCC, payT, ccNum, vaultID
        /// and isDebit. The list-building loop in the LoginModel handler declares a local with the
        /// same name, and that local does not change this field.
        /// </summary>
        int ccIndex = -1;
        /// <summary>
        /// Position of the current customer in LoginModel.CustBillingQuickLookupList, copied from
        /// LoginModel.Index when the customer loads; every customer lookup after that uses it.
        /// </summary>
        int _index = -1;
        string _accountNumber = "";
        string _name = "";
        string _address = "";
        string _location = "";
        string _message = "";
        string _balance = "";
        string _discount = "";
        string _discountTotal = "";
        bool _hasDiscount;
        bool _paymentVisible;
        bool _isPickerVisible;
        bool _emailVisible;
        bool _creditCardTypeNumberVisible;
        Color _balanceColor = Color.LightGreen;
        string _currentBalance = "";
        string _thirtyDay = "";
        string _sixtyDay = "";
        string _ninetyDay = "";
        string _oneTwentyDay = "";
        string _balanceMessage = "";
        /// <summary>
        /// Colour of an unchosen mode button. The mode methods and checks compare ExistingColor,
        /// NewColor and BankColor against LightGreen to learn which mode is active.
        /// </summary>
        Color defaultColor = SystemColors.MakePaymentColor;
        Color _existingColor = SystemColors.MakePaymentColor;
        Color _newColor = SystemColors.MakePaymentColor;
        Color _bankColor = SystemColors.MakePaymentColor;
        bool _provinceListVisible;
        bool _stateListVisible;
        /// <summary>
        /// Only the numeric values of this enum matter: the unit setting is compared with Gallons,
        /// which is 0, to choose between the state list and the province list.
        /// </summary>
        private enum UnitOfMeasurement
        {
            Gallons,
            Liters
        }
        int _unitOfMeasurement;
        /// <summary>
        /// Builds the PaymentModel with this instance and resets the three mode colours. It fills
        /// both code dictionaries here, before any message can arrive, because the LoginModel
        /// handler and the mode toggles look up the customer's state code in them.
        /// </summary>
        public PaymentViewModel()
        {
            IsBusy = true;
            ActivityColor = Color.Red;
            _model = new PaymentModel(this);
            ExistingColor = defaultColor;
            NewColor = defaultColor;
            BankColor = defaultColor;
            // Starts the payment-type summary at None; the CardEnding and CreditCardNumber setters
            // and the mode toggles rewrite it later.
            PaymentCardConfirmText = "Payment Type: \nNone";
            _model.GetCreditCardCompanies();
            PopulateProvinceDictionary();
            PopulateStateDictionary();
            ActivityColor = Color.LightGreen;
            IsBusy = false;
        }
        /// <summary>
        /// Each read of a command property below builds a new DelegateCommand that only calls the
        /// matching method; none of them has a can-execute check, so the methods themselves decide
        /// what a press does.
        /// </summary>
        public DelegateCommand ChooseExistingCommand
        {
            get
            {
                return new DelegateCommand(
                    () => ChooseExisting()
                 );
            }
        }

        public DelegateCommand ChooseNewCommand
        {
            get
            {
                return new DelegateCommand(
                    () => ChooseNew()
                 );
            }
        }

        public DelegateCommand ChooseBankCommand
        {
            get
            {
                return new DelegateCommand(
                    () => ChooseBank()
                 );
            }
        }

        public DelegateCommand PayFullAmountCommand
        {
            get
            {
                return new DelegateCommand(
                    () => PayFullAmount()
                 );
            }
        }

        public DelegateCommand ConfirmPaymentCommand
        {
            get
            {
                return new DelegateCommand(
                    () => ConfirmPayment()
                 );
            }
        }

        public DelegateCommand ContinueCommand
        {
            get
            {
                return new DelegateCommand(
                    () => Continue()
                 );
            }
        }
        /// <summary>
        /// Set true only when ConfirmPaymentAsync finds invalid input. ErrorMessageVisible, further
        /// down, is the separate flag that CheckInvalidInformation clears and raises on each run.
        /// </summary>
        public bool ErrorMessagesVisible
        {
            get { return _errorMessagesVisible; }
            set { _errorMessagesVisible = value; InvokePropertyChanged(); }
        }
        public bool ProvinceListVisible
        {
            get { return _provinceListVisible; }
            set { _provinceListVisible = value; InvokePropertyChanged(); }
        }
        public bool StateListVisible
        {
            get { return _stateListVisible; }
            set { _stateListVisible = value; InvokePropertyChanged(); }
        }
        public string Discount
        {
            get { return _discount; }
            set { _discount = value; InvokePropertyChanged(); }
        }
        public string DiscountTotal
        {
            get { return _discountTotal; }
            set { _discountTotal = value; InvokePropertyChanged(); }
        }
        public bool HasDiscount
        {
            get { return _hasDiscount; }
            set { _hasDiscount = value; InvokePropertyChanged(); }
        }
        /// <summary>
        /// Raised when the first digits of a new card number do not match the picked card type.
        /// </summary>
        public bool CreditCardTypeNumberVisible
        {
            get { return _creditCardTypeNumberVisible; }
            set { _creditCardTypeNumberVisible = value; InvokePropertyChanged(); }
        }
        /// <summary>
        /// Turning the receipt switch on or off runs validation again, because the email check
        /// depends on the switch. Before the first submit attempt this just sets
        /// ConfirmedSwitchEnabled to true.
        /// </summary>
        public bool EmailSwitch
        {
            get { return _emailSwitch; }
            set 
            {
                _emailSwitch = value;
                InvokePropertyChanged();
                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
        }
        public bool EmailSwitchVisible
        {
            get { return _emailSwitchVisible; }
            set { _emailSwitchVisible = value; InvokePropertyChanged(); }
        }
        /// <summary>
        /// CCMethodSwitch is sent as isDefault in new-card mode, and BankMethodSwitch in bank mode.
        /// </summary>
        public bool CCMethodSwitch
        {
            get { return _ccMethodSwitch; }
            set { _ccMethodSwitch = value; InvokePropertyChanged(); }
        }
        public bool BankMethodSwitch
        {
            get { return _bankMethodSwitch; }
            set { _bankMethodSwitch = value; InvokePropertyChanged(); }
        }
        public bool AgingVisible
        {
            get { return _agingVisible; }
            set { _agingVisible = value; InvokePropertyChanged(); }
        }
        /// <summary>
        /// Budget accounts show the budget panel and hide the aging panel; other accounts do the
        /// reverse.
        /// </summary>
        public bool BudgetVisible
        {
            get { return _budgetVisbile; }
            set { _budgetVisbile = value; InvokePropertyChanged(); }
        }
        public string BudgetAmountDue
        {
            get { return _budgetAmountDue; }
            set { _budgetAmountDue = value; InvokePropertyChanged(); }
        }
        public string NonBudgetAmountDue
        {
            get { return _nonBudgetAmountdue; }
            set { _nonBudgetAmountdue = value; InvokePropertyChanged(); }
        }
        public bool CreditCardCompanyVisible
        {
            get { return _creditCardCompanyVisible; }
            set { _creditCardCompanyVisible = value; InvokePropertyChanged(nameof(CreditCardCompanyVisible)); }
        }
        public bool EmailVisible
        {
            get { return _emailVisible; }
            set { _emailVisible = value; InvokePropertyChanged(); }
        }
        public string PaymentNotes
        {
            get { return _paymentNotes; }
            set
            {
                _paymentNotes = value;
                InvokePropertyChanged(nameof(PaymentNotes));
            }
        }
        public bool CreditCardButtonVisible
        {
            get { return _creditCardButtonVisible; }
            set
            {
                _creditCardButtonVisible = value;
                InvokePropertyChanged(nameof(CreditCardButtonVisible));
            }
        }
        public bool BankButtonVisible
        {
            get { return _bankButtonVisible; }
            set
            {
                _bankButtonVisible = value;
                InvokePropertyChanged(nameof(BankButtonVisible));
            }
        }
        public bool AccountInfoVisible
        {
            get { return _accountInfoVisible; }
            set
            {
                _accountInfoVisible = value;
                InvokePropertyChanged(nameof(AccountInfoVisible));
            }
        }
        public string AccountInfoText
        {
            get { return _accountInfoText; }
            set { _accountInfoText = value; InvokePropertyChanged(); }
        }
        public object CustCCListSelectedIndex
        {
            get { return _custCCListSelectedIndex; }
            set { _custCCListSelectedIndex = value; InvokePropertyChanged(); }
        }
        public object CustBankListSelectedIndex
        {
            get { return _custBankListSelectedIndex; }
            set { _custBankListSelectedIndex = value; InvokePropertyChanged(); }
        }
        public bool ExistingBankVisible
        {
            get { return _existingBankVisible; }
            set
            {
                _existingBankVisible = value;
                InvokePropertyChanged(nameof(ExistingBankVisible));
            }
        }
        public bool ExistingCCVisible
        {
            get { return _existingCCVisible; }
            set
            {
                _existingCCVisible = value;
                InvokePropertyChanged(nameof(ExistingCCVisible));
            }
        }
        /// <summary>
        /// Raised by validation when no saved method is chosen while neither new-card nor bank mode
        /// is on.
        /// </summary>
        public bool NoPaymentVisible
        {
            get { return _noPaymentVisible; }
            set
            {
                _noPaymentVisible = value;
                InvokePropertyChanged(nameof(NoPaymentVisible));
            }
        }
        public double HeightRequest
        {
            get { return _heightRequest; }
            set { _heightRequest = value; InvokePropertyChanged(); }
        }
        public double HeightRequest2
        {
            get { return _heightRequest2; }
            set { _heightRequest2 = value; InvokePropertyChanged(); }
        }
        /// <summary>
        /// ChooseNew and ChooseBank assign each list to itself after changing the row colours; the
        /// assignment raises the change notice, so bound lists redraw even though the list object
        /// stays the same.
        /// </summary>
        public List<CustCCItemTemplate> CustCCList
        {
            get { return _custCCList; }
            set
            {
                _custCCList = value;
                InvokePropertyChanged(nameof(CustCCList));
            }
        }
        public List<CustCCItemTemplate> CustBankAccountList
        {
            get { return _custBankAccountList; }
            set
            {
                _custBankAccountList = value;
                InvokePropertyChanged(nameof(CustBankAccountList));
            }
        }
        /// <summary>
        /// Holds the last result of CheckInvalidInformation. ConfirmPaymentAsync also reads it to
        /// decide whether to send.
        /// </summary>
        public bool ConfirmedSwitchEnabled
        {
            get { return _confirmedSwitchEnabled; }
            set
            {
                _confirmedSwitchEnabled = value;
                InvokePropertyChanged(nameof(ConfirmedSwitchEnabled));
            }
        }
        public bool PayAmountVisible
        {
            get { return _payAmountVisible; }
            set { _payAmountVisible = value; InvokePropertyChanged(); }
        }
        public int PickerCardType
        {
            get { return _pickerCardType; }
            set { _pickerCardType = value; InvokePropertyChanged(); }
        }
        public bool CreditCardTypeVisible
        {
            get { return _creditCardTypeVisible; }
            set { _creditCardTypeVisible = value; InvokePropertyChanged(); }
        }
        public bool CreditCardNumberVisible
        {
            get { return _creditCardNumberVisible; }
            set { _creditCardNumberVisible = value; InvokePropertyChanged(); }
        }
        public bool ErrorMessageVisible
        {
            get { return _errorMessageVisible; }
            set { _errorMessageVisible = value; InvokePropertyChanged(); }
        }
        public bool BankAccountZipCodeVisible
        {
            get { return _bankAccountZipCodeVisible; }
            set { _bankAccountZipCodeVisible = value; InvokePropertyChanged(nameof(BankAccountZipCodeVisible)); }
        }
        public bool BankAccountStateVisible
        {
            get { return _bankAccountStateVisible; }
            set { _bankAccountStateVisible = value; InvokePropertyChanged(); }
        }
        public bool BankAccountCityVisible
        {
            get { return _bankAccountCityVisible; }
            set { _bankAccountCityVisible = value; InvokePropertyChanged(); }
        }
        public bool BankAccountStreetVisible
        {
            get { return _bankAccountStreetVisible; }
            set { _bankAccountStreetVisible = value; InvokePropertyChanged(); }
        }
        public bool BankAccountStreetNumberVisible
        {
            get { return _bankAccountStreetNumberVisible; }
            set { _bankAccountStreetNumberVisible = value; InvokePropertyChanged(nameof(BankAccountStreetNumberVisible)); }
        }
        public bool BankAccountLastNameVisible
        {
            get { return _bankAccountLastNameVisible; }
            set { _bankAccountLastNameVisible = value; InvokePropertyChanged(nameof(BankAccountLastNameVisible)); }
        }
        public bool BankAccountFirstNameVisible
        {
            get { return _bankAccountFirstNameVisible; }
            set { _bankAccountFirstNameVisible = value; InvokePropertyChanged(nameof(BankAccountFirstNameVisible)); }
        }
        public bool BankNameVisible
        {
            get { return _bankNameVisible; }
            set { _bankNameVisible = value; InvokePropertyChanged(); }
        }
        public bool BankAccountNumberVisible
        {
            get { return _bankAccountNumberVisible; }
            set { _bankAccountNumberVisible = value; InvokePropertyChanged(); }
        }
        public bool RoutingNumberVisible
        {
            get { return _routingNumberVisible; }
            set { _routingNumberVisible = value; InvokePropertyChanged(); }
        }
        public bool BankAccountTypeVisible
        {
            get { return _bankAccountTypeVisible; }
            set { _bankAccountTypeVisible = value; InvokePropertyChanged(); }
        }
        public bool ExpirationYearVisible
        {
            get { return _expirationYearVisible; }
            set { _expirationYearVisible = value; InvokePropertyChanged(); }
        }
        public bool ExpirationMonthVisible
        {
            get { return _expirationMonthVisible; }
            set { _expirationMonthVisible = value; InvokePropertyChanged(); }
        }
        public List<string> EntryErrors
        {
            get { return _entryErrors; }
            set { _entryErrors = value; InvokePropertyChanged(nameof(EntryErrors)); }
        }
        public bool ConfirmPaymentEnabled
        {
            get { return _confirmPaymentEnabled; }
            set { _confirmPaymentEnabled = value; InvokePropertyChanged(); }
        }
        public string EmailReceipt
        {
            get { return _emailReceipt; }
            set
            {
                _emailReceipt = value;
                InvokePropertyChanged(nameof(EmailReceipt));
            }
        }
        /// <summary>
        /// Together with PolicySwitch, it sets ConfirmPaymentEnabled from both values, so the order
        /// in which the user flips the two switches does not matter. CheckInvalidInformation sets
        /// both switches to false on each run after the first submit attempt, so the user has to
        /// confirm again after each check.
        /// </summary>
        public bool ConfirmedSwitch
        {
            get { return _confirmedSwitch; }
            set
            {
                _confirmedSwitch = value;
                if (PolicySwitch & value)
                {
                    ConfirmPaymentEnabled = true;
                }
                else
                {
                    ConfirmPaymentEnabled = false;
                }
                InvokePropertyChanged(nameof(ConfirmedSwitch));
            }
        }
        /// <summary>
        /// Example: turning the policy on and then the confirmation on enables payment, and turning
        /// either one off disables it again.
        /// </summary>
        public bool PolicySwitch
        {
            get { return _policySwitch; }
            set
            {
                _policySwitch = value;
                if (ConfirmedSwitch & value)
                {
                    ConfirmPaymentEnabled = true;
                }
                else
                {
                    ConfirmPaymentEnabled = false;
                }
                InvokePropertyChanged(nameof(PolicySwitch));
            }
        }
        public string PaymentTotalConfirmText
        {
            get { return _paymentTotalConfirmText; }
            set
            {
                _paymentTotalConfirmText = value;
                InvokePropertyChanged(nameof(PaymentTotalConfirmText));
            }
        }
        public string PaymentCardConfirmText
        {
            get { return _paymentCardConfirmText; }
            set
            {
                _paymentCardConfirmText = value;
                InvokePropertyChanged(nameof(PaymentCardConfirmText));
            }
        }
        /// <summary>
        /// CheckInvalidInformation and ConfirmPaymentAsync read the entry at PickerCardType and
        /// compare it with the Name of each entry in _model.CreditCardCompanies.
        /// </summary>
        public List<string> CCCompanies
        {
            get { return _ccComapnies; }
            set
            {
                _ccComapnies = value;
                InvokePropertyChanged("CCCompanies");
            }
        }
        /// <summary>
        /// ChooseBank resets it to -1, so the account type has to be picked again each time bank
        /// mode is turned on.
        /// </summary>
        public int BankAccountType
        {
            get { return _bankAccountType; }
            set
            {
                _bankAccountType = value;
                InvokePropertyChanged("BankAccountType");
            }
        }
        public string BankZipCode
        {
            get { return _bankZipCode; }
            set
            {
                _bankZipCode = value;
                InvokePropertyChanged(nameof(BankZipCode));
            }
        }
        /// <summary>
        /// Picker positions that match the values in the province and state dictionaries;
        /// ConfirmPaymentAsync turns them back into codes.
        /// </summary>
        public int ProvinceIndex
        {
            get { return _provinceIndex; }
            set { _provinceIndex = value; InvokePropertyChanged(nameof(ProvinceIndex)); }
        }
        public int StateIndex
        {
            get { return _stateIndex; }
            set { _stateIndex = value; InvokePropertyChanged(nameof(StateIndex)); }
        }
        public string BankCity
        {
            get { return _bankCity; }
            set
            {
                _bankCity = value;
                InvokePropertyChanged(nameof(BankCity));
            }
        }
        public string BankStreet2
        {
            get { return _bankStreet2; }
            set
            {
                _bankStreet2 = value;
                InvokePropertyChanged(nameof(BankStreet2));
            }
        }
        public string BankStreet
        {
            get { return _bankStreet; }
            set
            {
                _bankStreet = value;
                InvokePropertyChanged(nameof(BankStreet));
            }
        }
        public string BankStreetNumber
        {
            get { return _bankStreetNumber; }
            set
            {
                _bankStreetNumber = value;
                InvokePropertyChanged(nameof(BankStreetNumber));
            }
        }
        public string BankLastName
        {
            get { return _bankLastName; }
            set
            {
                _bankLastName = value;
                InvokePropertyChanged(nameof(BankLastName));
            }
        }
        public string BankFirstName
        {
            get { return _bankFirstName; }
            set
            {
                _bankFirstName = value;
                InvokePropertyChanged(nameof(BankFirstName));
            }
        }
        public bool BankAccountVisible
        {
            get { return _bankAccountVisible; }
            set { _bankAccountVisible = value; InvokePropertyChanged(); }
        }
        public bool CreditCardInfoVisible
        {
            get { return _creditCardInfoVisible; }
            set { _creditCardInfoVisible = value; InvokePropertyChanged(); }
        }
        public bool NewCreditCardIsVisible
        {
            get { return _newCreditcardIsVisible; }
            set { _newCreditcardIsVisible = value; InvokePropertyChanged(); }
        }
        /// <summary>
        /// Each edit updates the payment-type summary.
        /// </summary>
        public string CreditCardNumber
        {
            get { return _creditCardNumber; }
            set {
                _creditCardNumber = value;
                // Only an exact length of 16 shows the last four characters. For example,
                // "4000123412341234" gives "Card Ending in 1234". Any other length, including an
                // empty number, resets the text to None and disables confirmation.
                if(_creditCardNumber.Length == 16)
                {
                    PaymentCardConfirmText = "Payment Type: \nCard Ending in " + _creditCardNumber.Substring(12, 4);
                }
                else
                {
                    ConfirmPaymentEnabled = false;
                    PaymentCardConfirmText = "Payment Type: \nNone";
                }
                InvokePropertyChanged(); }
        }
        public string RoutingNumber
        {
            get { return _routingNumber; }
            set { _routingNumber = value; InvokePropertyChanged(); }
        }
        public string BankName
        {
            get { return _bankName; }
            set { _bankName = value; InvokePropertyChanged(); }
        }
        public string BankAccountNumber
        {
            get { return _bankAccountNumber; }
            set { _bankAccountNumber = value; InvokePropertyChanged(); }
        }
        public string ExpirationMonth
        {
            get { return _expirationMonth; }
            set { _expirationMonth = value; InvokePropertyChanged(); }
        }
        public string ExpirationYear
        {
            get { return _expirationYear; }
            set { _expirationYear = value; InvokePropertyChanged(); }
        }
        /// <summary>
        /// Property for binding the picker view to the viewmodel.
        /// </summary>
        public int PickerIndex
        {
            get { return _pickerIndex; }
            set { _pickerIndex = value; InvokePropertyChanged(); }
        }
        /// <summary>
        /// Property for users to be able to enter a different amount instead of paying the full amount.
        /// </summary>
        public bool PayAmountEnabled
        {
            get { return _payAmountEnabled; }
            set { _payAmountEnabled = value; InvokePropertyChanged(); }
        }
        public string ExpiresOn
        {
            get { return _expiresOn; }
            set { _expiresOn = value; InvokePropertyChanged(); }
        }
        /// <summary>
        /// Backed by the field named for existing credit cards; this flag shows or hides the
        /// payment details area for all three modes.
        /// </summary>
        public bool PaymentInfoVisible
        {
            get { return _existingCreditCardVisbile; }
            set { _existingCreditCardVisbile = value; InvokePropertyChanged(); }
        }
        public Color FullAmountBackground
        {
            get { return _fullAmountColor; }
            set { _fullAmountColor = value; InvokePropertyChanged(); }
        }
        /// <summary>
        /// Property indicating how much the customer wants to pay.
        /// </summary>
        public string PayAmount
        {
            get { return _payAmount; }
            set {
                _payAmount = value;
                // Every change rebuilds the total summary, so "42.10" becomes "Payment Amount:
                // $42.10".
                PaymentTotalConfirmText = "Payment Amount: $" + value;
                InvokePropertyChanged(); }
        }
        /// <summary>
        /// Property that indicates the end of the card to be entered in the existing card typed ending in. "Card Ending in"
        /// </summary>
        public string CardEnding
        {
            get { return _cardEnding; }
            set
            {
                // Chooses the prefix in this order: bank selection, card selection, new-card mode,
                // and otherwise bank. For example, with no selection and NewColor LightGreen,
                // "1234" becomes "Card Ending in 1234". An empty value, as the mode toggles pass,
                // leaves just the prefix.
                if (CustBankListSelectedIndex != null)
                {
                    PaymentCardConfirmText = "Payment Type: \nBank account ending in " + value;
                    _cardEnding = "Bank account ending in " + value;
                }
                else if (CustCCListSelectedIndex != null)
                {
                    PaymentCardConfirmText = "Payment Type: \nCard Ending in " + value;
                    _cardEnding = "Card Ending in " + value;
                }
                else if (NewColor == Color.LightGreen)
                {
                    PaymentCardConfirmText = "Payment Type: \nCard Ending in " + value;
                    _cardEnding = "Card Ending in " + value;
                }
                else
                {
                    PaymentCardConfirmText = "Payment Type: \nBank account ending in " + value;
                    _cardEnding = "Bank account ending in " + value;
                }
                InvokePropertyChanged();
            }
        }
        /// <summary>
        /// Has no change notice. The LoginModel handler sets it once, and the rest of the class
        /// reads it through the field.
        /// </summary>
        public LoginModel LoginModel
        {
            get
            {
                return _loginModel;
            }
            set
            {
                _loginModel = value;
            }
        }
        /// <summary>
        /// The three mode colours are both the button backgrounds and the mode state: LightGreen
        /// marks the chosen mode and defaultColor marks the others.
        /// </summary>
        public Color ExistingColor
        {
            get
            {
                return _existingColor;
            }
            set
            {
                _existingColor = value;
                InvokePropertyChanged();
            }
        }
        public Color NewColor
        {
            get
            {
                return _newColor;
            }
            set
            {
                _newColor = value;
                InvokePropertyChanged();
            }
        }
        public Color BankColor
        {
            get
            {
                return _bankColor;
            }
            set
            {
                _bankColor = value;
                InvokePropertyChanged();
            }
        }
        /// <summary>
        /// Shows the saved-method picker; only ChooseExisting turns it on, and the other modes hide
        /// it.
        /// </summary>
        public bool PickerVisible
        {
            get { return _isPickerVisible; }
            set
            {
                _isPickerVisible = value;
                InvokePropertyChanged();
            }
        }
        public Color BalanceColor
        {
            get { return _balanceColor; }
            set { _balanceColor = value; InvokePropertyChanged(); }
        }
        public string AccountNumber
        {
            get { return _accountNumber; }
            set { _accountNumber = value; InvokePropertyChanged(); }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; InvokePropertyChanged(); }
        }
        public string Address
        {
            get { return _address; }
            set { _address = value; InvokePropertyChanged(); }
        }
        public string Location
        {
            get { return _location; }
            set { _location = value; InvokePropertyChanged(); }
        }
        public string Message
        {
            get { return _message; }
            set { _message = value; InvokePropertyChanged(); }
        }
        public string Balance
        {
            get { return _balance; }
            set { _balance = value; InvokePropertyChanged(); }
        }
        public string CurrentBalance
        {
            get { return _currentBalance; }
            set { _currentBalance = value; InvokePropertyChanged(); }
        }
        public string ThirtyDay
        {
            get { return _thirtyDay; }
            set { _thirtyDay = value; InvokePropertyChanged(); }
        }
        public string SixtyDay
        {
            get { return _sixtyDay; }
            set { _sixtyDay = value; InvokePropertyChanged(); }
        }
        public string NinetyDay
        {
            get { return _ninetyDay; }
            set { _ninetyDay = value; InvokePropertyChanged(); }
        }
        public string OneTwentyDay
        {
            get { return _oneTwentyDay; }
            set { _oneTwentyDay = value; InvokePropertyChanged(); }
        }
        public string BalanceMessage
        {
            get { return _balanceMessage; }
            set { _balanceMessage = value; InvokePropertyChanged(); }
        }
        public bool PaymentVisible
        {
            get { return _paymentVisible; }
            set { _paymentVisible = value; InvokePropertyChanged(); }
        }
        /// <summary>
        /// Gets the unit of measurement used. 0 = Imperial, 1 = Metric
        /// </summary>
        public void GetUnitOfMeasurement()
        {
            // Reads the unit setting through LoginModel, so _loginModel has to be set first. A
            // result of 0, the value of Gallons, shows the state list, and any other result shows
            // the province list. That choice, kept in _stateListVisible, decides which dictionary
            // every later address lookup and ConfirmPaymentAsync use.
            int result = _loginModel.GetSystemSettingFromIgniteValue(_loginModel.SystemSettingFromIgnite, (int)SystemSettingsFromIgnite.UnitOfMeasurement);
            if (result == (int)UnitOfMeasurement.Gallons)
            {
                ProvinceListVisible = false;
                StateListVisible = true;
            }
            else
            {
                ProvinceListVisible = true;
                StateListVisible = false;
            }
        }
        /// <summary>
        /// Starting point of the screen, called by the messenger. The first call copies the
        /// customer at action.Index into the display and address fields, loads and lists the saved
        /// methods, hides the payment buttons that the settings or the customer's accepted method
        /// rule out, sets the starting amount and email, and then validates. Because it is async
        /// void, it returns to the messenger at its first await, and its errors are caught and
        /// reported below.
        /// </summary>
        public async void ReceiveMessage(LoginModel action)
        {
            try
            {
                if (!loaded)
                {
                    // Confirmation starts disabled until the user turns on both switches.
                    ConfirmPaymentEnabled = false;
                    // Set before the awaited vault fetch, so a second LoginModel message that
                    // arrives during the fetch is ignored as well.
                    loaded = true;
                    LoginModel = action;
                    // Has to run before the address prefill below, which reads _stateListVisible.
                    GetUnitOfMeasurement();
                    UpdateSystemMessage(_loginModel, 84);
                    _index = action.Index;
                    AccountNumber = "Account #" + action.CustBillingQuickLookupList[_index].CustNum;
                    Name = action.CustBillingQuickLookupList[_index].FirstName + " " + action.CustBillingQuickLookupList[_index].LastName;
                    Address = action.CustBillingQuickLookupList[_index].StreetNumber + " " + action.CustBillingQuickLookupList[_index].Street
                        + " " + action.CustBillingQuickLookupList[_index].StreetLine2;
                    Location = action.CustBillingQuickLookupList[_index].City + ", " + action.CustBillingQuickLookupList[_index].State
                        + " " + action.CustBillingQuickLookupList[_index].ZipCode;
                    Message = "[Test Customer Message]";
                    // The entry fields start with the customer's own name and address. ChooseNew
                    // and ChooseBank copy the same values again each time their mode is turned on,
                    // which replaces any edits.
                    BankFirstName = _loginModel.CustBillingQuickLookupList[_index].FirstName;
                    BankLastName = _loginModel.CustBillingQuickLookupList[_index].LastName;
                    BankStreetNumber = _loginModel.CustBillingQuickLookupList[_index].StreetNumber;
                    BankStreet = _loginModel.CustBillingQuickLookupList[_index].Street;
                    if (_loginModel.CustBillingQuickLookupList[_index].StreetLine2 != "")
                    {
                        BankStreet2 = _loginModel.CustBillingQuickLookupList[_index].StreetLine2;
                    }
                    else
                    {
                        BankStreet2 = "";
                    }
                    BankCity = _loginModel.CustBillingQuickLookupList[_index].City;
                    // Looks up the customer's State code in the active dictionary. A code the
                    // dictionary lacks selects position 0; for example, "ZZ" selects "AK" in the
                    // state list or "AB" in the province list.
                    if (_stateListVisible)
                    {
                        if (_stateDictionary.Keys.Contains(_loginModel.CustBillingQuickLookupList[_index].State))
                        {
                            StateIndex = _stateDictionary[_loginModel.CustBillingQuickLookupList[_index].State];
                        }
                        else
                        {
                            StateIndex = 0;
                        }
                    }
                    else
                    {
                        if (_provinceDictionary.Keys.Contains(_loginModel.CustBillingQuickLookupList[_index].State))
                        {
                            ProvinceIndex = _provinceDictionary[_loginModel.CustBillingQuickLookupList[_index].State];
                        }
                        else
                        {
                            ProvinceIndex = 0;
                        }
                    }
                    BankZipCode = _loginModel.CustBillingQuickLookupList[_index].ZipCode;
                    // Budget accounts use TotalDue and other accounts use Balance. A positive
                    // amount is shown in red with two decimals, so 125.5 becomes "125.50". Zero
                    // and negative amounts both show "0.00" in green, because the last branch
                    // covers anything left.
                    if ((!action.CustBillingQuickLookupList[_index].IsBudget && action.CustBillingQuickLookupList[_index].Balance > 0) || (action.CustBillingQuickLookupList[_index].IsBudget && action.CustBillingQuickLookupList[_index].TotalDue > 0))
                    {
                        if (action.CustBillingQuickLookupList[_index].IsBudget)
                        {
                            Balance = $"{action.CustBillingQuickLookupList[_index].TotalDue:0.00}";
                        }
                        else
                        {
                            Balance = $"{action.CustBillingQuickLookupList[_index].Balance:0.00}";
                        }
                        
                        BalanceColor = Color.Red;
                    }
                    else if ((!action.CustBillingQuickLookupList[_index].IsBudget && action.CustBillingQuickLookupList[_index].Balance == 0) || (action.CustBillingQuickLookupList[_index].IsBudget && action.CustBillingQuickLookupList[_index].TotalDue == 0))
                    {
                        Balance = $"{0:0.00}";
                        BalanceColor = Color.LightGreen;
                    }
                    else
                    {
                        Balance = $"{0:0.00}";
                        BalanceColor = Color.LightGreen;
                    }
                    // The five aging amounts are always formatted with two decimals, whether or
                    // not the aging panel is shown.
                    CurrentBalance = $"{action.CustBillingQuickLookupList[_index].Balance0:0.00}";
                    ThirtyDay = $"{action.CustBillingQuickLookupList[_index].Balance30:0.00}";
                    SixtyDay = $"{action.CustBillingQuickLookupList[_index].Balance60:0.00}";
                    NinetyDay = $"{action.CustBillingQuickLookupList[_index].Balance90:0.00}";
                    OneTwentyDay = $"{action.CustBillingQuickLookupList[_index].Balance120:0.00}";
                    if (action.CustBillingQuickLookupList[_index].IsBudget)
                    {
                        // The budget amounts use the "C" format, so the currency symbol and
                        // separators follow the device culture, while Balance above uses plain
                        // "0.00".
                        decimal number = action.CustBillingQuickLookupList[_index].BudgetDue;
                        BudgetAmountDue = number.ToString("C");
                        number = action.CustBillingQuickLookupList[_index].NonBudgetBalanceDue;
                        NonBudgetAmountDue = number.ToString("C");
                        BudgetVisible = true;
                        AgingVisible = false;
                    }
                    else
                    {
                        BudgetVisible = false;
                        AgingVisible = true;
                    }
                    // The discount total is the shown Balance minus the discount; for example,
                    // Balance "100.00" with a discount of 5 gives 95 in currency format. The
                    // PayAmount set here is replaced further down in this method.
                    if (_loginModel.CustBillingQuickLookupList[_index].Discount != 0)
                    {
                        HasDiscount = true;
                        decimal number = _loginModel.CustBillingQuickLookupList[_index].Discount;
                        Discount = number.ToString("C");
                        number = decimal.Parse(Balance) - _loginModel.CustBillingQuickLookupList[_index].Discount;
                        DiscountTotal = number.ToString("C");
                        PayAmount = DiscountTotal;
                    }
                    // Set again after the vault load, where an empty customer address falls back
                    // to the user name.
                    EmailReceipt = _loginModel.CustBillingQuickLookupList[_index].EmailAddress;
                    // Marks the screen busy while the vault is fetched; the busy state ends after
                    // the lists are built.
                    IsBusy = true;
                    ActivityColor = Color.Red;
                    // The loop below reads _model.CustCreditCardVault after this call returns.
                    await _model.GetCustCreditCards(_loginModel.CustBillingQuickLookupList[_index].PIDCustBilling);
                    
                    //Get credit cards
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 30) == "1" || _model.GetSystemSettingsValue(_loginModel.SystemSettings, 30) == "2" || _model.GetSystemSettingsValue(_loginModel.SystemSettings, 30) == "3")
                    {
                        List<CustCCItemTemplate> custCCList = new List<CustCCItemTemplate>();
                        List<CustCCItemTemplate> CustBankList = new List<CustCCItemTemplate>();
                        // Separate counters give each list its own row positions from 0. This
                        // local ccIndex does not change the field of the same name.
                        int ccIndex = 0;
                        int bankIndex = 0;

                        // Used as sets of keys already seen, so only the first vault entry for
                        // each key is listed. Card keys join InventoryItemName, LastFour and the
                        // expiration date text; bank keys join LastFour and RoutingNumber. For
                        // example, two card entries with the same name, last four and date give
                        // one row.
                        Dictionary<string, string> expiredTestCC = new Dictionary<string, string>();
                        Dictionary<string, string> expiredTestBank = new Dictionary<string, string>();
                        // Both start hidden, so they stay off when the vault is empty.
                        ExistingCCVisible = false;
                        ExistingBankVisible = false;
                        foreach (CustCreditCardVaultEntity entity in _model.CustCreditCardVault)
                        {
                            // Entries whose FIDzBankAccountType equals the CC value go to the card
                            // list, and all other entries go to the bank list.
                            if (entity.FIDzBankAccountType == (int)OrderFuelCCType.CC)
                            {
                                // A card is listed only if its expiration date is later than this
                                // moment minus one day, so a card whose date fell within the last
                                // day still shows. Bank entries have no date test.
                                if (entity.ExpirationDate > DateTime.Now.AddDays(-1))
                                {
                                    if (!expiredTestCC.Keys.Contains(entity.InventoryItemName + entity.LastFour + entity.ExpirationDate.ToString()))
                                    {
                                        // An OrderToShow of 1 adds an asterisk to the row text;
                                        // otherwise the two row builds are the same.
                                        if (entity.OrderToShow == 1)
                                        {
                                            custCCList.Add(new CustCCItemTemplate
                                            {
                                                Text = entity.InventoryItemName + " ending in " + entity.LastFour + "*",
                                                Description = "Expires On " + entity.ExpirationDate.ToString("MM/dd/yyyy"),
                                                Index = ccIndex,
                                                ForegroundColor = Color.Black,
                                                BackgroundColor = SystemColors.MakePaymentColor,
                                                PIDCustomerCreditCard = entity.PIDCustomerCreditCard
                                            }
                                           );
                                        }
                                        else
                                        {
                                            custCCList.Add(new CustCCItemTemplate
                                            {
                                                Text = entity.InventoryItemName + " ending in " + entity.LastFour,
                                                Description = "Expires On " + entity.ExpirationDate.ToString("MM/dd/yyyy"),
                                                Index = ccIndex,
                                                ForegroundColor = Color.Black,
                                                BackgroundColor = SystemColors.MakePaymentColor,
                                                PIDCustomerCreditCard = entity.PIDCustomerCreditCard
                                            }
                                          );
                                        }

                                        ccIndex++;
                                        expiredTestCC.Add(entity.InventoryItemName + entity.LastFour + entity.ExpirationDate.ToString(), "");
                                    }
                                }

                            }
                            else
                            {
                                if (!expiredTestBank.Keys.Contains(entity.LastFour + entity.RoutingNumber))
                                {
                                    if (entity.OrderToShow == 1)
                                    {
                                        CustBankList.Add(new CustCCItemTemplate
                                        {
                                            Text = $"Bank account ending in {entity.LastFour}*",
                                            Description = entity.BankName,
                                            Index = bankIndex,
                                            ForegroundColor = Color.Black,
                                            BackgroundColor = SystemColors.MakePaymentColor,
                                            PIDCustomerCreditCard = entity.PIDCustomerCreditCard
                                        }
                                      );
                                    }
                                    else
                                    {
                                        CustBankList.Add(new CustCCItemTemplate
                                        {
                                            Text = $"Bank account ending in {entity.LastFour}",
                                            Description = entity.BankName,
                                            Index = bankIndex,
                                            ForegroundColor = Color.Black,
                                            BackgroundColor = SystemColors.MakePaymentColor,
                                            PIDCustomerCreditCard = entity.PIDCustomerCreditCard
                                        }
                                     );
                                    }

                                    bankIndex++;
                                    expiredTestBank.Add(entity.LastFour + entity.RoutingNumber, "");
                                }
                            }
                            // These flags are re-evaluated on every loop pass, so only the values
                            // from the last entry count; with an empty vault they stay off.
                            if (custCCList.Count > 0)
                            {
                                ExistingCCVisible = true;
                            }
                            else
                            {
                                ExistingCCVisible = false;
                            }
                            if (CustBankList.Count > 0)
                            {
                                ExistingBankVisible = true;
                            }
                            else
                            {
                                ExistingBankVisible = false;
                            }
                        }
                        // Both lists are assigned once, after the loop, so each bound list is
                        // notified once. The heights give 50 per row, so three cards give 150.
                        CustCCList = custCCList;
                        CustBankAccountList = CustBankList;
                        HeightRequest = custCCList.Count * 50;
                        HeightRequest2 = CustBankList.Count * 50;
                    }
                    else
                    {
                        ExistingCCVisible = false;
                        ExistingBankVisible = false;
                    }
                    // A value of "2" in system setting 20 hides the bank button and the saved bank
                    // list, and a value of "3" hides the card button and the saved card list.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 20) == "2")
                    {
                        BankButtonVisible = false;
                        ExistingBankVisible = false;
                    }
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 20) == "3")
                    {
                        CreditCardButtonVisible = false;
                        ExistingCCVisible = false;
                    }
                    ActivityColor = Color.LightGreen;
                    IsBusy = false;
                    // Sets the starting amount. A negative balance or total, which is a credit,
                    // gives "0.00"; a budget account uses TotalDue, and any other account uses
                    // Balance. A discount replaces this amount a few steps further on.
                    if ((!_loginModel.CustBillingQuickLookupList[_index].IsBudget && _loginModel.CustBillingQuickLookupList[_index].Balance < 0) || (_loginModel.CustBillingQuickLookupList[_index].IsBudget && _loginModel.CustBillingQuickLookupList[_index].TotalDue < 0))
                    {
                        PayAmount = "0.00";
                    }
                    else if (_loginModel.CustBillingQuickLookupList[_index].IsBudget)
                    {
                        PayAmount = $"{_loginModel.CustBillingQuickLookupList[_index].TotalDue:0.00}";
                    }
                    else
                    {
                        PayAmount = $"{_loginModel.CustBillingQuickLookupList[_index].Balance:0.00}";
                    }

                    // An empty or null customer email falls back to the login user name, so the
                    // receipt field is seldom blank.
                    if (_loginModel.CustBillingQuickLookupList[_index].EmailAddress == "" || _loginModel.CustBillingQuickLookupList[_index].EmailAddress == null)
                    {
                        EmailReceipt = _loginModel.UserName;
                    }
                    else
                    {
                        EmailReceipt = _loginModel.CustBillingQuickLookupList[_index].EmailAddress;
                    }
                    // A value of "1" in system setting 127 hides the receipt switch. With the
                    // switch hidden, the receipt email is always sent and always validated,
                    // because the email checks treat a hidden switch as on.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 127) == "1")
                    {
                        EmailSwitchVisible = false;
                    }
                    else
                    {
                        EmailSwitchVisible = true;
                    }
                    // With a discount, DiscountedTotal replaces the amount chosen above, even for
                    // a negative balance.
                    if (_loginModel.CustBillingQuickLookupList[_index].Discount != 0)
                    {
                        PayAmount = $"{_loginModel.CustBillingQuickLookupList[_index].DiscountedTotal:0.00}";
                    }
                    // The bank button and the saved bank list are hidden unless
                    // FIDzAcceptedPaymentMethod is CREDIT_CARD, DEBIT_CARD, 9 or 1, and they are
                    // also hidden when setting 20 is "2".
                    if (!(_loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.CREDIT_CARD 
                        || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.DEBIT_CARD 
                        || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == 9 
                        || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == 1) || _model.GetSystemSettingsValue(_loginModel.SystemSettings, 20) == "2")
                    {
                        BankButtonVisible = false;
                        ExistingBankVisible = false;
                    }
                    // The card button and the saved card list are hidden unless
                    // FIDzAcceptedPaymentMethod is CHECK, ACH, 9 or 1, and they are also hidden
                    // when setting 20 is "3".
                    if (!(_loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.CHECK 
                        || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.ACH 
                        || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == 9 
                        || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == 1) || _model.GetSystemSettingsValue(_loginModel.SystemSettings, 20) == "3")
                    {
                        CreditCardButtonVisible = false;
                        ExistingCCVisible = false;
                    }
                    // Before the first submit attempt this only sets ConfirmedSwitchEnabled to
                    // true.
                    ConfirmedSwitchEnabled = CheckInvalidInformation();
                }
            }
            catch (Exception e)
            {
                // On any failure the busy state is cleared first so the activity display stops;
                // then the error is emailed, shown and tracked with the customer number. That
                // lookup uses _loginModel.Index, so it needs _loginModel to be set.
                ActivityColor = Color.LightGreen;
                IsBusy = false;
                await EmailService.SendErrorLog(e.ToString(), false);
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, parameters);
            }
        }
        /// <summary>
        /// Selects the row at a position in the card list or the bank list. A position of -1 leaves
        /// the selection as it was, and the other list's selection is not cleared. It contains no
        /// await, so it finishes before returning.
        /// </summary>
        public async Task SetCCBank(bool isCC, int index)
        {
            if (isCC)
            {
                if (index != -1)
                {
                    CustCCListSelectedIndex = CustCCList[index];
                }
            }
            else
            {
                if(index != -1)
                {
                    CustBankListSelectedIndex = CustBankAccountList[index];
                }
            }
        }
        /// <summary>
        /// Handles a picked saved row, where action is the row's position in the selected list. It
        /// finds the vault entry behind the row, records its vault position in ccIndex, fills
        /// CardEnding and ExpiresOn, switches off new-card or bank mode, and then validates.
        /// </summary>
        public async Task ReceiveMessage(int action)
        {
            try
            {
                int i = 0;
                // Checks the bank selection first, so when both selections are set, the bank row
                // wins.
                if (CustBankListSelectedIndex != null)
                {
                    foreach (CustCreditCardVaultEntity entity in _model.CustCreditCardVault)
                    {
                        // Scans the whole vault and keeps the last entry whose id matches. Because
                        // i counts vault positions, ccIndex ends up as a vault position, not a row
                        // position; for example, row 0 can be vault entry 2 when earlier entries
                        // were expired, duplicates or banks.
                        if (entity.PIDCustomerCreditCard == CustBankAccountList[action].PIDCustomerCreditCard)
                        {
                            ccIndex = i;
                            // The CardEnding setter prepends "Bank account ending in ".
                            CardEnding = entity.LastFour;
                            ExpiresOn = "Bank Name: " + entity.BankName;
                        }
                        i++;
                    }
                    // Because these modes are on, the calls take the toggle-off branches, which
                    // keep ccIndex and the selection, so the saved row stays chosen.
                    if(BankColor == Color.LightGreen)
                    {
                        ChooseBank();
                    }
                    if(NewColor == Color.LightGreen)
                    {
                        ChooseNew();
                    }
                }
                else if (CustCCListSelectedIndex != null)
                {
                    foreach (CustCreditCardVaultEntity entity in _model.CustCreditCardVault)
                    {
                        if (entity.PIDCustomerCreditCard == CustCCList[action].PIDCustomerCreditCard)
                        {
                            ccIndex = i;
                            CardEnding = entity.LastFour;
                            ExpiresOn = "Expires on " + entity.ExpirationDate.ToString("MM/dd/yyyy");
                        }
                        i++;
                    }
                    if (NewColor == Color.LightGreen)
                    {
                        ChooseNew();
                    }
                    if (BankColor == Color.LightGreen)
                    {
                        ChooseBank();
                    }
                }
                else
                {
                    // With no saved row selected, this moves from new-card mode into bank mode,
                    // and from any other state into new-card mode.
                    if (NewColor == Color.LightGreen)
                    {
                        ChooseBank();
                    }
                    else
                    {
                        ChooseNew();
                    }
                }
                // Shows the details area whichever branch ran above.
                PaymentInfoVisible = true;
                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
            catch (Exception e)
            {
                ActivityColor = Color.LightGreen;
                IsBusy = false;
                await EmailService.SendErrorLog(e.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, parameters);
            }
        }
        /// <summary>
        /// Handles command strings from the view: "Validate", "Duplicates", "NavigatePayment" and
        /// "Unregister". Any other string is ignored.
        /// </summary>
        public async Task ReceiveMessage(string action)
        {
            try
            {
                if (action == "Validate")
                {
                    ConfirmedSwitchEnabled = CheckInvalidInformation();
                }
                else if (action == "Duplicates")
                {
                    // The duplicate check runs for the mode that is active: bank mode checks the
                    // typed account, and new-card mode checks the typed card.
                    if (BankColor == Color.LightGreen)
                    {
                        int duplicateID = CheckDuplicateBank();
                        if (duplicateID != -1)
                        {
                            if (await Application.Current.MainPage.DisplayAlert("Duplicate Checking", "We detected a possible existing checking account. Would you like to use this instead?", "Yes", "No"))
                            {
                                foreach (CustCCItemTemplate item in CustBankAccountList)
                                {
                                    if (item.PIDCustomerCreditCard == duplicateID)
                                    {
                                        // The user has accepted the match, so the matching saved
                                        // row is selected. ChooseBank then takes its toggle-off
                                        // branch, because bank mode is on, and that leaves the
                                        // saved row selected.
                                        CustBankListSelectedIndex = CustBankAccountList[item.Index];
                                        ChooseBank();
                                    }
                                }
                            }
                        }
                    }
                    else if (NewColor == Color.LightGreen)
                    {
                        int duplicateID = CheckDuplicateCC();
                        if (duplicateID != -1)
                        {
                            if (await Application.Current.MainPage.DisplayAlert("Duplicate Credit Card", "We detected a possible existing credit card. Would you like to use this instead?", "Yes", "No"))
                            {
                                foreach (CustCCItemTemplate item in CustCCList)
                                {
                                    if (item.PIDCustomerCreditCard == duplicateID)
                                    {
                                        // Same as the bank case: the matching card row is
                                        // selected, and ChooseNew switches new-card mode off.
                                        CustCCListSelectedIndex = CustCCList[item.Index];
                                        ChooseNew();
                                    }
                                }
                            }
                        }
                    }
                }
                else if(action == "NavigatePayment")
                {
                    // Sends the payment policy text only to recipients of type PaymentPolicyView.
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, phoneApp.ViewModels.Views.PaymentPolicyView>(_loginModel.PaymentPolicy.Message);
                }
                else if (action == "Unregister")
                {
                    // Removes each of the three registrations made by Register, so this instance
                    // stops receiving messages.
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<LoginModel>(this);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<int>(this);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<string>(this);
                }
            }
            catch (Exception e)
            {
                // Unlike the other handlers, this catch leaves IsBusy and ActivityColor as they
                // are.
                await EmailService.SendErrorLog(e.ToString(), false);
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, parameters);
            }
        }
        /// <summary>
        /// Support function sets up the UI and reacts on the press of the existing payment types button.
        /// </summary>
        public void ChooseExisting()
        {
            try
            {
                // Pressed while already chosen: switch the mode off, hide the picker and details,
                // clear the picker position and reset both confirmation switches.
                if (ExistingColor == Color.LightGreen)
                {
                    ConfirmPaymentEnabled = false;
                    ExistingColor = defaultColor;
                    PickerVisible = false;
                    PaymentInfoVisible = false;
                    PickerIndex = -1;
                    CreditCardInfoVisible = true;
                    ConfirmedSwitch = false;
                    PolicySwitch = false;
                }
                else
                {
                    // Turning on: CardEnding and ExpiresOn are cleared first, and then the summary
                    // is reset to None, because the CardEnding setter writes its own summary text.
                    // The other two modes are switched off only through their colours; the
                    // selections and ccIndex are left as they were.
                    CardEnding = "";
                    ExpiresOn = "";
                    ConfirmedSwitch = false;
                    PolicySwitch = false;
                    ConfirmPaymentEnabled = false;
                    PaymentCardConfirmText = "Payment Type: \nNone";
                    BankColor = defaultColor;
                    NewColor = defaultColor;
                    NewCreditCardIsVisible = false;
                    ExistingColor = Color.LightGreen;
                    PickerVisible = true;
                    CreditCardInfoVisible = true;
                    PaymentInfoVisible = false;
                    BankAccountVisible = false;
                    AccountInfoVisible = false;
                }
                // Validation runs again after either branch so that ConfirmedSwitchEnabled follows
                // the new mode.
                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
            catch(Exception e)
            {
                // The method is void, so the log and alert tasks are started without waiting for
                // them.
                EmailService.SendErrorLog(e.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, parameters);
            }
        }

        /// <summary>
        /// Switches new-card mode on or off, following the same pattern as ChooseBank.
        /// </summary>
        public void ChooseNew()
        {
            try
            {
                // Pressed while already chosen: switch off new-card mode and the confirmation
                // switches, and show the card details area again. The selections and ccIndex are
                // kept, and NoPaymentVisible ends up true.
                if (NewColor == Color.LightGreen)
                {
                    if (ccIndex > -1)
                    {
                        NoPaymentVisible = false;
                    }
                    else
                    {
                        NoPaymentVisible = true;
                    }
                    NewColor = defaultColor;
                    NewCreditCardIsVisible = false;
                    ConfirmPaymentEnabled = false;
                    ConfirmedSwitch = false;
                    PolicySwitch = false;
                    PaymentCardConfirmText = "Payment Type: \nNone";
                    BankColor = defaultColor;
                    CreditCardInfoVisible = true;
                    PaymentInfoVisible = true;
                    BankAccountVisible = false;
                    AccountInfoVisible = false;
                    NoPaymentVisible = true;
                }
                else
                {
                    // Turning on: both saved selections and ccIndex are cleared, so sending uses
                    // the typed card instead of a vault entry.
                    AccountInfoText = "Billing Information:";
                    CustCCListSelectedIndex = null;
                    CustBankListSelectedIndex = null;
                    NoPaymentVisible = false;
                    // CardEnding runs before the summary reset, because its setter writes its own
                    // text; the later assignment leaves the summary at None.
                    CardEnding = "";
                    ExpiresOn = "";
                    ccIndex = -1;
                    ConfirmedSwitch = false;
                    PolicySwitch = false;
                    ConfirmPaymentEnabled = false;
                    PaymentCardConfirmText = "Payment Type: \nNone";
                    NewCreditCardIsVisible = true;
                    BankColor = defaultColor;
                    ExistingColor = defaultColor;
                    NewColor = Color.LightGreen;
                    PickerVisible = false;
                    PaymentInfoVisible = true;
                    CreditCardInfoVisible = false;
                    PickerIndex = -1;
                    BankAccountVisible = false;
                    AccountInfoVisible = true;
                    // Setting the number to its own value runs its setter again, so a number typed
                    // earlier is shown in the summary; for example, a 16-digit number kept from
                    // before shows its last four characters.
                    CreditCardNumber = CreditCardNumber; // Refire
                    // Copies the customer's name and address into the billing fields again,
                    // replacing any earlier edits, and chooses the state or province position in
                    // the same way as at load.
                    BankFirstName = _loginModel.CustBillingQuickLookupList[_index].FirstName;
                    BankLastName = _loginModel.CustBillingQuickLookupList[_index].LastName;
                    BankStreetNumber = _loginModel.CustBillingQuickLookupList[_index].StreetNumber;
                    BankStreet = _loginModel.CustBillingQuickLookupList[_index].Street;
                    if (_loginModel.CustBillingQuickLookupList[_index].StreetLine2 != "")
                    {
                        BankStreet2 = _loginModel.CustBillingQuickLookupList[_index].StreetLine2;
                    }
                    else
                    {
                        BankStreet2 = "";
                    }
                    BankCity = _loginModel.CustBillingQuickLookupList[_index].City;
                    if (_stateListVisible)
                    {
                        if (_stateDictionary.Keys.Contains(_loginModel.CustBillingQuickLookupList[_index].State))
                        {
                            StateIndex = _stateDictionary[_loginModel.CustBillingQuickLookupList[_index].State];
                        }
                        else
                        {
                            StateIndex = 0;
                        }
                    }
                    else
                    {
                        if (_provinceDictionary.Keys.Contains(_loginModel.CustBillingQuickLookupList[_index].State))
                        {
                            ProvinceIndex = _provinceDictionary[_loginModel.CustBillingQuickLookupList[_index].State];
                        }
                        else
                        {
                            ProvinceIndex = 0;
                        }
                    }
                    BankZipCode = _loginModel.CustBillingQuickLookupList[_index].ZipCode;
                    
                    // Resets every row background in both lists; the self-assignments that follow
                    // make the bound lists redraw.
                    foreach (CustCCItemTemplate template in CustCCList)
                    {
                        template.BackgroundColor = SystemColors.MakePaymentColor;
                    }
                    foreach (CustCCItemTemplate template in CustBankAccountList)
                    {
                        template.BackgroundColor = SystemColors.MakePaymentColor;
                    }
                    CustBankAccountList = CustBankAccountList;
                    CustCCList = CustCCList;
                }
                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
            catch (Exception e)
            {
                EmailService.SendErrorLog(e.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, parameters);
            }
        }

        /// <summary>
        /// Switches bank mode on or off, following the same pattern as ChooseNew.
        /// </summary>
        public void ChooseBank()
        {
            try
            {
                // Pressed while already chosen: switch off bank mode and the confirmation
                // switches. The saved selection and ccIndex are kept, and NoPaymentVisible ends up
                // true.
                if (BankColor == Color.LightGreen)
                {
                    if (ccIndex > -1)
                    {
                        NoPaymentVisible = false;
                    }
                    else
                    {
                        NoPaymentVisible = true;
                    }
                    PaymentInfoVisible = false;
                    BankColor = defaultColor;
                    PickerVisible = false;
                    BankAccountVisible = false;
                    AccountInfoVisible = false;
                    ConfirmPaymentEnabled = false;
                    ConfirmedSwitch = false;
                    PolicySwitch = false;
                    PaymentCardConfirmText = "Payment Type: \nNone";
                    CreditCardInfoVisible = true;
                    PaymentInfoVisible = true;
                    NoPaymentVisible = true;
                }
                else
                {
                    // Turning on: the saved selections and ccIndex are cleared so that sending
                    // uses the typed account, and the account type goes back to -1. Unlike
                    // ChooseNew, this branch does not clear CardEnding.
                    AccountInfoText = "Account Info As It Appears On Check:";
                    CustCCListSelectedIndex = null;
                    CustBankListSelectedIndex = null;
                    ccIndex = -1;
                    ConfirmedSwitch = false;
                    PolicySwitch = false;
                    ConfirmPaymentEnabled = false;
                    BankAccountType = -1;
                    PaymentCardConfirmText = "Payment Type: \nNone";
                    NewCreditCardIsVisible = false;
                    NewColor = defaultColor;
                    ExistingColor = defaultColor;
                    BankColor = Color.LightGreen;
                    PickerVisible = false;
                    PaymentInfoVisible = true;
                    CreditCardInfoVisible = false;
                    PickerIndex = -1;
                    BankAccountVisible = true;
                    AccountInfoVisible = true;
                    // As in ChooseNew, the customer's address is copied in again, replacing any
                    // earlier edits.
                    BankFirstName = _loginModel.CustBillingQuickLookupList[_index].FirstName;
                    BankLastName = _loginModel.CustBillingQuickLookupList[_index].LastName;
                    BankStreetNumber = _loginModel.CustBillingQuickLookupList[_index].StreetNumber;
                    BankStreet = _loginModel.CustBillingQuickLookupList[_index].Street;
                    if (_loginModel.CustBillingQuickLookupList[_index].StreetLine2 != "")
                    {
                        BankStreet2 = _loginModel.CustBillingQuickLookupList[_index].StreetLine2;
                    }
                    else
                    {
                        BankStreet2 = "";
                    }
                    BankCity = _loginModel.CustBillingQuickLookupList[_index].City;
                    if (_stateListVisible)
                    {
                        if (_stateDictionary.Keys.Contains(_loginModel.CustBillingQuickLookupList[_index].State))
                        {
                            StateIndex = _stateDictionary[_loginModel.CustBillingQuickLookupList[_index].State];
                        }
                        else
                        {
                            StateIndex = 0;
                        }
                    }
                    else
                    {
                        if (_provinceDictionary.Keys.Contains(_loginModel.CustBillingQuickLookupList[_index].State))
                        {
                            ProvinceIndex = _provinceDictionary[_loginModel.CustBillingQuickLookupList[_index].State];
                        }
                        else
                        {
                            ProvinceIndex = 0;
                        }
                    }
                    BankZipCode = _loginModel.CustBillingQuickLookupList[_index].ZipCode;
                    // Row colours are reset and the lists reassigned so the views redraw.
                    foreach (CustCCItemTemplate template in CustCCList)
                    {
                        template.BackgroundColor = SystemColors.MakePaymentColor;
                    }
                    CustCCList = CustCCList;
                    foreach (CustCCItemTemplate template in CustBankAccountList)
                    {
                        template.BackgroundColor = SystemColors.MakePaymentColor;
                    }
                    CustBankAccountList = CustBankAccountList;
                    
                }
                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
            catch (Exception e)
            {
                EmailService.SendErrorLog(e.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, parameters);
            }
        }

        public void PayFullAmount()
        {
            try
            {
                // The button is LightGreen in custom-amount mode, so this branch goes back to
                // paying the full amount and locks the entry.
                if (FullAmountBackground == Color.LightGreen)
                {
                    FullAmountBackground = Color.LightGray;
                    // As on load, a budget account is reset from TotalDue and any other account
                    // from Balance; DiscountedTotal is used whenever a discount exists.
                    if ((!_loginModel.CustBillingQuickLookupList[_index].IsBudget && _loginModel.CustBillingQuickLookupList[_index].Balance < 0) || (_loginModel.CustBillingQuickLookupList[_index].IsBudget && _loginModel.CustBillingQuickLookupList[_index].TotalDue < 0))
                    {
                        PayAmount = "0.00";
                    }
                    else if (_loginModel.CustBillingQuickLookupList[_index].Discount != 0)
                    {
                        PayAmount = $"{_loginModel.CustBillingQuickLookupList[_index].DiscountedTotal:0.00}";

                    }
                    else if (_loginModel.CustBillingQuickLookupList[_index].IsBudget)
                    {
                        PayAmount = $"{_loginModel.CustBillingQuickLookupList[_index].TotalDue:0.00}";
                    }
                    else
                    {
                        PayAmount = $"{_loginModel.CustBillingQuickLookupList[_index].Balance:0.00}";
                    }

                    PayAmountEnabled = false;
                    // Validation runs again because the amount may have changed from a typed value
                    // to the full amount.
                    ConfirmedSwitchEnabled = CheckInvalidInformation();
                }
                else
                {
                    // Custom-amount mode: the entry is unlocked and the view is asked to focus it.
                    // Validation still runs on the amount as it stands.
                    FullAmountBackground = Color.LightGreen;
                    PayAmountEnabled = true;
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<int, phoneApp.Views.PaymentView>(1); // Focus on amount entry.
                    ConfirmedSwitchEnabled = CheckInvalidInformation();
                }
            }
            catch(Exception e)
            {
                EmailService.SendErrorLog(e.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, parameters);
            }
        }

        /// <summary>
        /// Command target: the command needs a void method, so this one only awaits the Task
        /// version, which catches its own errors.
        /// </summary>
        async public void ConfirmPayment()
        {
            await ConfirmPaymentAsync();
        }

        /// <summary>
        /// Marks that the user has tried to submit, validates, and on success builds the request,
        /// sends it and acts on the reply status. On invalid input it only shows the error summary.
        /// </summary>
        async public Task ConfirmPaymentAsync()
        {
            try
            {
                // From here on, every validation run flags fields, including the runs triggered by
                // the mode toggles and the email switch.
                hasAttemptedSubmission = true;
                ConfirmedSwitchEnabled = CheckInvalidInformation();
                // The freshly computed validation result decides whether to send.
                if (ConfirmedSwitchEnabled)
                {
                    //Prepare all of the parameters.
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    // Each key is added once on every path, because Dictionary.Add throws for a
                    // key already present. The only key written a second time, "state", is changed
                    // through the indexer.
                    parameters.Add("pidCB", _loginModel.CustBillingQuickLookupList[_index].PIDCustBilling.ToString());
                    parameters.Add("custNum", _loginModel.CustBillingQuickLookupList[_index].CustNum);
                    // Thousands separators are removed before sending, so for example "1,250.00"
                    // becomes "1250.00"; PayAmount itself is changed too. The amount is sent with
                    // a decimal point whatever the device's culture.
                    PayAmount = PayAmount.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, "");
                    parameters.Add("payAmount", decimal.Parse(PayAmount).ToString(CultureInfo.InvariantCulture));
                    // ccType is the PIDzPaymentMethod of the company whose Name matches the picked
                    // entry. If a type is picked but no company matches, no ccType key is added at
                    // all.
                    if (PickerCardType > -1)
                    {

                        foreach (CCCompaniesEntity company in _model.CreditCardCompanies)
                        {
                            if (CCCompanies[PickerCardType] == company.Name)
                            {
                                parameters.Add("ccType", company.PIDzPaymentMethod.ToString());
                            }
                        }
                    }
                    else
                    {
                        parameters.Add("ccType", "");
                    }
                    // In new-card mode isCC is "true". Otherwise the type of the vault entry at
                    // ccIndex decides, and with no saved entry, as in bank mode, it is "false".
                    if (NewColor == Color.LightGreen)
                    {
                        parameters.Add("isCC", "true");
                    }
                    else
                    {
                        if (ccIndex != -1)
                        {
                            if (_model.CustCreditCardVault[ccIndex].FIDzBankAccountType == (int)OrderFuelCCType.CC)
                            {
                                parameters.Add("isCC", "true");
                            }
                            else
                            {
                                parameters.Add("isCC", "false");
                            }
                        }
                        else
                        {
                            parameters.Add("isCC", "false");
                        }
                    }
                    // Bank mode is tested first. The typed bank or card number is sent in full,
                    // while a saved method sends only the vault entry's LastFour.
                    if (BankAccountVisible)
                    {
                        parameters.Add("ccNum", BankAccountNumber);
                    }
                    else if (NewCreditCardIsVisible)
                    {
                        parameters.Add("ccNum", CreditCardNumber);
                    }
                    else
                    {
                        parameters.Add("ccNum", _model.CustCreditCardVault[ccIndex].LastFour);
                    }
                    // The routing number, bank account type, bank name and expiration values are
                    // sent in every mode, whether or not the active form uses them.
                    parameters.Add("routingNo", RoutingNumber);
                    parameters.Add("bankAcctType", BankAccountType.ToString());
                    parameters.Add("bankN", BankName);
                    parameters.Add("expM", ExpirationMonth);
                    parameters.Add("expY", ExpirationYear);
                    // payT follows the same decision as isCC: "CC" for a new card or a saved card,
                    // and "eCheck" otherwise.
                    if (NewColor == Color.LightGreen)
                    {
                        parameters.Add("payT", "CC");
                    }
                    else
                    {
                        if (ccIndex != -1)
                        {
                            if (_model.CustCreditCardVault[ccIndex].FIDzBankAccountType == (int)OrderFuelCCType.CC)
                            {
                                parameters.Add("payT", "CC");
                            }
                            else
                            {
                                parameters.Add("payT", "eCheck");
                            }
                        }
                        else
                        {
                            parameters.Add("payT", "eCheck");
                        }
                    }
                    parameters.Add("bnkAcctNum", BankAccountNumber);
                    parameters.Add("routingNum", RoutingNumber);
                    parameters.Add("fN", BankFirstName);
                    parameters.Add("lN", BankLastName);
                    parameters.Add("streetN", BankStreetNumber);
                    parameters.Add("street", BankStreet);
                    parameters.Add("city", BankCity);
                    // Starts empty and is then replaced by the code whose picker position equals
                    // the selected index; for example, StateIndex 4 gives "CA" and ProvinceIndex 8
                    // gives "ON". A position with no code, such as -1, leaves the value empty.
                    parameters.Add("state", "");
                    if (_stateListVisible)
                    {
                        foreach (string key in _stateDictionary.Keys)
                        {
                            if (_stateDictionary[key] == StateIndex)
                            {
                                parameters["state"] = key;
                            }
                        }
                    }
                    else
                    {
                        foreach (string key in _provinceDictionary.Keys)
                        {
                            if (_provinceDictionary[key] == ProvinceIndex)
                            {
                                parameters["state"] = key;
                            }
                        }
                    }
                    
                    parameters.Add("zipCode", BankZipCode);
                    // The values of system settings 30, 20 and 37 are passed through as they are.
                    parameters.Add("useCCV", _model.GetSystemSettingsValue(_loginModel.SystemSettings, 30));
                    parameters.Add("sysPayMeth", _model.GetSystemSettingsValue(_loginModel.SystemSettings, 20));
                    // A saved method sends its vault entry's VaultID; new-card and bank modes send
                    // an empty value.
                    if (ccIndex > -1)
                    {
                        parameters.Add("vaultID", _model.CustCreditCardVault[ccIndex].VaultID);
                    }
                    else
                    {
                        parameters.Add("vaultID", "");
                    }

                    parameters.Add("useMultipleAccounts", _model.GetSystemSettingsValue(_loginModel.SystemSettings, 37));
                    parameters.Add("FIDCompany", _loginModel.CustBillingQuickLookupList[_index].FIDCompany.ToString());
                    parameters.Add("fidLoginUser", _loginModel.CustBillingQuickLookupList[_index].FIDLoginUser.ToString());
                    parameters.Add("description", PaymentNotes);
                    // The receipt address is sent when the switch is visible and on, or when the
                    // switch is hidden; otherwise an empty value is sent.
                    if (EmailSwitchVisible && EmailSwitch || !EmailSwitchVisible)
                    {
                        parameters.Add("tmpEmailAddress", EmailReceipt);
                    }
                    else
                    {
                        parameters.Add("tmpEmailAddress", "");
                    }
                    // bool.ToString gives "True" or "False" for bank and new-card modes, while a
                    // saved method sends the literal "false".
                    if (BankColor == Color.LightGreen)
                    {
                        parameters.Add("isDefault", (BankMethodSwitch).ToString());
                    }
                    else if (NewColor == Color.LightGreen)
                    {
                        parameters.Add("isDefault", (CCMethodSwitch).ToString());
                    }
                    else
                    {
                        parameters.Add("isDefault", "false");
                    }
                    // These values are fixed for this screen. feeAcknowledged starts as "false"
                    // and changes only after the user accepts a fee.
                    parameters.Add("authType", "AUTH_CAPTURE");
                    parameters.Add("fromFuelOrder", "false");
                    parameters.Add("addressLine1Del", "");
                    parameters.Add("addressLine2Del", "");
                    parameters.Add("addressLine3Del", "");
                    parameters.Add("isFill", "false");
                    parameters.Add("paymentNote", PaymentNotes);
                    parameters.Add("taxes", "0");
                    parameters.Add("feeAcknowledged", "false");
                    // isDebit comes from the vault entry when a saved method is chosen. New-card
                    // and bank modes clear ccIndex, so they send "false".
                    parameters.Add("isDebit", (ccIndex != -1) ? _model.CustCreditCardVault[ccIndex].IsDebit.ToString() : "false");
                    
                    //Send payment
                    IsBusy = true;
                    // The busy state ends once the first reply arrives, but ActivityColor stays
                    // red until a success path sets it.
                    ActivityColor = Color.Red;
                    PaymentEntity entity = await _model.SendPayment(parameters);
                    IsBusy = false;

                    // When a fee is required, the fee text is parsed with the invariant culture
                    // and shown in local currency format; for example, "1.95" appears as "$1.95"
                    // on a US device. Accepting the fee resends the same request with
                    // feeAcknowledged set to "true", and that reply is the one checked below.
                    if(entity.feeRequired == "1")
                    {
                        bool response = await App.Current.MainPage.DisplayAlert("Payment Fee", "The selected payment method is subject to a fee of " + double.Parse(entity.feeAmount, CultureInfo.InvariantCulture).ToString("C") + ". Click 'OK' to accept the fee and process your payment. Otherwise, click 'Cancel'.",
                            "OK", "Cancel");
                        if (response)
                        {
                            IsBusy = true;
                            parameters["feeAcknowledged"] = "true";
                            entity = await _model.SendPayment(parameters);
                        }
                        else
                        {
                            // Cancelling the fee ends the attempt here with no further message.
                            return;
                        }
                    }

                    IsBusy = false;
                    // The check is case-sensitive, so any status containing "Success" counts as
                    // paid, while a status of "success" falls through to the last branch as an
                    // unknown reason.
                    if (entity.Status.Contains("Success"))
                    {
                        IsBusy = true;
                        ActivityColor = Color.LightGreen;
                        // Index is saved before the customer list is replaced and written back
                        // afterwards, so it keeps its earlier value whatever the assignment does.
                        int index = _loginModel.Index;
                        _loginModel.CustBillingQuickLookupList = await _model.GetCustBillingQuickLookupList(_loginModel.UserName);
                        _loginModel.Index = index;
                        IsBusy = false;
                        await Application.Current.MainPage.DisplayAlert("Payment Successful", "Your payment went through successfully.", "OK");
                        // After returning to the root page, the refreshed LoginModel is sent only
                        // to HomeViewModel recipients so that the home screen can update.
                        await Application.Current.MainPage.Navigation.PopToRootAsync();
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<LoginModel, HomeViewModel>(_loginModel);
                    }
                    else if (entity.Status == "ERROR")
                    {
                        if (entity.ErrorMessage != "")
                        {
                            if (entity.ErrorMessage.ToUpper().Contains("RECEIPT")) // if an email receipt error occurs, it means the payment was successful.
                            {
                                // The payment has gone through. If the user asked for a receipt,
                                // the receipt error is logged and shown; otherwise the usual
                                // success message is shown. Either way the customer list is
                                // refreshed and the app returns home.
                                if (EmailSwitch)
                                {
                                    await EmailService.SendErrorLog(entity.ErrorReason, false);
                                    await Application.Current.MainPage.DisplayAlert("Error!", entity.Status + ": " + entity.ErrorMessage, "OK");
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert("Payment Successful", "Your payment went through successfully.", "OK");
                                }
                                IsBusy = true;
                                ActivityColor = Color.LightGreen;
                                int index = _loginModel.Index;
                                _loginModel.CustBillingQuickLookupList = await _model.GetCustBillingQuickLookupList(_loginModel.UserName);
                                _loginModel.Index = index;
                                IsBusy = false;
                                await Application.Current.MainPage.Navigation.PopToRootAsync();
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<LoginModel, HomeViewModel>(_loginModel);
                            }
                            else
                            {
                                ActivityColor = Color.Red;
                                IsBusy = false;
                                await EmailService.SendErrorLog(entity.ErrorReason, false);
                                await Application.Current.MainPage.DisplayAlert("Error!", entity.Status + ": Unknown Reason.", "OK");
                            }

                            // Ends the error case in the red, idle state; after the receipt path
                            // the app has already navigated away.
                            ActivityColor = Color.Red;
                            IsBusy = false;
                        }
                        else
                        {
                            ActivityColor = Color.Red;
                            IsBusy = false;
                            await EmailService.SendErrorLog(entity.ErrorReason, false);
                            await Application.Current.MainPage.DisplayAlert("Error!", entity.Status + ": Unknown Reason.", "OK");
                        }
                    }
                    else if (entity.Status == "Declined")
                    {
                        ActivityColor = Color.Red;
                        IsBusy = false;
                        // ErrorReason is shown first, then ErrorMessage, and a generic text only
                        // when both are empty.
                        if (entity.ErrorReason != "")
                        {
                            await Application.Current.MainPage.DisplayAlert("Error!", entity.Status + ": " + entity.ErrorReason, "OK");
                        }
                        else if (entity.ErrorMessage != "")
                        {
                            await Application.Current.MainPage.DisplayAlert("Error!", entity.Status + ": " + entity.ErrorMessage, "OK");
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Error!", entity.Status + ": Unknown Reason.", "OK");
                        }
                    }
                    else if (entity.Status.ToUpper() == "INVALIDREQUEST")
                    {
                        // The comparison ignores case. In this dialog OK is the accept button and
                        // "More Information" is the cancel button, so the result is false when
                        // more information is wanted.
                        bool response = await Application.Current.MainPage.DisplayAlert("Account Verification",
                            "Our payment processor, BillingTree, cannot validate your bank account information.  Please use a different form of payment to complete your transaction.",
                            "OK", "More Information");
                        
                        if (!response) // More information was requested.
                        {
                            IsBusy = false;
                            await Application.Current.MainPage.Navigation.PushAsync(new phoneApp.ViewModels.Views.GIACTMoreInfoView());
                        }
                        else
                        {
                            IsBusy = false;
                        }
                    }
                    else
                    {
                        // Any other status, including a null-free one not handled above, gets the
                        // generic message.
                        ActivityColor = Color.Red;
                        IsBusy = false;
                        await Application.Current.MainPage.DisplayAlert("Error!", entity.Status + ": Unknown Reason.", "OK");
                    }
                }
                else
                {
                    // Shows the summary of the fields that CheckInvalidInformation has just
                    // flagged.
                    ErrorMessagesVisible = true;
                }
            }
            catch (Exception e)
            {
                // This also catches failed parsing; for example, a PayAmount of "abc" makes
                // decimal.Parse throw, and the user sees the sending error.
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong while sending the payment, if this problem persists please contact support.", "OK");
                await EmailService.SendErrorLog(e.ToString(), false);
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, parameters);
            }
        }

        public void Continue()
        {
            // The counter is never reset, so each press sends the next number to PaymentView
            // recipients. PayFullAmount uses the same int channel to send 1.
            currentPage++;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<int, phoneApp.Views.PaymentView>(currentPage);
        }
        /// <summary>
        /// Function that determians if the user has entered all of the required fields correctly
        /// </summary>
        public bool CheckInvalidInformation()
        {
            try
            {
                // Before the first submit attempt, nothing is checked or flagged and the result is
                // true.
                if (!hasAttemptedSubmission)
                {
                    return true;
                }
                // Reset visible flags.
                ExpirationMonthVisible = false;
                ExpirationYearVisible = false;
                BankAccountTypeVisible = false;
                RoutingNumberVisible = false;
                BankAccountNumberVisible = false;
                BankNameVisible = false;
                BankAccountFirstNameVisible = false;
                BankAccountLastNameVisible = false;
                BankAccountStreetNumberVisible = false;
                BankAccountStreetVisible = false;
                BankAccountCityVisible = false;
                BankAccountStateVisible = false;
                BankAccountZipCodeVisible = false;
                CreditCardNumberVisible = false;
                ErrorMessageVisible = false;
                CreditCardTypeVisible = false;
                PayAmountVisible = false;
                // Clearing both switches through their setters also clears ConfirmPaymentEnabled,
                // so after any check the user has to confirm again.
                ConfirmedSwitch = false;
                PolicySwitch = false;
                NoPaymentVisible = false;
                EmailVisible = false;
                CreditCardTypeNumberVisible = false;
                double amount = 0;
                bool response = true;
                int checkDigit = -1;
                // checkDigit takes the FIDccType of the company whose Name matches the picked
                // entry; when several match, the last one wins.
                if(PickerCardType != -1)
                {
                    foreach (CCCompaniesEntity company in _model.CreditCardCompanies)
                    {
                        if (CCCompanies[PickerCardType] == company.Name)
                        {
                            checkDigit = company.FIDccType;
                        }
                    }
                }
                // Type check against the leading digit(s) of the number while the new-card form
                // is open. checkDigit holds the FIDccType of the chosen company, or -1 when no
                // type is picked, in which case every non-empty number fails here.
                if (NewColor == Color.LightGreen && CreditCardNumber.Length > 1)
                {
                    // With two or more characters, a leading 3 needs a 4 or 7 next and a
                    // checkDigit of 1, so "37" with type 1 passes while "36" fails. A leading 4
                    // needs 2, a 5 needs 3 and a 6 needs 4, and any other first character fails.
                    // Each outcome sets the flag and overwrites response.
                    if(CreditCardNumber[0] == '3')
                    {
                        if((CreditCardNumber[1] == '4' || CreditCardNumber[1] == '7') && checkDigit == 1)
                        {
                            CreditCardTypeNumberVisible = false;
                            response = true;
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            response = false;
                        }
                    }
                    else if (CreditCardNumber[0] == '4')
                    {
                        if (checkDigit == 2)
                        {
                            CreditCardTypeNumberVisible = false;
                            response = true;
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            response = false;
                        }
                    }
                    else if (CreditCardNumber[0] == '5')
                    {
                        if (checkDigit == 3)
                        {
                            CreditCardTypeNumberVisible = false;
                            response = true;
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            response = false;
                        }
                    }
                    else if (CreditCardNumber[0] == '6')
                    {
                        if (checkDigit == 4)
                        {
                            CreditCardTypeNumberVisible = false;
                            response = true;
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            response = false;
                        }
                    }
                    else
                    {
                        CreditCardTypeNumberVisible = true;
                        response = false;
                    }
                }
                else if (NewColor == Color.LightGreen && CreditCardNumber.Length > 0)
                {
                    // With a single character the same rules apply without the 3 case, so a lone
                    // "3" fails until a second digit is typed.
                    if (CreditCardNumber[0] == '4')
                    {
                        if (checkDigit == 2)
                        {
                            CreditCardTypeNumberVisible = false;
                            response = true;
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            response = false;
                        }
                    }
                    else if (CreditCardNumber[0] == '5')
                    {
                        if (checkDigit == 3)
                        {
                            CreditCardTypeNumberVisible = false;
                            response = true;
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            response = false;
                        }
                    }
                    else if (CreditCardNumber[0] == '6')
                    {
                        if (checkDigit == 4)
                        {
                            CreditCardTypeNumberVisible = false;
                            response = true;
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            response = false;
                        }
                    }
                    else
                    {
                        CreditCardTypeNumberVisible = true;
                        response = false;
                    }
                }
                // Covers saved-method mode and also the state with no mode chosen. Without a saved
                // entry it fails and flags the missing payment, and it still checks the amount and
                // email.
                if (NewColor != Color.LightGreen && BankColor != Color.LightGreen)
                {
                    if (ccIndex == -1)
                    {
                        response = false;
                        NoPaymentVisible = true;
                        if (!ErrorMessageVisible)
                        {
                            ErrorMessageVisible = true;
                        }
                    }
                    // The amount is parsed with the device culture. Text that cannot be parsed
                    // leaves amount at 0, so "abc" and "0.00" are both flagged.
                    double.TryParse(PayAmount, out amount);
                    if (amount == 0)
                    {
                        if (!ErrorMessageVisible)
                        {
                            ErrorMessageVisible = true;
                        }
                        response = false;
                        PayAmountVisible = true;
                    }
                    if ((EmailSwitchVisible && EmailSwitch || !EmailSwitchVisible) && !CheckValidEmail(EmailReceipt))
                    {
                        if (!ErrorMessageVisible)
                        {
                            ErrorMessageVisible = true;
                        }
                        EmailVisible = true;
                        response = false;
                    }
                }
                else
                {
                    // Run checks on new credit card.
                    if (NewColor == Color.LightGreen)
                    {
                        // Checks for new-card mode: a card type must be picked and a month
                        // entered.
                        if (_pickerCardType < 0)
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            CreditCardTypeVisible = true;
                            response = false;
                        }
                        if (_expirationMonth.Length > 0)
                        {
                            // The month must be between 1 and 12; "12" passes, while "0" and "13"
                            // fail. Text that is not a number, such as "ab", throws, and the catch
                            // below makes the result false.
                            if (int.Parse(_expirationMonth) < 1 || int.Parse(_expirationMonth) > 12)
                            {
                                if (!ErrorMessageVisible)
                                {
                                    ErrorMessageVisible = true;
                                }
                                ExpirationMonthVisible = true;
                                response = false;
                            }
                        }
                        else
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            ExpirationMonthVisible = true;
                            response = false;
                        }
                        if (_expirationYear.Length > 0)
                        {
                            // The year is compared as two digits against the current two-digit
                            // year; for example 24 entered while "yy" gives 25 fails. A four-digit
                            // year such as 2025 always passes this test because it is larger. In the
                            // current year a month already past fails.
                            if (CheckCardExpired(_expirationYear, _expirationMonth))
                            {
                                if (!ErrorMessageVisible)
                                {
                                    ErrorMessageVisible = true;
                                }
                                ExpirationYearVisible = true;
                                response = false;
                            }
                        }
                        else
                        {
                            // An empty year is flagged without calling the expiry check.
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            ExpirationYearVisible = true;
                            response = false;
                        }
                        // Only a minimum of 16 digits, or 15 for a number starting with 34 or 37,
                        // is enforced; longer numbers pass this check.
                        if (_creditCardNumber.Length < (_creditCardNumber.StartsWith("34") || _creditCardNumber.StartsWith("37") ? 15 : 16))
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            CreditCardNumberVisible = true;
                            response = false;
                        }
                        // A second type check, against the picked company's ccCheckDigit: the
                        // first character of the number must equal that value as text. For
                        // example, a ccCheckDigit of 4 accepts "4111…" and rejects "5111…". A
                        // failure flags the type field, not the number.
                        if (_creditCardNumber.Length > 0)
                        {
                            if (PickerCardType > -1)
                            {
                                foreach (CCCompaniesEntity company in _model.CreditCardCompanies)
                                {
                                    if (CCCompanies[PickerCardType] == company.Name)
                                    {
                                        if (CreditCardNumber[0].ToString() != company.ccCheckDigit.ToString())
                                        {
                                            if (!ErrorMessageVisible)
                                            {
                                                ErrorMessageVisible = true;
                                            }
                                            CreditCardTypeVisible = true;
                                            response = false;
                                        }
                                    }
                                }
                            }
                        }
                        // Both modes flag a zero or unreadable amount, in the same way as the
                        // saved-method branch.
                        double.TryParse(PayAmount, out amount);
                        if (amount == 0)
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            response = false;
                            PayAmountVisible = true;
                        }
                        if ((EmailSwitchVisible && EmailSwitch || !EmailSwitchVisible) && !CheckValidEmail(EmailReceipt))
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            EmailVisible = true;
                            response = false;
                        }
                    }
                    // Run checks on bank account
                    else if (BankColor == Color.LightGreen)
                    {
                        // Checks for bank mode: an account type must be chosen, the routing number
                        // must have at least 9 characters and the account number at least 4. Only
                        // minimum lengths are checked, not digits.
                        if (_bankAccountType < 0)
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountTypeVisible = true;
                            response = false;
                        }
                        if (_routingNumber.Length < 9)
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            RoutingNumberVisible = true;
                            response = false;
                        }
                        if (_bankAccountNumber.Length < 4)
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountNumberVisible = true;
                            response = false;
                        }
                        // Each required text field is compared only with an empty string; a field
                        // containing only spaces passes.
                        if (_bankName == "")
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankNameVisible = true;
                            response = false;
                        }
                        if (_bankFirstName == "")
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountFirstNameVisible = true;
                            response = false;
                        }
                        if (_bankLastName == "")
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountLastNameVisible = true;
                            response = false;
                        }
                        if (_bankStreetNumber == "")
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountStreetNumberVisible = true;
                            response = false;
                        }
                        if (_bankStreet == "")
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountStreetVisible = true;
                            response = false;
                        }
                        if (_bankCity == "")
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountCityVisible = true;
                            response = false;
                        }
                        // The state or province position is checked only against the list that
                        // GetUnitOfMeasurement made visible; any negative position fails.
                        if (_stateListVisible)
                        {
                            if (_stateIndex < 0)
                            {
                                if (!ErrorMessageVisible)
                                {
                                    ErrorMessageVisible = true;
                                }
                                BankAccountStateVisible = true;
                                response = false;
                            }
                        }
                        else
                        {
                            if (_provinceIndex < 0)
                            {
                                if (!ErrorMessageVisible)
                                {
                                    ErrorMessageVisible = true;
                                }
                                BankAccountStateVisible = true;
                                response = false;
                            }
                        }
                        if (_bankZipCode == "")
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountZipCodeVisible = true;
                            response = false;
                        }
                        double.TryParse(PayAmount, out amount);
                        if (amount == 0)
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            response = false;
                            PayAmountVisible = true;
                        }
                        if ((EmailSwitchVisible && EmailSwitch || !EmailSwitchVisible) && !CheckValidEmail(EmailReceipt))
                        {
                            if (!ErrorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            EmailVisible = true;
                            response = false;
                        }
                    }
                }
                // Repeats the email check for every mode, so the saved-method and no-mode case is
                // also covered here.
                if ((EmailSwitchVisible && EmailSwitch || !EmailSwitchVisible) && !CheckValidEmail(EmailReceipt))
                {
                    if (!ErrorMessageVisible)
                    {
                        ErrorMessageVisible = true;
                    }
                    EmailVisible = true;
                    response = false;
                }
                // A final zero-amount guard that sets no flag of its own.
                double.TryParse(PayAmount, out amount);
                if(amount == 0)
                {
                    response = false;
                }
                return response;
            }
            catch(Exception e)
            {
                // Any exception during validation is logged, shown and tracked, and it counts as
                // invalid input.
                EmailService.SendErrorLog(e.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, parameters);
                return false;
            }
        }
        /// <summary>
        /// Each value is a picker position used in both directions: from code to position when the
        /// customer loads, and from position to code when sending. The constructor calls this once,
        /// and a second call would throw on the first duplicate key.
        /// </summary>
        private void PopulateProvinceDictionary()
        {
            _provinceDictionary.Add("AB", 0);
            _provinceDictionary.Add("BC", 1);
            _provinceDictionary.Add("MB", 2);
            _provinceDictionary.Add("NB", 3);
            _provinceDictionary.Add("NL", 4);
            _provinceDictionary.Add("NS", 5);
            _provinceDictionary.Add("NT", 6);
            _provinceDictionary.Add("NU", 7);
            _provinceDictionary.Add("ON", 8);
            _provinceDictionary.Add("PE", 9);
            _provinceDictionary.Add("QC", 10);
            _provinceDictionary.Add("SK", 11);
            _provinceDictionary.Add("YT", 12);
        }
        /// <summary>
        /// Same scheme as the province dictionary: 50 codes in alphabetical order at positions 0 to
        /// 49.
        /// </summary>
        private void PopulateStateDictionary()
        {
            _stateDictionary.Add("AK", 0);
            _stateDictionary.Add("AL", 1);
            _stateDictionary.Add("AR", 2);
            _stateDictionary.Add("AZ", 3);
            _stateDictionary.Add("CA", 4);
            _stateDictionary.Add("CO", 5);
            _stateDictionary.Add("CT", 6);
            _stateDictionary.Add("DE", 7);
            _stateDictionary.Add("FL", 8);
            _stateDictionary.Add("GA", 9);
            _stateDictionary.Add("HI", 10);
            _stateDictionary.Add("IA", 11);
            _stateDictionary.Add("ID", 12);
            _stateDictionary.Add("IL", 13);
            _stateDictionary.Add("IN", 14);
            _stateDictionary.Add("KS", 15);
            _stateDictionary.Add("KY", 16);
            _stateDictionary.Add("LA", 17);
            _stateDictionary.Add("MA", 18);
            _stateDictionary.Add("MD", 19);
            _stateDictionary.Add("ME", 20);
            _stateDictionary.Add("MI", 21);
            _stateDictionary.Add("MN", 22);
            _stateDictionary.Add("MO", 23);
            _stateDictionary.Add("MS", 24);
            _stateDictionary.Add("MT", 25);
            _stateDictionary.Add("NC", 26);
            _stateDictionary.Add("ND", 27);
            _stateDictionary.Add("NE", 28);
            _stateDictionary.Add("NH", 29);
            _stateDictionary.Add("NJ", 30);
            _stateDictionary.Add("NM", 31);
            _stateDictionary.Add("NV", 32);
            _stateDictionary.Add("NY", 33);
            _stateDictionary.Add("OH", 34);
            _stateDictionary.Add("OK", 35);
            _stateDictionary.Add("OR", 36);
            _stateDictionary.Add("PA", 37);
            _stateDictionary.Add("RI", 38);
            _stateDictionary.Add("SC", 39);
            _stateDictionary.Add("SD", 40);
            _stateDictionary.Add("TN", 41);
            _stateDictionary.Add("TX", 42);
            _stateDictionary.Add("UT", 43);
            _stateDictionary.Add("VA", 44);
            _stateDictionary.Add("VT", 45);
            _stateDictionary.Add("WA", 46);
            _stateDictionary.Add("WI", 47);
            _stateDictionary.Add("WV", 48);
            _stateDictionary.Add("WY", 49);
        }
        /// <summary>
        /// Looks for a saved card that matches the new card being typed, returning its
        /// PIDCustomerCreditCard, or -1 when there is no match.
        /// </summary>
        private int CheckDuplicateCC()
        {
            foreach(CustCreditCardVaultEntity entity in _model.CustCreditCardVault)
            {
                // if new credit card
                if(entity.FIDzBankAccountType == (int)OrderFuelCCType.CC && CreditCardNumber.Length > 4)
                {
                    if (PickerCardType < 0)
                    {
                        return -1; // Return out early if we havent selected a pick card type.
                    }
                    // A match needs the same company name, the same last four, an expiration month
                    // equal to "MM" and a year equal to "yy". For example, an expiry in March 2027
                    // matches "03" and "27", but not "3" or "2027".
                    string lastFourTemp = CreditCardNumber.Substring(CreditCardNumber.Length - 4);
                    // Duplicate CCV in system.
                    if (entity.InventoryItemName == CCCompanies[PickerCardType] && entity.LastFour == lastFourTemp && entity.ExpirationDate.ToString("MM") == ExpirationMonth && entity.ExpirationDate.ToString("yy") == ExpirationYear)
                    {
                        return entity.PIDCustomerCreditCard;
                    }
                }
            }
            return -1;
        }
        private int CheckDuplicateBank()
        {
            // Compares entries whose FIDzBankAccountType is anything other than 1 once more than 4
            // digits are typed. It matches on the routing number and the last four digits of the
            // account, so "123456789" is compared as "6789", and it returns the first match's id
            // or -1.
            foreach (CustCreditCardVaultEntity entity in _model.CustCreditCardVault)
            {
                // if new bank
                if (entity.FIDzBankAccountType != 1 && BankAccountNumber.Length > 4)
                {
                    // Duplicate Bank in system.
                    if (entity.RoutingNumber == RoutingNumber && entity.LastFour == BankAccountNumber.Substring(BankAccountNumber.Length - 4))
                    {
                        return entity.PIDCustomerCreditCard;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Subscribes this instance to LoginModel, int and string messages; the string "Unregister"
        /// undoes all three registrations. Messages sent with PaymentView as the target type, as
        /// PayFullAmount and Continue do, go to that type and not to these handlers.
        /// </summary>
        public void Register()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<LoginModel>(this, (action) =>
            {
                // The LoginModel handler is async void, so this call returns at its first await
                // and errors are handled inside it.
                ReceiveMessage(action);
            });
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<int>(this, (action) =>
            {
                // The int overload returns a Task that is not awaited here; its own catch reports
                // any failure.
                ReceiveMessage(action);
            });
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<string>(this, async (action) =>
            {
                // Only the string handler awaits, so a command such as "Duplicates" finishes its
                // dialog within this delegate.
                await ReceiveMessage(action);
            });
        }
    }

 
}
