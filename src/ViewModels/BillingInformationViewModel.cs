/*
 * Drives a billing page that shows one customer's balance and aging, lists that customer's saved
 * cards and bank accounts, and lets the user pick a saved method, enter a new card, or enter a new
 * bank account, then save or delete it through BillingInformationModel. Register subscribes the
 * view model to the MvvmLight Messenger for three message types. A LoginModel message loads the
 * customer once, an int message selects a tapped saved row, and a string message validates, checks
 * for duplicates, navigates or unregisters. The active entry mode is kept in colors: NewColor,
 * BankColor or ExistingColor set to LightGreen marks that mode, and a non-null selected-row object
 * marks a saved method. CheckInvalidInformation decides ConfirmedSwitchEnabled, but only after the
 * first submission attempt. After a successful save or delete, the loaded flag is cleared and the
 * load handler runs again to rebuild the lists.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.AppCenter.Crashes;
using phoneApp.Business_Entities;
using phoneApp.ListviewTemplates;
using phoneApp.Models;
using phoneApp.Services;
using phoneApp.StaticProperties;
using phoneApp.ViewModels.Views;
using phoneApp.Views;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static phoneApp.StaticProperties.SystemColors;

namespace phoneApp.ViewModels
{
    /// <summary>
    /// Busy state is shown by setting IsBusy to true with ActivityColor Red, and cleared with
    /// ActivityColor LightGreen and IsBusy false. The constructor, load, save and delete paths all
    /// keep that pairing. Every user action ends by storing CheckInvalidInformation's result in
    /// ConfirmedSwitchEnabled, so the confirm switch follows the latest validation.
    /// </summary>
    public class BillingInformationViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts false, so CheckInvalidInformation returns true without raising any field error
        /// until the user first tries to submit. ConfirmPaymentAsync sets it to true and nothing in
        /// this class sets it back. From then on, every validation call checks the fields again and
        /// shows the error flags.
        /// </summary>
        private bool hasAttemptedSubmission;
        /// <summary>
        /// Backs ErrorMessagesVisible, which ConfirmPaymentAsync sets to true when a submission
        /// fails validation. It is separate from _errorMessageVisible, which
        /// CheckInvalidInformation clears and sets on every pass.
        /// </summary>
        private bool _errorMessagesVisible;
        public BillingInformationViewModel()
        {
            // Busy is raised and cleared inside the constructor itself, around the company lookup
            // and the dictionary setup.
            IsBusy = true;
            ActivityColor = Color.Red;
            // The model gets a reference to this view model. Later calls read the model's
            // CreditCardCompanies and CustCreditCardVault and call its Save and Delete.
            _model = new BillingInformationModel(this);

            // All three mode buttons start at defaultColor, meaning no mode is chosen. Mode checks
            // everywhere compare these colors against LightGreen, so a different highlight color
            // would break mode detection.
            ExistingColor = defaultColor;
            NewColor = defaultColor;
            BankColor = defaultColor;

            // This is the same "None" text that the mode methods and the CreditCardNumber setter
            // restore whenever no payment method is chosen.
            PaymentCardConfirmText = "Payment Type: \nNone";
            // Loads the card companies through the model. PickerCardType indexes CCCompanies, and
            // the validation and save paths match that name against _model.CreditCardCompanies.
            _model.GetCreditCardCompanies();
            // Both lookup tables must be filled before any load or mode change. ReceiveMessage,
            // ChooseNew and ChooseBank map the customer's State code to a picker index through
            // them, and ConfirmPaymentAsync maps the index back to a code.
            PopulateProvinceDictionary();
            PopulateStateDictionary();
            ActivityColor = Color.LightGreen;
            IsBusy = false;
        }

        /// <summary>
        /// Each of these expression-bodied properties builds a new DelegateCommand on every read.
        /// The commands carry no CanExecute condition, so enabling is left to bound properties such
        /// as ConfirmPaymentEnabled.
        /// </summary>
        public DelegateCommand ChooseExistingCommand => new DelegateCommand(ChooseExisting);
        public DelegateCommand ChooseNewCommand => new DelegateCommand(ChooseNew);
        public DelegateCommand ChooseBankCommand => new DelegateCommand(ChooseBank);
        public DelegateCommand PayFullAmountCommand => new DelegateCommand(PayFullAmount);
        public DelegateCommand ConfirmPaymentCommand => new DelegateCommand(ConfirmPayment);
        public DelegateCommand ContinueCommand => new DelegateCommand(Continue);
        public DelegateCommand DeleteCommand => new DelegateCommand(Delete);

        /// <summary>
        /// Every property in this block stores its backing field and then raises
        /// InvokePropertyChanged with its own name so bindings refresh. Setting the same value
        /// again still raises the event.
        /// </summary>
        public bool ErrorMessagesVisible { get => _errorMessagesVisible; set { _errorMessagesVisible = value; InvokePropertyChanged("ErrorMessagesVisible"); } }
        public string EditCards { get => _editCards; set { _editCards = value; InvokePropertyChanged("EditCards"); } }
        public string EditBanks { get => _editBanks; set { _editBanks = value; InvokePropertyChanged("EditBanks"); } }
        public bool ProvinceListVisible { get => _provinceListVisible; set { _provinceListVisible = value; InvokePropertyChanged("ProvinceListVisible"); } }
        public bool StateListVisible { get => _stateListVisible; set { _stateListVisible = value; InvokePropertyChanged("StateListVisible"); } }

        /// <summary>
        /// Set to true by CheckInvalidInformation when the first digits of the card number do not
        /// fit the FIDccType of the chosen company.
        /// </summary>
        public bool CreditCardTypeNumberVisible { get => _creditCardTypeNumberVisible; set { _creditCardTypeNumberVisible = value; InvokePropertyChanged("CreditCardTypeNumberVisible"); } }
        public bool DeleteButtonVisible { get => _deleteButtonVisible; set { _deleteButtonVisible = value; InvokePropertyChanged("DeleteButtonVisible"); } }
        /// <summary>
        /// Together with CCMethodSwitch, this reflects the primary status of the selected saved
        /// row. A primary row sets PrimaryEnabled to false and CCMethodSwitch to true, and a
        /// non-primary row does the opposite. ChooseNew resets it to true.
        /// </summary>
        public bool PrimaryEnabled { get => _primaryEnabled; set { _primaryEnabled = value; InvokePropertyChanged("PrimaryEnabled"); } }
        public bool ExistingIsVisible { get => _existingIsVisible; set { _existingIsVisible = value; InvokePropertyChanged("ExistingIsVisible"); } }
        public bool ExpirationVisible { get => _expirationVisible; set { _expirationVisible = value; InvokePropertyChanged("ExpirationVisible"); } }
        /// <summary>
        /// For a saved selection, this holds whether the row is primary (OrderToShow 1) and is sent
        /// as isPrimary. For a new card, it is sent as isDefault. ChooseNew clears it on every
        /// call.
        /// </summary>
        public bool CCMethodSwitch { get => _ccMethodSwitch; set { _ccMethodSwitch = value; InvokePropertyChanged("CCMethodSwitch"); } }
        /// <summary>
        /// Sent as isDefault only when bank mode (BankColor LightGreen) is active on a new entry.
        /// </summary>
        public bool BankMethodSwitch { get => _bankMethodSwitch; set { _bankMethodSwitch = value; InvokePropertyChanged("BankMethodSwitch"); } }
        /// <summary>
        /// AgingVisible and BudgetVisible are set as opposites during load. Budget accounts show
        /// the budget and non-budget amounts, and other accounts show the aging buckets.
        /// </summary>
        public bool AgingVisible { get => _agingVisible; set { _agingVisible = value; InvokePropertyChanged("AgingVisible"); } }
        public bool BudgetVisible { get => _budgetVisbile; set { _budgetVisbile = value; InvokePropertyChanged("BudgetVisible"); } }
        public string BudgetAmountDue { get => _budgetAmountDue; set { _budgetAmountDue = value; InvokePropertyChanged("BudgetAmountDue"); } }
        public string NonBudgetAmountDue { get => _nonBudgetAmountdue; set { _nonBudgetAmountdue = value; InvokePropertyChanged("NonBudgetAmountDue"); } }

        public bool CreditCardCompanyVisible { get => _creditCardCompanyVisible; set { _creditCardCompanyVisible = value; InvokePropertyChanged("CreditCardCompanyVisible"); } }
        public bool EmailVisible { get => _emailVisible; set { _emailVisible = value; InvokePropertyChanged("EmailVisible"); } }

        public string PaymentNotes { get => _paymentNotes; set { _paymentNotes = value; InvokePropertyChanged("PaymentNotes"); } }
        public bool CreditCardButtonVisible { get => _creditCardButtonVisible; set { _creditCardButtonVisible = value; InvokePropertyChanged("CreditCardButtonVisible"); } }
        public bool BankButtonVisible { get => _bankButtonVisible; set { _bankButtonVisible = value; InvokePropertyChanged("BankButtonVisible"); } }

        public bool AccountInfoVisible { get => _accountInfoVisible; set { _accountInfoVisible = value; InvokePropertyChanged("AccountInfoVisible"); } }
        /// <summary>
        /// Label over the name and address fields. ChooseNew sets "Billing Information:" and
        /// ChooseBank restores the check wording that the field starts with.
        /// </summary>
        public string AccountInfoText { get => _accountInfoText; set { _accountInfoText = value; InvokePropertyChanged("AccountInfoText"); } }

        /// <summary>
        /// Holds the selected CustCCItemTemplate row itself, not a number. ConfirmPaymentAsync
        /// casts it to read PIDCustomerCreditCard. Null means no saved card is selected. The mode
        /// methods set both selection objects to null when a new-entry mode opens.
        /// </summary>
        public object CustCCListSelectedIndex { get => _custCCListSelectedIndex; set { _custCCListSelectedIndex = value; InvokePropertyChanged("CustCCListSelectedIndex"); } }
        /// <summary>
        /// Same role for the bank list. Every branch that looks at both selections checks this one
        /// first, so a selected bank row takes precedence over a selected card row.
        /// </summary>
        public object CustBankListSelectedIndex { get => _custBankListSelectedIndex; set { _custBankListSelectedIndex = value; InvokePropertyChanged("CustBankListSelectedIndex"); } }


        public bool ExistingBankVisible { get => _existingBankVisible; set { _existingBankVisible = value; InvokePropertyChanged("ExistingBankVisible"); } }

        public bool ExistingCCVisible { get => _existingCCVisible; set { _existingCCVisible = value; InvokePropertyChanged("ExistingCCVisible"); } }

        public bool NoPaymentVisible { get => _noPaymentVisible; set { _noPaymentVisible = value; InvokePropertyChanged("NoPaymentVisible"); } }
        /// <summary>
        /// HeightRequest sizes the saved-card list and HeightRequest2 sizes the saved-bank list.
        /// Both are computed from the row counts at load.
        /// </summary>
        public double HeightRequest { get => _heightRequest; set { _heightRequest = value; InvokePropertyChanged("HeightRequest"); } }
        public double HeightRequest2 { get => _heightRequest2; set { _heightRequest2 = value; InvokePropertyChanged("HeightRequest2"); } }



        /// <summary>
        /// Both lists are replaced as a whole at load. ChooseNew and ChooseBank assign each list to
        /// itself after changing row colors, so that a change notification fires.
        /// </summary>
        public List<CustCCItemTemplate> CustCCList { get => _custCCList; set { _custCCList = value; InvokePropertyChanged("CustCCList"); } }
        public List<CustCCItemTemplate> CustBankAccountList { get => _custBankAccountList; set { _custBankAccountList = value; InvokePropertyChanged("CustBankAccountList"); } }
        /// <summary>
        /// Bound enable state of the confirm switch. It is assigned the result of
        /// CheckInvalidInformation after every action, so it stays true until a submission has been
        /// attempted.
        /// </summary>
        public bool ConfirmedSwitchEnabled { get => _confirmedSwitchEnabled; set { _confirmedSwitchEnabled = value; InvokePropertyChanged("ConfirmedSwitchEnabled"); } }


        public bool PayAmountVisible { get => _payAmountVisible; set { _payAmountVisible = value; InvokePropertyChanged("PayAmountVisible"); } }
        /// <summary>
        /// Index into CCCompanies for the chosen card type, with -1 meaning none. Validation, the
        /// duplicate check and the ccType parameter all look up CCCompanies[PickerCardType] by
        /// name.
        /// </summary>
        public int PickerCardType { get => _pickerCardType; set { _pickerCardType = value; InvokePropertyChanged("PickerCardType"); } }
        /// <summary>
        /// Field-error flags such as this one are cleared at the start of each validation pass and
        /// set again for each field that fails.
        /// </summary>
        public bool CreditCardTypeVisible { get => _creditCardTypeVisible; set { _creditCardTypeVisible = value; InvokePropertyChanged("CreditCardTypeVisible"); } }
        public bool CreditCardNumberVisible { get => _creditCardNumberVisible; set { _creditCardNumberVisible = value; InvokePropertyChanged("CreditCardNumberVisible"); } }
        public bool ErrorMessageVisible { get => _errorMessageVisible; set { _errorMessageVisible = value; InvokePropertyChanged("ErrorMessageVisible"); } }

        /// <summary>
        /// Each BankAccount*Visible flag below marks one failing bank-form field.
        /// CheckInvalidInformation raises them only while bank mode is active.
        /// </summary>
        public bool BankAccountZipCodeVisible { get => _bankAccountZipCodeVisible; set { _bankAccountZipCodeVisible = value; InvokePropertyChanged("BankAccountZipCodeVisible"); } }
        public bool BankAccountStateVisible { get => _bankAccountStateVisible; set { _bankAccountStateVisible = value; InvokePropertyChanged("BankAccountStateVisible"); } }
        public bool BankAccountCityVisible { get => _bankAccountCityVisible; set { _bankAccountCityVisible = value; InvokePropertyChanged("BankAccountCityVisible"); } }
        public bool BankAccountStreetVisible { get => _bankAccountStreetVisible; set { _bankAccountStreetVisible = value; InvokePropertyChanged("BankAccountStreetVisible"); } }
        public bool BankAccountStreetNumberVisible { get => _bankAccountStreetNumberVisible; set { _bankAccountStreetNumberVisible = value; InvokePropertyChanged("BankAccountStreetNumberVisible"); } }

        public bool BankAccountLastNameVisible { get => _bankAccountLastNameVisible; set { _bankAccountLastNameVisible = value; InvokePropertyChanged("BankAccountLastNameVisible"); } }
        public bool BankAccountFirstNameVisible { get => _bankAccountFirstNameVisible; set { _bankAccountFirstNameVisible = value; InvokePropertyChanged("BankAccountFirstNameVisible"); } }
        public bool BankNameVisible { get => _bankNameVisible; set { _bankNameVisible = value; InvokePropertyChanged("BankNameVisible"); } }
        public bool BankAccountNumberVisible { get => _bankAccountNumberVisible; set { _bankAccountNumberVisible = value; InvokePropertyChanged("BankAccountNumberVisible"); } }
        public bool RoutingNumberVisible { get => _routingNumberVisible; set { _routingNumberVisible = value; InvokePropertyChanged("RoutingNumberVisible"); } }
        public bool BankAccountTypeVisible { get => _bankAccountTypeVisible; set { _bankAccountTypeVisible = value; InvokePropertyChanged("BankAccountTypeVisible"); } }

        public bool ExpirationYearVisible { get => _expirationYearVisible; set { _expirationYearVisible = value; InvokePropertyChanged("ExpirationYearVisible"); } }



        public bool ExpirationMonthVisible { get => _expirationMonthVisible; set { _expirationMonthVisible = value; InvokePropertyChanged("ExpirationMonthVisible"); } }

        public List<string> EntryErrors { get => _entryErrors; set { _entryErrors = value; InvokePropertyChanged("EntryErrors"); } }
        public bool ConfirmPaymentEnabled { get => _confirmPaymentEnabled; set { _confirmPaymentEnabled = value; InvokePropertyChanged("ConfirmPaymentEnabled"); } }
        /// <summary>
        /// Prefilled during load from the customer's email, or from the login user name when that
        /// email is empty or null. It is sent as tmpEmailAddress with a new entry.
        /// </summary>
        public string EmailReceipt { get => _emailReceipt; set { _emailReceipt = value; InvokePropertyChanged("EmailReceipt"); } }

        /// <summary>
        /// ConfirmPaymentEnabled becomes true only when both this switch and PolicySwitch are on.
        /// For example, with PolicySwitch on, setting this to true enables confirming, and turning
        /// either switch off disables it again.
        /// </summary>
        public bool ConfirmedSwitch { get => _confirmedSwitch; set { _confirmedSwitch = value; if (_policySwitch && value == true) { ConfirmPaymentEnabled = true; } else { ConfirmPaymentEnabled = false; } InvokePropertyChanged("ConfirmedSwitch"); } }
        /// <summary>
        /// Mirror of ConfirmedSwitch: the same both-on rule, checked against _confirmedSwitch.
        /// </summary>
        public bool PolicySwitch { get => _policySwitch; set { _policySwitch = value; if (_confirmedSwitch && value == true) { ConfirmPaymentEnabled = true; } else { ConfirmPaymentEnabled = false; } InvokePropertyChanged("PolicySwitch"); } }

        public string PaymentTotalConfirmText { get => _paymentTotalConfirmText; set { _paymentTotalConfirmText = value; InvokePropertyChanged("PaymentTotalConfirmText"); } }
        public string PaymentCardConfirmText { get => _paymentCardConfirmText; set { _paymentCardConfirmText = value; InvokePropertyChanged("PaymentCardConfirmText"); } }



        /// <summary>
        /// Company names shown in the card-type picker. Validation and duplicate detection compare
        /// these names with CCCompaniesEntity.Name and with a vault row's InventoryItemName.
        /// </summary>
        public List<string> CCCompanies { get => _ccComapnies; set { _ccComapnies = value; InvokePropertyChanged("CCCompanies"); } }
        /// <summary>
        /// Picker index of the bank account type, with -1 meaning none. ChooseBank resets it to -1,
        /// and validation rejects any negative value.
        /// </summary>
        public int BankAccountType { get => _bankAccountType; set { _bankAccountType = value; InvokePropertyChanged("BankAccountType"); } }
        public string BankZipCode { get => _bankZipCode; set { _bankZipCode = value; InvokePropertyChanged("BankZipCode"); } }

        /// <summary>
        /// ProvinceIndex and StateIndex are picker positions from _provinceDictionary and
        /// _stateDictionary. Which one is used depends on _stateListVisible, and a code the
        /// dictionary lacks is stored as 0.
        /// </summary>
        public int ProvinceIndex { get => _provinceIndex; set { _provinceIndex = value; InvokePropertyChanged("ProvinceIndex"); } }
        public int StateIndex { get => _stateIndex; set { _stateIndex = value; InvokePropertyChanged("StateIndex"); } }

        public string BankCity { get => _bankCity; set { _bankCity = value; InvokePropertyChanged("BankCity"); } }
        public string BankStreet2 { get => _bankStreet2; set { _bankStreet2 = value; InvokePropertyChanged("BankStreet2"); } }
        public string BankStreet { get => _bankStreet; set { _bankStreet = value; InvokePropertyChanged("BankStreet"); } }
        public string BankStreetNumber { get => _bankStreetNumber; set { _bankStreetNumber = value; InvokePropertyChanged("BankStreetNumber"); } }
        public string BankLastName { get => _bankLastName; set { _bankLastName = value; InvokePropertyChanged("BankLastName"); } }
        public string BankFirstName { get => _bankFirstName; set { _bankFirstName = value; InvokePropertyChanged("BankFirstName"); } }

        public bool BankAccountVisible { get => _bankAccountVisible; set { _bankAccountVisible = value; InvokePropertyChanged("BankAccountVisible"); } }
        public bool CreditCardInfoVisible { get => _creditCardInfoVisible; set { _creditCardInfoVisible = value; InvokePropertyChanged("CreditCardInfoVisible"); } }
        public bool NewCreditCardIsVisible { get => _newCreditcardIsVisible; set { _newCreditcardIsVisible = value; InvokePropertyChanged("NewCreditCardIsVisible"); } }


        /// <summary>
        /// The setter reads Length, so a null assignment would throw. At exactly 16 characters it
        /// shows the last four, so "4111111111111111" gives "Card Ending in 1111". Any other length
        /// disables ConfirmPaymentEnabled and resets the text to None.
        /// </summary>
        public string CreditCardNumber { get => _creditCardNumber; set { _creditCardNumber = value; if (_creditCardNumber.Length == 16) { PaymentCardConfirmText = "Payment Type: \nCard Ending in " + _creditCardNumber.Substring(12, 4); } else { ConfirmPaymentEnabled = false; PaymentCardConfirmText = "Payment Type: \nNone"; } InvokePropertyChanged("CreditCardNumber"); } }
        public string RoutingNumber { get => _routingNumber; set { _routingNumber = value; InvokePropertyChanged("RoutingNumber"); } }
        public string BankName { get => _bankName; set { _bankName = value; InvokePropertyChanged("BankName"); } }
        public string BankAccountNumber { get => _bankAccountNumber; set { _bankAccountNumber = value; InvokePropertyChanged("BankAccountNumber"); } }
        public string ExpirationMonth { get => _expirationMonth; set { _expirationMonth = value; InvokePropertyChanged("ExpirationMonth"); } }
        public string ExpirationYear { get => _expirationYear; set { _expirationYear = value; InvokePropertyChanged("ExpirationYear"); } }

        public int PickerIndex { get => _pickerIndex; set { _pickerIndex = value; InvokePropertyChanged("PickerIndex"); } }
        /// <summary>
        /// Enables the amount entry. PayFullAmount turns it on for manual entry and off when the
        /// amount is reset to the full amount.
        /// </summary>
        public bool PayAmountEnabled { get => _payAmountEnabled; set { _payAmountEnabled = value; InvokePropertyChanged("PayAmountEnabled"); } }
        public string ExpiresOn { get => _expiresOn; set { _expiresOn = value; InvokePropertyChanged("ExpiresOn"); } }


        /// <summary>
        /// Backed by _existingCreditCardVisbile. It shows the payment-details section, and
        /// ReceiveMessage(int) sets it to true after any row selection.
        /// </summary>
        public bool PaymentInfoVisible { get => _existingCreditCardVisbile; set { _existingCreditCardVisbile = value; InvokePropertyChanged("PaymentInfoVisible"); } }
        public Color FullAmountBackground { get => _fullAmountColor; set { _fullAmountColor = value; InvokePropertyChanged("FullAmountBackground"); } }
        /// <summary>
        /// Rebuilds the confirmation total from the value as given. For example, "125.50" becomes
        /// "Payment Amount: $125.50".
        /// </summary>
        public string PayAmount { get => _payAmount; set { _payAmount = value; PaymentTotalConfirmText = "Payment Amount: $" + value; InvokePropertyChanged("PayAmount"); } }
        /// <summary>
        /// Chooses the wording in this order: a selected bank row, a selected card row, new-card
        /// mode (NewColor LightGreen), and otherwise the bank wording. The value is appended as
        /// given, so callers pass text that already holds the last four.
        /// </summary>
        public string CardEnding { get => _cardEnding; set { _cardEnding = value; if (CustBankListSelectedIndex != null) { PaymentCardConfirmText = "Payment Type: \nBank account ending in " + value; } else if (CustCCListSelectedIndex != null) { PaymentCardConfirmText = "Payment Type: \nCard Ending in " + value; } else if (NewColor == Color.LightGreen) { PaymentCardConfirmText = "Payment Type: \nCard Ending in " + value; } else { PaymentCardConfirmText = "Payment Type: \nBank account ending in " + value; } InvokePropertyChanged("CardEnding"); } }

        /// <summary>
        /// Plain property with no change notification. ReceiveMessage(LoginModel) sets it before
        /// any setting lookup, and every method after load reads the customer record through it.
        /// </summary>
        public LoginModel LoginModel { get => _loginModel; set => _loginModel = value; }
        public Color ExistingColor { get => _existingColor; set { _existingColor = value; InvokePropertyChanged("ExistingColor"); } }
        public Color NewColor { get => _newColor; set { _newColor = value; InvokePropertyChanged("NewColor"); } }
        public Color BankColor { get => _bankColor; set { _bankColor = value; InvokePropertyChanged("BankColor"); } }
        /// <summary>
        /// Shown only while ChooseExisting's mode is on, and hidden by every other mode change.
        /// </summary>
        public bool PickerVisible { get => _isPickerVisible; set { _isPickerVisible = value; InvokePropertyChanged("PickerVisible"); } }


        /// <summary>
        /// Red when an amount is due and LightGreen otherwise, as chosen in the load balance logic.
        /// </summary>
        public Color BalanceColor { get => _balanceColor; set { _balanceColor = value; InvokePropertyChanged("BalanceColor"); } }
        public string AccountNumber { get => _accountNumber; set { _accountNumber = value; InvokePropertyChanged("AccountNumber"); } }
        public string Name { get => _name; set { _name = value; InvokePropertyChanged("Name"); } }
        public string Address { get => _address; set { _address = value; InvokePropertyChanged("Address"); } }
        public string Location { get => _location; set { _location = value; InvokePropertyChanged("Location"); } }
        public string Message { get => _message; set { _message = value; InvokePropertyChanged("Message"); } }
        public string Balance { get => _balance; set { _balance = value; InvokePropertyChanged("Balance"); } }
        public string CurrentBalance { get => _currentBalance; set { _currentBalance = value; InvokePropertyChanged("CurrentBalance"); } }
        public string ThirtyDay { get => _thirtyDay; set { _thirtyDay = value; InvokePropertyChanged("ThirtyDay"); } }
        public string SixtyDay { get => _sixtyDay; set { _sixtyDay = value; InvokePropertyChanged("SixtyDay"); } }
        public string NinetyDay { get => _ninetyDay; set { _ninetyDay = value; InvokePropertyChanged("NinetyDay"); } }
        public string OneTwentyDay { get => _oneTwentyDay; set { _oneTwentyDay = value; InvokePropertyChanged("OneTwentyDay"); } }
        public string BalanceMessage { get => _balanceMessage; set { _balanceMessage = value; InvokePropertyChanged("BalanceMessage"); } }
        public bool PaymentVisible { get => _paymentVisible; set { _paymentVisible = value; InvokePropertyChanged("PaymentVisible"); } }

        #region Private Variables
        private string cardType = "CC";
        /// <summary>
        /// VaultID of the last saved row picked in ReceiveMessage(int). DeleteAsync sends it, and
        /// it stays "" until a row has been selected.
        /// </summary>
        private string vaultSelected = "";
        private bool _primaryEnabled = true;
        private bool _accountInfoVisible;
        private bool _existingCreditCardVisbile;
        private bool _deleteButtonVisible;
        private bool _existingIsVisible;
        private bool _expirationVisible;
        private bool _ccMethodSwitch;
        private bool _bankMethodSwitch;
        private string _paymentNotes = "";
        private string _budgetAmountDue;
        private string _nonBudgetAmountdue;
        private bool _agingVisible;
        private bool _budgetVisbile;
        /// <summary>
        /// Guards ReceiveMessage(LoginModel) so that repeated load messages do nothing.
        /// ConfirmPaymentAsync and DeleteAsync clear it right before calling the handler again to
        /// reload.
        /// </summary>
        private bool loaded = false;
        private bool _creditCardCompanyVisible;
        private bool _creditCardButtonVisible = true;
        private bool _bankButtonVisible = true;
        private string _accountInfoText = "Account Info As It Appears On Check:";
        private object _custCCListSelectedIndex;
        private object _custBankListSelectedIndex;
        private bool _existingCCVisible;
        private bool _existingBankVisible;
        private bool _noPaymentVisible = true;
        /// <summary>
        /// Page counter that Continue increments and sends to PaymentView. Nothing here decreases
        /// it, so the first Continue sends 1, the next sends 2, and so on.
        /// </summary>
        private int currentPage = 0;
        private double _heightRequest;
        private double _heightRequest2;
        private List<string> _entryErrors = new List<string>();
        private List<CustCCItemTemplate> _custCCList = new List<CustCCItemTemplate>();
        private List<CustCCItemTemplate> _custBankAccountList = new List<CustCCItemTemplate>();
        private bool _confirmedSwitchEnabled;
        private bool _payAmountVisible;
        private bool _creditCardTypeVisible;
        private bool _creditCardNumberVisible;
        private bool _errorMessageVisible;
        private bool _expirationMonthVisible;
        private bool _expirationYearVisible;
        private bool _bankAccountTypeVisible;
        private bool _routingNumberVisible;
        private bool _bankAccountNumberVisible;
        private bool _bankNameVisible;
        private bool _bankAccountFirstNameVisible;
        private bool _bankAccountLastNameVisible;
        private bool _bankAccountStreetNumberVisible;
        private bool _bankAccountStreetVisible;
        private bool _bankAccountCityVisible;
        private bool _bankAccountStateVisible;
        private bool _bankAccountZipCodeVisible;
        private bool _confirmPaymentEnabled;
        private bool _confirmedSwitch;
        private bool _policySwitch;
        private int _pickerCardType = -1;
        private int _provinceIndex;
        private int _stateIndex;
        private string _invalidFields = "";
        private string _emailReceipt = "";
        private string _paymentCardConfirmText = "";
        private string _paymentTotalConfirmText = "";
        private List<string> _ccComapnies = new List<string>();

        /// <summary>
        /// Two-letter code to picker position. Loading and mode changes look codes up here, and
        /// ConfirmPaymentAsync scans the values to turn a selected index back into a code.
        /// </summary>
        private Dictionary<string, int> _provinceDictionary = new Dictionary<string, int>();
        private Dictionary<string, int> _stateDictionary = new Dictionary<string, int>();

        private int _bankAccountType = -1;
        private string _bankFirstName = "";
        private string _bankLastName = "";
        private string _bankStreetNumber = "";
        private string _bankStreet = "";
        private string _bankStreet2 = "";
        private string _bankCity = "";
        private string _bankZipCode = "";
        private bool _bankAccountVisible;
        private bool _creditCardInfoVisible = true;
        private bool _newCreditcardIsVisible;

        private string _creditCardNumber = "";
        private string _routingNumber = "";
        private string _bankName = "";
        private string _bankAccountNumber = "";
        private string _expirationMonth = "";
        private string _expirationYear = "";

        /// <summary>
        /// Picker selection for the existing-method picker, with -1 meaning none. Every mode change
        /// resets it to -1.
        /// </summary>
        private int _pickerIndex = -1;
        private bool _payAmountEnabled;
        private string _expiresOn = "";



        private bool _paymentVisible;
        /// <summary>
        /// LightGray means full-amount mode with the amount entry disabled, and LightGreen means
        /// manual entry. PayFullAmount switches between the two.
        /// </summary>
        private Color _fullAmountColor = Color.LightGray;
        private string _payAmount = "0.00";
        private string _cardEnding = "";
        private LoginModel _loginModel;
        private BillingInformationModel _model;
        /// <summary>
        /// The neutral button color. Mode checks treat anything other than LightGreen as off, so
        /// resetting a mode only needs this value.
        /// </summary>
        private Color defaultColor = AccountInfoColor;
        private Color _existingColor = AccountInfoColor;
        private Color _newColor = AccountInfoColor;
        private Color _bankColor = AccountInfoColor;
        private bool _isPickerVisible;
        private bool _emailVisible;
        private string _editCards = "Edit Existing Credit Cards:";
        private string _editBanks = "Edit Existing Bank Accounts:";
        private bool _creditCardTypeNumberVisible;
        private bool _provinceListVisible;
        private bool _stateListVisible;
        /// <summary>
        /// Position in _model.CustCreditCardVault of the selected saved method, counted over all
        /// vault rows (cards and banks together), with -1 meaning none. CheckInvalidInformation
        /// requires it when neither new-entry mode is active.
        /// </summary>
        private int ccIndex = -1;



        private string _accountNumber = "";
        private string _name = "";
        private string _address = "";
        private string _location = "";
        private string _message = "";
        private string _balance = "";
        private Color _balanceColor = Color.LightGreen;
        private string _currentBalance = "";
        private string _thirtyDay = "";
        private string _sixtyDay = "";
        private string _ninetyDay = "";
        private string _oneTwentyDay = "";
        private string _balanceMessage = "";
        /// <summary>
        /// Position of the current customer in CustBillingQuickLookupList, copied from
        /// LoginModel.Index at load. Most lookups use it, while the catch blocks and some save keys
        /// read _loginModel.Index directly.
        /// </summary>
        private int _index;
        private int _unitOfMeasurement;

        private enum UnitOfMeasurement
        {
            Gallons,
            Liters
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Chooses between the state list and the province list from a system setting. A value of 0
        /// shows states and anything else shows provinces, so exactly one list is visible. This
        /// must run after _loginModel is set. Load, mode changes and save all branch on
        /// _stateListVisible afterwards.
        /// </summary>
        public void GetUnitOfMeasurement()
        {
            if (_loginModel.GetSystemSettingFromIgniteValue(_loginModel.SystemSettingFromIgnite, (int)SystemSettingsFromIgnite.UnitOfMeasurement) == 0)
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
        #endregion
        #region Message Functions
        /// <summary>
        /// Load handler for a LoginModel message. Because it is async void, callers such as
        /// ConfirmPaymentAsync and DeleteAsync cannot await it, and their next lines run as soon as
        /// it reaches its first await. All exceptions are caught inside.
        /// </summary>
        public async void ReceiveMessage(LoginModel action)
        {
            try
            {
                if (!loaded)
                {
                    // Confirming is disabled on every load, so any earlier switch state cannot
                    // carry over into the reloaded page.
                    ConfirmPaymentEnabled = false;
                    loaded = true;
                    // Must come before the first GetSystemSettingsValue call, which reads
                    // _loginModel.SystemSettings. Since this is the same object as action,
                    // _loginModel and action refer to the same customer list below.
                    LoginModel = action;
                    // Setting 105 is read as a hex color string for the page background.
                    SystemBackground = Color.FromHex(_model.GetSystemSettingsValue(_loginModel.SystemSettings, 105));
                    GetUnitOfMeasurement();
                    _index = action.Index;
                    // Header text is built by joining the customer's fields with spaces and
                    // commas. For example, City "Springfield", State "IL" and ZipCode "62701" give
                    // "Springfield, IL 62701".
                    AccountNumber = "Account #" + action.CustBillingQuickLookupList[_index].CustNum;
                    Name = action.CustBillingQuickLookupList[_index].FirstName + " " + action.CustBillingQuickLookupList[_index].LastName;
                    Address = action.CustBillingQuickLookupList[_index].StreetNumber + " " + action.CustBillingQuickLookupList[_index].Street + " " + action.CustBillingQuickLookupList[_index].StreetLine2;
                    Location = action.CustBillingQuickLookupList[_index].City + ", " + action.CustBillingQuickLookupList[_index].State + " " + action.CustBillingQuickLookupList[_index].ZipCode;
                    Message = "[Test Customer Message]";

                    // Prefills the new-entry form with the customer's name and address. ChooseNew
                    // and ChooseBank repeat this block so that each newly opened form starts from
                    // the account's own details.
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
                    // _stateListVisible was set by GetUnitOfMeasurement just above. A known code
                    // maps to its position, for example "TX" to 42 or "ON" to 8. An unknown code
                    // falls back to 0, the first picker entry.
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


                    // The amount due is TotalDue for budget accounts and Balance for the rest. A
                    // positive amount is shown in Red with two decimals, so a Balance of 125.5
                    // gives "125.50". Zero or negative gives "0.00" in LightGreen. The last two
                    // branches produce the same result.
                    if ((action.CustBillingQuickLookupList[_index].IsBudget == false && action.CustBillingQuickLookupList[_index].Balance > 0) || (action.CustBillingQuickLookupList[_index].IsBudget && action.CustBillingQuickLookupList[_index].TotalDue > 0))
                    {
                        if (action.CustBillingQuickLookupList[_index].IsBudget)
                        {
                            Balance = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].TotalDue);
                        }
                        else
                        {
                            Balance = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance);
                        }

                        BalanceColor = Color.Red;
                    }
                    else if ((action.CustBillingQuickLookupList[_index].IsBudget == false && action.CustBillingQuickLookupList[_index].Balance == 0) || (action.CustBillingQuickLookupList[_index].IsBudget && action.CustBillingQuickLookupList[_index].TotalDue == 0))
                    {
                        Balance = string.Format("{0:0.00}", 0);
                        BalanceColor = Color.LightGreen;
                    }
                    else
                    {
                        Balance = string.Format("{0:0.00}", 0);
                        BalanceColor = Color.LightGreen;
                    }
                    // Each aging bucket is formatted with two decimals. For example, 30 gives
                    // "30.00".
                    CurrentBalance = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance0);
                    ThirtyDay = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance30);
                    SixtyDay = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance60);
                    NinetyDay = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance90);
                    OneTwentyDay = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance120);
                    if (action.CustBillingQuickLookupList[_index].IsBudget)
                    {
                        BudgetAmountDue = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].BudgetDue.ToString());
                        NonBudgetAmountDue = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].NonBudgetBalanceDue.ToString());
                        // BudgetVisible and AgingVisible are always set as opposites here, so only
                        // one of the two breakdowns is shown.
                        BudgetVisible = true;
                        AgingVisible = false;
                    }
                    else
                    {
                        BudgetVisible = false;
                        AgingVisible = true;
                    }

                    // A provisional value, overwritten further down once the empty-email fallback
                    // has been applied.
                    EmailReceipt = _loginModel.CustBillingQuickLookupList[_index].EmailAddress;

                    IsBusy = true;
                    ActivityColor = Color.Red;
                    // The saved-method lists below and every later lookup by PIDCustomerCreditCard
                    // read _model.CustCreditCardVault, so this fetch must finish before the lists
                    // are built.
                    await _model.GetCustCreditCards(_loginModel.CustBillingQuickLookupList[_index].PIDCustBilling);

                    // Saved-method lists are built only when setting 30 is "1", "2" or "3".
                    // Otherwise both saved lists are hidden. The same raw value is sent later as
                    // useCCV.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 30) == "1" || _model.GetSystemSettingsValue(_loginModel.SystemSettings, 30) == "2" || _model.GetSystemSettingsValue(_loginModel.SystemSettings, 30) == "3")
                    {
                        // Rows are collected in temporary lists and assigned once after the loop,
                        // so each bound list is replaced in a single change notification.
                        List<CustCCItemTemplate> tempCCList = new List<CustCCItemTemplate>();
                        List<CustCCItemTemplate> tempBankList = new List<CustCCItemTemplate>();
                        int bankCount = 0;
                        // These two dictionaries serve only as sets for removing duplicates. Cards
                        // are keyed by name, last four and expiration, and banks by last four and
                        // routing number. For example, two vault rows for "Visa" 1234 with the
                        // same expiration produce one list row.
                        Dictionary<string, string> paymentInfo = new Dictionary<string, string>();
                        Dictionary<string, string> checkInfo = new Dictionary<string, string>();
                        int cardCount = 0;
                        foreach (var cust in _model.CustCreditCardVault)
                        {
                            // Rows whose type is the CC value go to the card list. Every other
                            // type goes to the bank list.
                            if (cust.FIDzBankAccountType == (int)OrderFuelCCType.CC)
                            {
                                // A card is listed only if it expires later than this moment minus
                                // one day, so a card whose ExpirationDate passed more than a day
                                // ago is left out. Bank rows have no expiry filter.
                                if (cust.ExpirationDate > DateTime.Now.AddDays(-1) && !(paymentInfo.Keys.Contains(cust.InventoryItemName + cust.LastFour + cust.ExpirationDate)))
                                {
                                    // OrderToShow 1 marks the primary entry: its text ends in "*"
                                    // and PrimaryVisible is true. Other rows get the plain text.
                                    if (cust.OrderToShow == 1)
                                    {
                                        // Index is the row's position in the card list.
                                        // ReceiveMessage(int) receives it to index CustCCList, and
                                        // the duplicate prompt uses it to select the matching row.
                                        tempCCList.Add(new CustCCItemTemplate { Text = cust.InventoryItemName + " ending in " + cust.LastFour + "*", Description = "Expires On " + cust.ExpirationDate.ToString("MM/dd/yyyy"), Index = cardCount, ForegroundColor = Color.Black, BackgroundColor = AccountInfoColor, PIDCustomerCreditCard = cust.PIDCustomerCreditCard, PrimaryVisible = true });
                                        cardCount++;
                                        paymentInfo.Add(cust.InventoryItemName + cust.LastFour + cust.ExpirationDate, "");
                                    }
                                    else
                                    {
                                        tempCCList.Add(new CustCCItemTemplate { Text = cust.InventoryItemName + " ending in " + cust.LastFour, Description = "Expires On " + cust.ExpirationDate.ToString("MM/dd/yyyy"), Index = cardCount, ForegroundColor = Color.Black, BackgroundColor = AccountInfoColor, PIDCustomerCreditCard = cust.PIDCustomerCreditCard, PrimaryVisible = false });
                                        cardCount++;
                                        paymentInfo.Add(cust.InventoryItemName + cust.LastFour + cust.ExpirationDate, "");
                                    }

                                }
                            }
                            else
                            {
                                if (!(checkInfo.Keys.Contains(cust.LastFour + cust.RoutingNumber)))
                                {
                                    if (cust.OrderToShow == 1)
                                    {
                                        tempBankList.Add(new CustCCItemTemplate { Text = "Bank account ending in " + cust.LastFour + "*", Description = cust.BankName, Index = bankCount, ForegroundColor = Color.Black, BackgroundColor = AccountInfoColor, PIDCustomerCreditCard = cust.PIDCustomerCreditCard, PrimaryVisible = true });
                                        bankCount++;
                                        checkInfo.Add(cust.LastFour + cust.RoutingNumber, "");
                                    }
                                    else
                                    {
                                        tempBankList.Add(new CustCCItemTemplate { Text = "Bank account ending in " + cust.LastFour, Description = cust.BankName, Index = bankCount, ForegroundColor = Color.Black, BackgroundColor = AccountInfoColor, PIDCustomerCreditCard = cust.PIDCustomerCreditCard, PrimaryVisible = false });
                                        bankCount++;
                                        checkInfo.Add(cust.LastFour + cust.RoutingNumber, "");
                                    }

                                }
                            }
                            // These flags are recalculated on each pass, so after the loop they
                            // reflect the finished lists. With an empty vault the loop body never
                            // runs, and both flags keep their earlier values.
                            if (tempCCList.Count > 0)
                            {
                                ExistingCCVisible = true;
                            }
                            else
                            {
                                ExistingCCVisible = false;
                            }

                            if (tempBankList.Count > 0)
                            {
                                ExistingBankVisible = true;
                            }
                            else
                            {
                                ExistingBankVisible = false;
                            }
                        }
                        CustCCList = tempCCList;
                        CustBankAccountList = tempBankList;
                        // Each row takes 50 units, so for example 3 cards give a height of 150.
                        HeightRequest = tempCCList.Count * 50;
                        HeightRequest2 = tempBankList.Count * 50;
                    }
                    else
                    {
                        // With saved methods turned off by setting 30, neither saved list is
                        // shown, whatever the vault holds.
                        ExistingCCVisible = false;
                        ExistingBankVisible = false;
                    }

                    // Setting 20 set to "2" removes the bank options and set to "3" removes the
                    // card options. The accepted-method checks below test the same values again.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 20) == "2")
                    {
                        BankButtonVisible = false; ;
                        ExistingBankVisible = false;
                    }
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 20) == "3")
                    {
                        CreditCardButtonVisible = false;                     
                        ExistingCCVisible = false;
                    }


                    ActivityColor = Color.LightGreen;
                    IsBusy = false;

                    // The starting amount follows the same rules as the balance display. A
                    // negative due gives "0.00", a budget account uses TotalDue (for example 80
                    // gives "80.00"), and other accounts use Balance. The PayAmount setter also
                    // refreshes the confirmation total.
                    if ((action.CustBillingQuickLookupList[_index].IsBudget == false && action.CustBillingQuickLookupList[_index].Balance < 0) || (action.CustBillingQuickLookupList[_index].IsBudget && action.CustBillingQuickLookupList[_index].TotalDue < 0))
                    {
                        PayAmount = "0.00";
                    }
                    else if (action.CustBillingQuickLookupList[_index].IsBudget)
                    {
                        PayAmount = string.Format("{0:0.00}", _loginModel.CustBillingQuickLookupList[_index].TotalDue);
                    }
                    else
                    {
                        PayAmount = string.Format("{0:0.00}", _loginModel.CustBillingQuickLookupList[_index].Balance);
                    }
                    // When the customer has no email, whether empty or null, the receipt goes to
                    // the logged-in user name.
                    if (_loginModel.CustBillingQuickLookupList[_index].EmailAddress == "" || _loginModel.CustBillingQuickLookupList[_index].EmailAddress == null)
                    {
                        EmailReceipt = _loginModel.UserName;
                    }
                    else
                    {
                        EmailReceipt = _loginModel.CustBillingQuickLookupList[_index].EmailAddress;
                    }

                    // These checks can only hide options, never re-show them. A hide from setting
                    // 20 above therefore holds. As on the payment page, accepted methods 4, 7, 9 and 1
                    // allow bank accounts and 5, 6, 9 and 1 cards, so 9 and 1 allow both.
                    if (!(_loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.CREDIT_CARD || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.DEBIT_CARD || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == 9 || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == 1) || _model.GetSystemSettingsValue(_loginModel.SystemSettings, 20) == "2")
                    {
                        BankButtonVisible = false;
                        ExistingBankVisible = false;
                    }
                    if (!(_loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.CHECK || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.ACH || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == 9 || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == 1) || _model.GetSystemSettingsValue(_loginModel.SystemSettings, 20) == "3")
                    {
                        CreditCardButtonVisible = false;                   
                        ExistingCCVisible = false;
                    }

                    // Setting 134 set to "0" makes the saved lists view-only. The headings lose
                    // "Edit", and the primary and delete controls are hidden. Every message
                    // handler repeats this check because selections turn those controls back on.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 134) == "0")
                    {
                        EditCards = "Existing Credit Cards:";
                        EditBanks = "Existing Bank Accounts:";
                        ExistingIsVisible = false;
                        DeleteButtonVisible = false;
                    }

                    // Before the first submission attempt this is always true.
                    ConfirmedSwitchEnabled = CheckInvalidInformation();
                }

            }
            catch (Exception e)
            {
                // Clears the busy state, logs the exception by email and to App Center Crashes
                // with the customer number, and shows a generic alert.
                ActivityColor = Color.LightGreen;
                IsBusy = false;
                EmailService.SendErrorLog(e.ToString(),false);
                await App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> properities = new Dictionary<string, string>
                {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, properities);
            }

        }

        /// <summary>
        /// Row-tap handler. action is the row index in whichever list the tapped row came from. It
        /// expects CustBankListSelectedIndex or CustCCListSelectedIndex to already hold the tapped
        /// row, and a non-null bank selection takes precedence.
        /// </summary>
        public void ReceiveMessage(int action)
        {

            try
            {
                // x counts every vault row, cards and banks alike, so ccIndex is a vault position,
                // not a list position. For example, with a vault of card, bank, card, picking the
                // second card gives ccIndex 2.
                int x = 0;
                if (CustBankListSelectedIndex != null)
                {
                    DeleteButtonVisible = true;
                    ExpirationVisible = false;
                    ExistingIsVisible = true;
                    foreach (CustCreditCardVaultEntity cust in _model.CustCreditCardVault)
                    {
                        // The list row is matched to its vault entry by PIDCustomerCreditCard. The
                        // fields below are then filled from that vault entry.
                        if (cust.PIDCustomerCreditCard == ((CustCCItemTemplate)CustBankAccountList[action]).PIDCustomerCreditCard)
                        {
                            vaultSelected = cust.VaultID;
                            // The CardEnding text below goes through the setter, which picks the
                            // bank wording because a bank row is selected.
                            cardType = "eCheck";
                            ccIndex = x;
                            CardEnding = "Bank Account # Ending in: " + cust.LastFour;
                            ExpiresOn = "Bank Name: " + cust.BankName;
                            // Expiration fields take two-digit strings from the vault date. For
                            // example, 31 March 2027 gives "03" and "27". The saved-method save
                            // sends these as expMonth and expYear.
                            ExpirationMonth = cust.ExpirationDate.ToString("MM");
                            ExpirationYear = cust.ExpirationDate.ToString("yy");
                            // A primary entry turns CCMethodSwitch on and PrimaryEnabled off, and
                            // any other entry does the reverse.
                            if (cust.OrderToShow == 1)
                            {

                                PrimaryEnabled = false;
                                CCMethodSwitch = true;
                            }
                            else
                            {
                                PrimaryEnabled = true;
                                CCMethodSwitch = false;
                            }
                        }
                        x++;
                    }
                    // ChooseBank and ChooseNew switch their mode off when its color is already
                    // LightGreen. Calling them here therefore closes an open new-entry form once a
                    // saved row has been picked.
                    if (_bankColor == Color.LightGreen)
                    {
                        ChooseBank();
                    }
                    if (_newColor == Color.LightGreen)
                    {
                        ChooseNew();
                    }



                }
                else if (CustCCListSelectedIndex != null)
                {
                    DeleteButtonVisible = true;
                    // Unlike bank rows, card rows show the expiration section.
                    ExpirationVisible = true;
                    ExistingIsVisible = true;
                    foreach (CustCreditCardVaultEntity cust in _model.CustCreditCardVault)
                    {
                        if (cust.PIDCustomerCreditCard == ((CustCCItemTemplate)CustCCList[action]).PIDCustomerCreditCard)
                        {
                            vaultSelected = cust.VaultID;
                            ccIndex = x;
                            CardEnding = "Card Ending in: " + cust.LastFour;
                            ExpiresOn = "Expires on " + cust.ExpirationDate.ToString("MM/dd/yyyy");
                            ExpirationMonth = cust.ExpirationDate.ToString("MM");
                            ExpirationYear = cust.ExpirationDate.ToString("yy");
                            if (cust.OrderToShow == 1)
                            {

                                PrimaryEnabled = false;
                                CCMethodSwitch = true;
                            }
                            else
                            {
                                PrimaryEnabled = true;
                                CCMethodSwitch = false;
                            }
                        }
                        x++;
                    }
                    if (_newColor == Color.LightGreen)
                    {
                        ChooseNew();
                    }
                    if (_bankColor == Color.LightGreen)
                    {
                        ChooseBank();
                    }

                }
                else
                {
                    ExpirationVisible = false;
                    ExistingIsVisible = false;
                    if (_newColor == Color.LightGreen)
                    {
                        ChooseBank();
                    }
                    else
                    {
                        ChooseNew();
                    }
                }
                PaymentInfoVisible = true;
                if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 134) == "0")
                {
                    ExistingIsVisible = false;
                    DeleteButtonVisible = false;
                }
                // Recomputed after the mode changes above, because they reset the switches and
                // selections the validation reads.
                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
            catch (Exception e)
            {
                ActivityColor = Color.LightGreen;
                IsBusy = false;
                EmailService.SendErrorLog(e.ToString(), false);
                // DisplayAlert is not awaited here, so the crash report below is sent while the
                // alert is still showing.
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> properities = new Dictionary<string, string>
                {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, properities);
            }

        }

        /// <summary>
        /// String-message handler. "Validate" re-checks the fields, "Duplicates" compares a new
        /// entry with the vault, "NavigatePayment" forwards the policy text, and "Unregister"
        /// removes this instance's subscriptions. Any other string only reapplies the setting-134
        /// visibility rule.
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
                    int pidcc;
                    // Only the active new-entry mode is checked, and bank mode is tested first.
                    // With no new-entry mode open, nothing is compared.
                    if (_bankColor == Color.LightGreen)
                    {
                        // Returns the matching vault PIDCustomerCreditCard, or -1 when there is no
                        // match.
                        pidcc = CheckDuplicateBank();
                        if (pidcc != -1)
                        {
                            var duplicateResponse = await App.Current.MainPage.DisplayAlert("Duplicate Checking", "We detected a possible existing checking account. Do you still wish to continue?", "Yes", "No");
                            // Answering "No" selects the matching saved row by its stored Index,
                            // then calls ChooseBank, which closes the open bank form because
                            // BankColor is still LightGreen. Answering "Yes" keeps the new entry
                            // as typed.
                            if (!duplicateResponse)
                            {
                                foreach (CustCCItemTemplate template in CustBankAccountList)
                                {
                                    if (template.PIDCustomerCreditCard == pidcc)
                                    {
                                        // template.Index equals the row's position because load
                                        // numbers the rows 0, 1, 2 in the order they are added.
                                        CustBankListSelectedIndex = CustBankAccountList[template.Index];
                                        ChooseBank();
                                    }
                                }
                            }
                        }
                    }
                    else if ((_newColor == Color.LightGreen))
                    {
                        // The same flow for a new card: a match found by company, last four and
                        // expiration triggers the prompt.
                        pidcc = CheckDuplicateCC();
                        if (pidcc != -1)
                        {
                            var duplicateResponse = await App.Current.MainPage.DisplayAlert("Duplicate Credit Card", "We detected a possible existing credit card. Do you still wish to continue?", "Yes", "No");
                            if (!duplicateResponse)
                            {
                                foreach (CustCCItemTemplate template in CustCCList)
                                {
                                    if (template.PIDCustomerCreditCard == pidcc)
                                    {
                                        CustCCListSelectedIndex = CustCCList[template.Index];
                                        ChooseNew();
                                    }
                                }
                            }
                        }
                    }
                }
                else if (action == "NavigatePayment")
                {
                    // The two-type Send overload delivers the policy message only to recipients
                    // registered as PaymentPolicyView.
                    Messenger.Default.Send<string, PaymentPolicyView>(_loginModel.PaymentPolicy.Message);
                }
                else if (action == "Unregister")
                {
                    // Removes the three subscriptions made in Register, one for each message type.
                    Messenger.Default.Unregister<LoginModel>(this);
                    Messenger.Default.Unregister<int>(this);
                    Messenger.Default.Unregister<string>(this);

                }

                if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 134) == "0")
                {
                    ExistingIsVisible = false;
                    DeleteButtonVisible = false;
                }
            }
            catch (Exception e)
            {
                EmailService.SendErrorLog(e.ToString(),false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> properities = new Dictionary<string, string>
                {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, properities);
            }
        }
        #endregion

        /// <summary>
        /// Toggles existing-method mode. Switching it on clears the payment text, the switches and
        /// the other two modes, and shows the picker. Switching it off hides the picker and resets
        /// PickerIndex to -1. Both paths end with confirming disabled.
        /// </summary>
        public void ChooseExisting()
        {
            try
            {
                if (ExistingColor == Color.LightGreen)
                {
                    ConfirmPaymentEnabled = false;
                    ExistingColor = defaultColor;
                    PickerVisible = false;
                    PaymentInfoVisible = false;
                    PickerIndex = -1;
                    CreditCardInfoVisible = true;
                    // Clearing either switch through its setter also forces ConfirmPaymentEnabled
                    // to false.
                    ConfirmedSwitch = false;
                    PolicySwitch = false;
                }
                else
                {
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
                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
            catch (Exception e)
            {
                EmailService.SendErrorLog(e.ToString(),false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> properities = new Dictionary<string, string>
                {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, properities);
            }
        }

        /// <summary>
        /// Toggles new-card mode. Switching it on clears both saved selections and ccIndex, turns
        /// the other modes off, prefills the address, and clears row highlights. Switching it off
        /// restores the no-method state.
        /// </summary>
        public void ChooseNew()
        {
            try
            {
                // These four resets run on every call, whichever way the mode is switched, so the
                // expiration fields and the primary switch start empty and enabled.
                CCMethodSwitch = false;
                PrimaryEnabled = true;
                ExpirationMonth = "";
                ExpirationYear = "";
                if (_newColor == Color.LightGreen)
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


                    // Whatever the ccIndex test above chose, the no-method notice ends up visible
                    // when new-card mode is closed.
                    NoPaymentVisible = true;
                }
                else
                {
                    DeleteButtonVisible = false;
                    ExpirationVisible = false;
                    ExistingIsVisible = false;
                    AccountInfoText = "Billing Information:";
                    // Clearing both selections makes later branches treat the entry as new. The
                    // CardEnding setter then uses the NewColor test, and ConfirmPaymentAsync
                    // builds the full new-entry request.
                    CustCCListSelectedIndex = null;
                    CustBankListSelectedIndex = null;
                    NoPaymentVisible = false;
                    CardEnding = "";
                    ExpiresOn = "";
                    // With ccIndex at -1, closing this mode later without picking a saved row
                    // leaves validation reporting that no payment method is chosen.
                    ccIndex = -1;
                    ConfirmedSwitch = false;
                    PolicySwitch = false;
                    ConfirmPaymentEnabled = false;
                    PaymentCardConfirmText = "Payment Type: \nNone";
                    NewCreditCardIsVisible = true;
                    BankColor = defaultColor;
                    ExistingColor = defaultColor;
                    // Must be set before the CreditCardNumber self-assignment below, since the
                    // number setter only rewrites the text and leaves the mode as it is.
                    NewColor = Color.LightGreen;
                    PickerVisible = false;
                    PaymentInfoVisible = true;
                    CreditCardInfoVisible = false;
                    PickerIndex = -1;
                    BankAccountVisible = false;
                    AccountInfoVisible = true;
                    // Assigning the property to itself re-runs its setter. A number typed earlier,
                    // such as 16 digits ending 1111, restores "Card Ending in 1111" after the text
                    // was reset to None above.
                    CreditCardNumber = CreditCardNumber;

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

                    // Row highlights are reset on every template. The lists are then assigned to
                    // themselves so that their change notification makes bound views read the rows
                    // again.
                    foreach (CustCCItemTemplate template in CustCCList)
                    {
                        template.BackgroundColor = AccountInfoColor;
                    }
                    foreach (CustCCItemTemplate template in CustBankAccountList)
                    {
                        template.BackgroundColor = AccountInfoColor;
                    }

                    CustBankAccountList = CustBankAccountList;
                    CustCCList = CustCCList;
                }
                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
            catch (Exception e)
            {
                EmailService.SendErrorLog(e.ToString(),false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> properities = new Dictionary<string, string>
                {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, properities);
            }
        }

        /// <summary>
        /// Toggles new bank-account mode. It mirrors ChooseNew, but shows the bank fields, uses the
        /// check wording for the label, and also resets the account type.
        /// </summary>
        public void ChooseBank()
        {
            try
            {
                if (_bankColor == Color.LightGreen)
                {
                    if (ccIndex > -1)
                    {
                        NoPaymentVisible = false;
                    }
                    else
                    {
                        NoPaymentVisible = true;
                    }
                    // Closing bank mode sets PaymentInfoVisible and NoPaymentVisible more than
                    // once. The last assignments leave both true.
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
                    DeleteButtonVisible = false;
                    ExpirationVisible = false;
                    ExistingIsVisible = false;
                    AccountInfoText = "Account Info As It Appears On Check:";
                    CustCCListSelectedIndex = null;
                    CustBankListSelectedIndex = null;
                    ccIndex = -1;
                    ConfirmedSwitch = false;
                    PolicySwitch = false;
                    ConfirmPaymentEnabled = false;
                    // Resetting to -1 means validation rejects the form until an account type is
                    // picked again.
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
                    foreach (CustCCItemTemplate template in CustCCList)
                    {
                        template.BackgroundColor = AccountInfoColor;
                    }
                    CustCCList = CustCCList;

                    foreach (CustCCItemTemplate template in CustBankAccountList)
                    {
                        template.BackgroundColor = AccountInfoColor;
                    }
                    CustBankAccountList = CustBankAccountList;
                }
                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
            catch (Exception e)
            {
                EmailService.SendErrorLog(e.ToString(),false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> properities = new Dictionary<string, string>
                {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, properities);
            }
        }

        /// <summary>
        /// Toggle between the full amount and a user-entered amount. Switching back resets
        /// PayAmount as on load: from TotalDue for a budget account and Balance for the rest,
        /// clamped at 0.00. Switching to manual entry sends page 1 to PaymentView.
        /// </summary>
        public void PayFullAmount()
        {
            try
            {
                // LightGreen means manual entry was on, so this branch returns to the full amount
                // and disables entry.
                if (FullAmountBackground == Color.LightGreen)
                {
                    FullAmountBackground = Color.LightGray;
                    if ((_loginModel.CustBillingQuickLookupList[_index].IsBudget == false && _loginModel.CustBillingQuickLookupList[_index].Balance < 0) || (_loginModel.CustBillingQuickLookupList[_index].IsBudget && _loginModel.CustBillingQuickLookupList[_index].TotalDue < 0))
                    {
                        PayAmount = "0.00";
                    }
                    else if (_loginModel.CustBillingQuickLookupList[_index].IsBudget)
                    {
                        PayAmount = string.Format("{0:0.00}", _loginModel.CustBillingQuickLookupList[_index].TotalDue);
                    }
                    else
                    {
                        PayAmount = string.Format("{0:0.00}", _loginModel.CustBillingQuickLookupList[_index].Balance);
                    }
                    PayAmountEnabled = false;

                    ConfirmedSwitchEnabled = CheckInvalidInformation();
                }
                else
                {
                    FullAmountBackground = Color.LightGreen;
                    PayAmountEnabled = true;
                    // Sends page 1 to PaymentView. currentPage is left as it is, so Continue keeps
                    // its own count.
                    Messenger.Default.Send<int, PaymentView>(1);
                    ConfirmedSwitchEnabled = CheckInvalidInformation();
                }
            }
            catch (Exception e)
            {
                EmailService.SendErrorLog(e.ToString(),false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> properities = new Dictionary<string, string>
                {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, properities);
            }
        }

        /// <summary>
        /// async void wrapper so the DelegateCommand can call the Task-returning method.
        /// ConfirmPaymentAsync catches its own exceptions.
        /// </summary>
        public async void ConfirmPayment()
        {
            await ConfirmPaymentAsync();
        }

        public async Task ConfirmPaymentAsync()
        {
            try
            {
                // Marking the attempt first makes the CheckInvalidInformation call on the next
                // line run the real checks and show field errors.
                hasAttemptedSubmission = true;
                ConfirmedSwitchEnabled = CheckInvalidInformation();
                // An invalid form stops here with the summary error shown, and nothing is sent.
                if (!ConfirmedSwitchEnabled)
                {
                    ErrorMessagesVisible = true;
                    return;
                }
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                // Builds one of three requests: an update of a selected saved bank row, an update
                // of a selected saved card row, or a full new-entry request.
                if (CustBankListSelectedIndex != null)
                {
                    // Keys are added only for the vault row matching the selected template. If no
                    // row matches, only cardType and pidCustBilling are sent.
                    foreach (CustCreditCardVaultEntity cc in _model.CustCreditCardVault)
                    {
                        if (cc.PIDCustomerCreditCard == ((CustCCItemTemplate)CustBankListSelectedIndex).PIDCustomerCreditCard)
                        {
                            parameters.Add("vaultID", cc.VaultID);
                            // isPrimary comes from CCMethodSwitch, which ReceiveMessage(int) set
                            // from the row's OrderToShow.
                            parameters.Add("isPrimary", CCMethodSwitch.ToString());
                            parameters.Add("custNum", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                            parameters.Add("expMonth", ExpirationMonth.ToString());
                            parameters.Add("expYear", ExpirationYear.ToString());
                            // isCC comes from the vault row's own type, not from the mode colors.
                            if (cc.FIDzBankAccountType == (int)OrderFuelCCType.CC)
                            {
                                parameters.Add("isCC", "true");
                            }
                            else
                            {
                                parameters.Add("isCC", "false");
                            }
                            parameters.Add("FIDCompany", _loginModel.CustBillingQuickLookupList[_index].FIDCompany.ToString());
                        }
                    }
                    // Both saved-row branches send cardType "2", so they differ only in which
                    // selection supplies the vault row.
                    parameters.Add("cardType", "2");
                    parameters.Add("pidCustBilling", _loginModel.CustBillingQuickLookupList[_index].PIDCustBilling.ToString());
                }
                else if (CustCCListSelectedIndex != null)
                {
                    foreach (CustCreditCardVaultEntity cc in _model.CustCreditCardVault)
                    {
                        if (cc.PIDCustomerCreditCard == ((CustCCItemTemplate)CustCCListSelectedIndex).PIDCustomerCreditCard)
                        {
                            parameters.Add("vaultID", cc.VaultID);
                            parameters.Add("isPrimary", CCMethodSwitch.ToString());
                            parameters.Add("custNum", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                            parameters.Add("expMonth", ExpirationMonth.ToString());
                            parameters.Add("expYear", ExpirationYear.ToString());
                            if (cc.FIDzBankAccountType == (int)OrderFuelCCType.CC)
                            {
                                parameters.Add("isCC", "true");
                            }
                            else
                            {
                                parameters.Add("isCC", "false");
                            }
                            parameters.Add("FIDCompany", _loginModel.CustBillingQuickLookupList[_index].FIDCompany.ToString());
                        }
                    }
                    parameters.Add("cardType", "2");
                    parameters.Add("pidCustBilling", _loginModel.CustBillingQuickLookupList[_index].PIDCustBilling.ToString());
                }
                else
                {
                    // New entry: note the different key names from the saved-row request, such as
                    // pidCB instead of pidCustBilling and expM instead of expMonth.
                    parameters.Add("pidCB", _loginModel.CustBillingQuickLookupList[_index].PIDCustBilling.ToString());
                    parameters.Add("custNum", _loginModel.CustBillingQuickLookupList[_index].CustNum);
                    // ccType is the PIDzPaymentMethod of the company whose Name equals the picked
                    // entry. With no pick it is "", and with a pick that matches no company the
                    // key is left out.
                    if (PickerCardType > -1)
                    {
                        foreach (CCCompaniesEntity cc in _model.CreditCardCompanies)
                        {
                            if (CCCompanies[PickerCardType] == cc.Name)
                            {
                                parameters.Add("ccType", cc.PIDzPaymentMethod.ToString());
                            }
                        }
                    }
                    else
                    {
                        parameters.Add("ccType", "");
                    }
                    // Anything other than new-card mode is sent as a non-card entry.
                    if (NewColor == Color.LightGreen)
                    {
                        parameters.Add("isCC", "true");
                    }
                    else
                    {
                        parameters.Add("isCC", "false");
                    }
                    // The account or card number follows whichever form is visible. If neither
                    // form is visible, ccNum is left out.
                    if (BankAccountVisible)
                    {
                        parameters.Add("ccNum", BankAccountNumber);
                    }
                    else if (NewCreditCardIsVisible)
                    {
                        parameters.Add("ccNum", CreditCardNumber);
                    }

                    // The routing number goes under both routingNo and routingNum, and the account
                    // number also goes under bnkAcctNum, in both card and bank modes.
                    parameters.Add("routingNo", RoutingNumber);
                    parameters.Add("bankAcctType", BankAccountType.ToString());
                    parameters.Add("bankName", BankName);
                    parameters.Add("expM", ExpirationMonth);
                    parameters.Add("expY", ExpirationYear);
                    parameters.Add("bnkAcctNum", BankAccountNumber);
                    parameters.Add("routingNum", RoutingNumber);
                    parameters.Add("fN", BankFirstName);
                    parameters.Add("lN", BankLastName);
                    parameters.Add("streetN", BankStreetNumber);
                    parameters.Add("street", BankStreet);
                    parameters.Add("city", BankCity);
                    // Starts empty, then takes the code whose dictionary value equals the selected
                    // index. For example, StateIndex 4 gives "CA" and ProvinceIndex 10 gives "QC".
                    // An index with no entry sends "".
                    parameters.Add("state","");
                    if (_stateListVisible)
                    {
                        foreach(var key in _stateDictionary.Keys)
                        {
                            if (_stateDictionary[key] == StateIndex)
                            {
                                parameters["state"] =  key;
                            }
                        }
                    }
                    else
                    {
                        foreach (var key in _provinceDictionary.Keys)
                        {
                            if (_provinceDictionary[key] == ProvinceIndex)
                            {
                                parameters["state"] = key;
                            }
                        }
                    }
                    parameters.Add("zipCode", BankZipCode);
                    if (NewColor == Color.LightGreen)
                    {
                        parameters.Add("payT", "CC");
                    }
                    else
                    {
                        parameters.Add("payT", "eCheck");
                    }
                    // The raw values of settings 30 and 37 are forwarded as they are.
                    parameters.Add("useCCV", _model.GetSystemSettingsValue(_loginModel.SystemSettings, 30));
                    parameters.Add("useMultipleAccounts", _model.GetSystemSettingsValue(_loginModel.SystemSettings, 37));
                    parameters.Add("FIDCompany", _loginModel.CustBillingQuickLookupList[_index].FIDCompany.ToString());
                    parameters.Add("fidLoginUser", _loginModel.CustBillingQuickLookupList[_index].FIDLoginUser.ToString());
                    parameters.Add("tmpEmailAddress", EmailReceipt);
                    // isDefault comes from BankMethodSwitch in bank mode, from CCMethodSwitch in
                    // new-card mode, and is "false" otherwise.
                    if (_bankColor == Color.LightGreen)
                    {
                        parameters.Add("isDefault", BankMethodSwitch.ToString());
                    }
                    else if (_newColor == Color.LightGreen)
                    {
                        parameters.Add("isDefault", CCMethodSwitch.ToString());
                    }
                    else
                    {
                        parameters.Add("isDefault", "false");
                    }
                }
                IsBusy = true;
                ActivityColor = Color.Red;

                // The reply is a string. Only an exact "Success" counts as saved, "INVALIDREQUEST"
                // is matched ignoring case, and anything else is a generic error. A null reply
                // would throw in ToUpper and land in the catch.
                var saved = await _model.Save(parameters);
                if (saved == "Success")
                {
                    IsBusy = true;
                    ActivityColor = Color.LightGreen;
                    // Clearing loaded lets the load handler run again and rebuild the lists with
                    // the new entry. The handler is async void, so the lines after it run once it
                    // reaches its vault fetch.
                    loaded = false;
                    ReceiveMessage(_loginModel);
                    IsBusy = false;
                    // An open new-entry form is then closed by toggling its mode off.
                    if (_bankColor == Color.LightGreen)
                    {
                        ChooseBank();
                    }
                    if (_newColor == Color.LightGreen)
                    {
                        ChooseNew();
                    }
                    Application.Current.MainPage.DisplayAlert("Success", "Your info was saved successfully.", "OK");
                }
                else if (saved.ToUpper() == "INVALIDREQUEST")
                {
                    // DisplayAlert returns true for the first button, "OK". A false result means
                    // "More Information" was chosen, which opens GIACTMoreInfoView.
                    var invalidResponse = await App.Current.MainPage.DisplayAlert("Account Verification", "Our payment processor, BillingTree, cannot validate your bank account information.  Please use a different form of payment to complete your transaction.", "OK", "More Information");
                    if (invalidResponse == false)
                    {
                        IsBusy = false;
                        await Application.Current.MainPage.Navigation.PushAsync(new GIACTMoreInfoView());
                    }
                    else
                    {
                        IsBusy = false;
                    }
                }
                else
                {
                    IsBusy = false;
                    Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                }
            }
            catch (Exception e)
            {
                IsBusy = false;
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                EmailService.SendErrorLog(e.ToString(),false);
                Dictionary<string, string> properities = new Dictionary<string, string>
                {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, properities);
            }
        }

        /// <summary>
        /// Advances the page counter and sends the new value to PaymentView recipients.
        /// </summary>
        public void Continue()
        {
            currentPage++;
            Messenger.Default.Send<int, PaymentView>(currentPage);
        }

        /// <summary>
        /// Returns whether the current entry can be submitted. Before any submission attempt it
        /// returns true without touching flags. Afterwards it clears every error flag and both
        /// switches, then re-checks the active mode. The switches therefore have to be turned on
        /// again after every validation.
        /// </summary>
        public bool CheckInvalidInformation()
        {
            try
            {
                if (hasAttemptedSubmission == false)
                {
                    return true;
                }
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
                // Clearing the switches through their setters also disables ConfirmPaymentEnabled,
                // so the user must confirm again after any change.
                ConfirmedSwitch = false;
                PolicySwitch = false;
                NoPaymentVisible = false;
                EmailVisible = false;
                CreditCardTypeNumberVisible = false;
                // The card-prefix checks below may set success to true or false. Every later check
                // only sets it to false, so a single failing field decides the result.
                bool success = true;
                // The FIDccType of the chosen company, or -1 when no type is picked or no company
                // name matches.
                int ccTypeIndex = -1;

                if (PickerCardType != -1)
                {
                    foreach (CCCompaniesEntity cc in _model.CreditCardCompanies)
                    {
                        if (CCCompanies[PickerCardType] == cc.Name)
                        {
                            ccTypeIndex = cc.FIDccType;
                        }
                    }
                }


                // Runs whenever a card number is present, in any mode. A leading "34" or "37"
                // needs FIDccType 1, "4" needs 2, "5" needs 3, and "6" needs 4. Any other start
                // fails. For example, "4111…" with type 3 fails and shows
                // CreditCardTypeNumberVisible.
                if (CreditCardNumber.Length > 1)
                {
                    if (CreditCardNumber[0] == '3')
                    {
                        if (CreditCardNumber[1] == '4' || CreditCardNumber[1] == '7')
                        {
                            if (ccTypeIndex == 1)
                            {
                                CreditCardTypeNumberVisible = false;
                                success = true;
                            }
                            else
                            {
                                CreditCardTypeNumberVisible = true;
                                success = false;
                            }
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            success = false;
                        }
                    }
                    else if (CreditCardNumber[0] == '4')
                    {
                        if (ccTypeIndex == 2)
                        {
                            CreditCardTypeNumberVisible = false;
                            success = true;
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            success = false;
                        }
                    }
                    else if (CreditCardNumber[0] == '5')
                    {
                        if (ccTypeIndex == 3)
                        {
                            CreditCardTypeNumberVisible = false;
                            success = true;
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            success = false;
                        }
                    }
                    else if (CreditCardNumber[0] == '6')
                    {
                        if (ccTypeIndex == 4)
                        {
                            CreditCardTypeNumberVisible = false;
                            success = true;
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            success = false;
                        }
                    }
                    else
                    {
                        CreditCardTypeNumberVisible = true;
                        success = false;
                    }
                }
                else if (CreditCardNumber.Length > 0)
                {
                    if (CreditCardNumber[0] == '4')
                    {
                        if (ccTypeIndex == 2)
                        {
                            CreditCardTypeNumberVisible = false;
                            success = true;
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            success = false;
                        }
                    }
                    else if (CreditCardNumber[0] == '5')
                    {
                        if (ccTypeIndex == 3)
                        {
                            CreditCardTypeNumberVisible = false;
                            success = true;
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            success = false;
                        }
                    }
                    else if (CreditCardNumber[0] == '6')
                    {
                        if (ccTypeIndex == 4)
                        {
                            CreditCardTypeNumberVisible = false;
                            success = true;
                        }
                        else
                        {
                            CreditCardTypeNumberVisible = true;
                            success = false;
                        }
                    }
                    else
                    {
                        CreditCardTypeNumberVisible = true;
                        success = false;
                    }
                }

                // With neither new-entry mode on, a saved row must be selected. ccIndex -1 fails
                // and shows the no-method notice, while a selected row passes unless the prefix
                // check above failed.
                if (_newColor != Color.LightGreen && _bankColor != Color.LightGreen)
                {
                    if (ccIndex == -1)
                    {
                        success = false;
                        NoPaymentVisible = true;
                        // The summary flag is raised only when it is not already on. Each field
                        // check below uses the same guard.
                        if (!_errorMessageVisible)
                        {
                            ErrorMessageVisible = true;
                        }
                    }
                }
                else
                {
                    if (_newColor == Color.LightGreen)
                    {
                        #region CC Checks
                        // New-card checks cover the type picked, the month and year present and
                        // valid, the length, and the first digit against the company.
                        if (_pickerCardType < 0)
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            CreditCardTypeVisible = true;
                            success = false;
                        }
                        if (_expirationMonth.Length > 0)
                        {
                            // int.Parse throws on non-numeric input. The catch below then reports
                            // the error and returns false. Values outside 1–12 are flagged.
                            if (int.Parse(_expirationMonth) < 1 || int.Parse(_expirationMonth) > 12)
                            {
                                if (!_errorMessageVisible)
                                {
                                    ErrorMessageVisible = true;
                                }
                                ExpirationMonthVisible = true;
                                success = false;
                            }
                        }
                        else
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            ExpirationMonthVisible = true;
                            success = false;
                        }
                        if (_expirationYear.Length > 0)
                        {
                            // Both sides are two-digit years. For example, a current year ending
                            // in 25 rejects "24" and accepts "25" or later; in the current year a
                            // month already past is rejected too.
                            if (CheckCardExpired(_expirationYear, _expirationMonth))
                            {
                                if (!_errorMessageVisible)
                                {
                                    ErrorMessageVisible = true;
                                }
                                ExpirationYearVisible = true;
                                success = false;
                            }
                        }
                        else
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            ExpirationYearVisible = true;
                            success = false;
                        }
                        // A card number must be at least 16 characters to pass, or 15 when it starts
                        // with 34 or 37. The CreditCardNumber setter only shows "Card Ending in"
                        // text at exactly 16.
                        if (_creditCardNumber.Length < (_creditCardNumber.StartsWith("34") || _creditCardNumber.StartsWith("37") ? 15 : 16))
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            CreditCardNumberVisible = true;
                            success = false;
                        }
                        // Compares the first digit with the company's ccCheckDigit as strings. For
                        // example, a ccCheckDigit of 5 requires a number starting with "5".
                        if (_creditCardNumber.Length > 0 && PickerCardType > -1)
                        {
                            foreach (CCCompaniesEntity cc in _model.CreditCardCompanies)
                            {
                                if (CCCompanies[PickerCardType] == cc.Name)
                                {
                                    if (CreditCardNumber[0].ToString() != cc.ccCheckDigit.ToString())
                                    {
                                        if (!_errorMessageVisible)
                                        {
                                            ErrorMessageVisible = true;
                                        }
                                        CreditCardTypeVisible = true;
                                        success = false;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else if (_bankColor == Color.LightGreen)
                    {
                        #region Bank Account
                        // Bank checks require an account type, a routing number of at least 9
                        // characters, an account number of at least 4, and non-empty name, address
                        // and zip fields. For example, an 8-character routing number such as
                        // "12345678" fails.
                        if (_bankAccountType < 0)
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountTypeVisible = true;
                            success = false;
                        }
                        if (_routingNumber.Length < 9)
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            RoutingNumberVisible = true;
                            success = false;
                        }
                        if (_bankAccountNumber.Length < 4)
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountNumberVisible = true;
                            success = false;
                        }
                        if (_bankName == "")
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankNameVisible = true;
                            success = false;
                        }
                        if (_bankFirstName == "")
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountFirstNameVisible = true;
                            success = false;
                        }
                        if (_bankLastName == "")
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountLastNameVisible = true;
                            success = false;
                        }
                        if (_bankStreetNumber == "")
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountStreetNumberVisible = true;
                            success = false;
                        }
                        if (_bankStreet == "")
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountStreetVisible = true;
                            success = false;
                        }
                        if (_bankCity == "")
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountCityVisible = true;
                            success = false;
                        }
                        // The state or province index is checked according to the visible list.
                        // Any index of 0 or more passes.
                        if (_stateListVisible)
                        {
                            if (_stateIndex < 0)
                            {
                                if (!_errorMessageVisible)
                                {
                                    ErrorMessageVisible = true;
                                }
                                BankAccountStateVisible = true;
                                success = false;
                            }
                        }
                        else
                        {
                            if (_provinceIndex < 0)
                            {
                                if (!_errorMessageVisible)
                                {
                                    ErrorMessageVisible = true;
                                }
                                BankAccountStateVisible = true;
                                success = false;
                            }
                        }
                        if (_bankZipCode == "")
                        {
                            if (!_errorMessageVisible)
                            {
                                ErrorMessageVisible = true;
                            }
                            BankAccountZipCodeVisible = true;
                            success = false;
                        }
                        #endregion
                    }

                }

                return success;
            }
            catch (Exception e)
            {
                EmailService.SendErrorLog(e.ToString(),false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> properities = new Dictionary<string, string>
                {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, properities);
                return false;
            }
        }
        /// <summary>
        /// Province codes map to positions 0–12 in code order. ConfirmPaymentAsync reverses this
        /// map to send a code, so reordering entries changes which code a selection sends.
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
        /// Fifty state codes mapped to positions 0–49 in code order. Codes not listed, as at load,
        /// fall back to position 0.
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
        /// Returns the PIDCustomerCreditCard of a saved card whose company name, last four,
        /// two-digit month and two-digit year all equal the entry, or -1. It returns -1 early when
        /// no type is picked, and only looks at numbers longer than four characters. A month typed
        /// as "3" does not match "03".
        /// </summary>
        private int CheckDuplicateCC()
        {
            foreach (CustCreditCardVaultEntity vault in _model.CustCreditCardVault)
            {
                if (vault.FIDzBankAccountType == (int)OrderFuelCCType.CC && CreditCardNumber.Length > 4)
                {

                    if (PickerCardType < 0)
                    {
                        return -1;
                    }
                    // For example, "4111111111111234" gives "1234".
                    string lastFour = CreditCardNumber.Substring(CreditCardNumber.Length - 4);
                    if (vault.InventoryItemName == CCCompanies[PickerCardType] && vault.LastFour == lastFour)
                    {
                        if (vault.ExpirationDate.ToString("MM") == ExpirationMonth)
                        {
                            if (vault.ExpirationDate.ToString("yy") == ExpirationYear)
                            {
                                return vault.PIDCustomerCreditCard;
                            }
                        }


                    }
                }

            }
            return -1;
        }

        /// <summary>
        /// Returns the PIDCustomerCreditCard of the first non-type-1 vault row whose routing number
        /// equals the entry and whose last four match the end of the typed account number, or -1.
        /// Account numbers of four characters or fewer are never compared.
        /// </summary>
        private int CheckDuplicateBank()
        {
            foreach (CustCreditCardVaultEntity vault in _model.CustCreditCardVault)
            {
                if (vault.FIDzBankAccountType != 1)
                {
                    if (BankAccountNumber.Length > 4)
                    {
                        if (vault.RoutingNumber == RoutingNumber && vault.LastFour == BankAccountNumber.Substring(BankAccountNumber.Length - 4))
                        {
                            return vault.PIDCustomerCreditCard;
                        }
                    }

                }
            }
            return -1;
        }

        /// <summary>
        /// Starts DeleteAsync without awaiting it. DeleteAsync catches its own exceptions.
        /// </summary>
        public void Delete()
        {
            DeleteAsync();
        }

        public async Task DeleteAsync()
        {
            try
            {
                // Nothing is sent unless the user answers "Yes".
                var saved = await App.Current.MainPage.DisplayAlert("Delete Payment Method", "Do you wish to delete this payment method?", "Yes", "No");
                if (saved)
                {
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    IsBusy = true;
                    ActivityColor = Color.Red;
                    // vaultSelected comes from the last row picked in ReceiveMessage(int). With no
                    // row picked, it is "".
                    parameters.Add("vaultID", vaultSelected.ToString());
                    parameters.Add("custNum", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                    // Sends "CC" when a saved card is selected, otherwise "eCheck" whenever
                    // CustBankAccountList is not null, and "" only when that list is null.
                    parameters.Add("cardType", CustCCListSelectedIndex != null ? "CC" : CustBankAccountList != null ? "eCheck" : "");

                    var response = await _model.Delete(parameters);
                    // Success is detected by exact string equality with the model's reply. Any
                    // other reply shows the generic error.
                    if (response == "Deleted Successfuly!")
                    {
                        DeleteButtonVisible = false;
                        IsBusy = true;
                        ActivityColor = Color.LightGreen;
                        loaded = false;
                        // Reloads the lists in the same way as after a save, so the deleted entry
                        // drops out of the rebuilt lists.
                        ReceiveMessage(_loginModel);
                        IsBusy = false;
                        App.Current.MainPage.DisplayAlert("Success!", "Card Deleted Successfully!", "OK");
                    }
                    else
                    {
                        IsBusy = false;
                        App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    }
                }
            }
            catch (Exception e)
            {
                IsBusy = false;
                App.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                EmailService.SendErrorLog(e.ToString(),false);
                Dictionary<string, string> properities = new Dictionary<string, string>
                {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, properities);
            }
        }

        /// <summary>
        /// Subscribes this instance to LoginModel, int and string messages, which route to the
        /// matching ReceiveMessage overload. The string handler is awaited inside its lambda.
        /// Unregister removes all three.
        /// </summary>
        public void Register()
        {
            Messenger.Default.Register<LoginModel>(this, (action) => ReceiveMessage(action));
            Messenger.Default.Register<int>(this, (action) => ReceiveMessage(action));
            Messenger.Default.Register<string>(this, async (action) => await ReceiveMessage(action));
        }
    }
}
