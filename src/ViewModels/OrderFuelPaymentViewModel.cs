/*
 * Drives the fuel-order payment page: it takes the priced order from an OrderFuelPaymentModel
 * message and the account from a LoginModel message, works out what is owed, and lets the user
 * bill the account, pick a saved card or bank account, or type a new one. The order message has to
 * arrive first, because the login handler calls into _model. Amounts travel as formatted currency
 * strings such as Total and PayAmount, parsed back with NumberStyles.Currency at each step.
 * FactorAccountBalance can net a negative account balance against the order. The chosen mode lives
 * in ExistingColor, NewColor and BankColor (LightGreen meaning chosen), together with ccIndex and
 * the two list selections, and CheckInvalidInformation reads that state to gate confirmation.
 * ConfirmPaymentAsync either hands off to SendPaymentCapture, which charges through
 * _model.SendPayment and then records the order, detail lines and receipt, or records the order
 * directly when billing the account or when nothing is due.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Commands;
using phoneApp.Models;
using phoneApp.Services;
using GalaSoft.MvvmLight.Messaging;
using phoneApp.Views;
using phoneApp.ViewModels.Views;
using phoneApp.ListviewTemplates;
using phoneApp.StaticProperties;
using phoneApp.Business_Entities;
using Microsoft.AppCenter.Crashes;

namespace phoneApp.ViewModels
{
    /// <summary>
    /// Every bindable setter raises InvokePropertyChanged with the property name as a literal
    /// string, so a renamed property needs its string changed too, or the bound view stops
    /// refreshing. Several setters (BillToAccount, UseCardBank, ConfirmedSwitch, PolicySwitch,
    /// CreditCardNumber, PayAmount, CardEnding) also write other properties, so assigning them is
    /// more than a plain store.
    /// </summary>
    public class OrderFuelPaymentViewModel : BaseViewModel
    {
        enum UnitOfMeasurement
        {
            Gallons,
            Liters
        }

        /// <summary>
        /// Stays false until ConfirmPaymentAsync first runs. While it is false,
        /// CheckInvalidInformation returns true at once without touching any error flag, so the
        /// form shows no field errors before the first confirm attempt.
        /// </summary>
        private bool hasAttemptedSubmission;

        /// <summary>
        /// Backs TBDVisible, whose setter keeps _notTBDVisible at the opposite value. The only
        /// place that sets it true is the LoginModel handler, for accounts whose accepted payment
        /// method is NONE.
        /// </summary>
        private bool _tbdVisible;

        /// <summary>
        /// Formatted net amount when netting the account balance leaves zero or less to pay. For
        /// example, a 100.00 order against a balance of -150.00 stores the text of -50.00 here. The
        /// branches that write it also set CreditBalanceVisible true.
        /// </summary>
        private string _creditBalance = "";

        /// <summary>
        /// Label for the bill-to-account option. The LoginModel handler replaces it with "Leave
        /// Payment At House" when system setting 129 is "1".
        /// </summary>
        private string _chargeText = "Charge To Account";

        private bool _creditBalanceVisible;

        private bool _creditCardTypeNumberVisible;

        /// <summary>
        /// Account data set by the LoginModel message. Most methods read the current account as
        /// CustBillingQuickLookupList[_index] or [_loginModel.Index]; both name the same entry once
        /// that message has run. Code reached earlier, such as SetPaymentAmountText, checks it for
        /// null.
        /// </summary>
        private LoginModel _loginModel;

        /// <summary>
        /// Priced order, card vault and card companies, set by the OrderFuelPaymentModel message
        /// and null until then. BillToAccount and UseCardBank check it for null, but
        /// FactorAccountBalance, SetPaymentAmountText (outside bill-to-account) and the LoginModel
        /// handler dereference it, so the order message has to come first.
        /// </summary>
        private OrderFuelPaymentModel _model;

        /// <summary>
        /// Text of a negative, non-budget balance when setting 44 is "1". FactorAccountBalance and
        /// the LoginModel handler write it with a leading minus sign and any parentheses removed.
        /// </summary>
        private string _accountBalance = "$0.00";

        private bool _balanceVisible;

        private bool _emailSwitch;

        private bool _emailSwitchVisible;

        private bool _billToAccount;

        private bool _ccMethodSwitch;

        private bool _bankMethodSwitch;

        private string _fuelType = "";

        private string _pricePerGallon = "";

        /// <summary>
        /// Holds either a gallon count as text or the literal "FILL". BillToAccount runs
        /// decimal.Parse on it in its non-FILL branch, so any other non-numeric text throws there.
        /// </summary>
        private string _gallonsToDeliver = "";

        private string _amountOfSale = "";

        private string _deliveryCharge = "$0.00";

        private string _applicableTaxesAndFees = "$0.00";

        private string _additionalCharges = "$0.00";

        /// <summary>
        /// Currency text of the order total, or "FILL" when the order fills the tank. Many branches
        /// test Total == "FILL" before parsing, because "FILL" cannot be parsed as currency.
        /// </summary>
        private string _total = "$0.00";

        private string _accountNumber = "";

        private string _name = "";

        private string _address = "";

        private string _location = "";

        private string _nameLocation = "";

        private string _addressLocation = "";

        private string _locationLocation = "";

        private string _budgetAmountDue;

        private string _nonBudgetAmountdue;

        private bool _agingVisible;

        private bool _budgetVisbile;

        private bool _deliveryChargeVisible = true;

        /// <summary>
        /// Cleared by CalculateCreditRules for accounts whose credit rule locks payment to card or
        /// bank. The LoginModel handler also clears it when nothing is due or the accepted method
        /// is NONE. No code in this class sets it back to true.
        /// </summary>
        private bool _allowPaymentChoice = true;

        /// <summary>
        /// Together with _billToAccount, which starts false, this selects how the order is paid, so
        /// the page opens in card/bank mode. The two setters keep at least one of the flags true:
        /// clearing one while the other is false puts it back on.
        /// </summary>
        private bool _useCardBank = true;

        private bool _paymentOptionsVisible = true;

        private string _paymentNotes = "";

        private bool _creditCardButtonVisible = true;

        private bool _bankButtonVisible = true;

        private string _accountInfoText = "Account Info As It Appears On Check:";

        private bool loaded;

        private bool _existingCCVisible = true;

        private bool _existingBankVisible = true;

        private bool _creditCardCompanyVisible;

        /// <summary>
        /// ChooseNew and ChooseBank, on their toggle-off paths, set this false when the account's
        /// accepted method is NONE and true otherwise. CheckInvalidInformation first clears it,
        /// then applies the same rule when no saved method is chosen and something is due.
        /// </summary>
        private bool _noPaymentVisible = true;

        private bool _accountInfoVisible;

        private List<string> _entryErrors = new List<string>();

        /// <summary>
        /// Holds the selected CustCCItemTemplate object, not a number, or null when no saved card
        /// is chosen. CardEnding and ReceiveMessage(int) choose card or bank handling by whether
        /// this or _custBankListSelectedIndex is non-null. ChooseNew and ChooseBank set both to
        /// null.
        /// </summary>
        private object _custCCListSelectedIndex;

        private object _custBankListSelectedIndex;

        /// <summary>
        /// Saved cards shown in the list, rebuilt by the LoginModel handler. Each item's Index is
        /// its position in this list, and SetCCBank and the duplicate prompt rely on that when they
        /// index back into it.
        /// </summary>
        private List<CustCCItemTemplate> _custCCList = new List<CustCCItemTemplate>();

        private List<CustCCItemTemplate> _custBankAccountList = new List<CustCCItemTemplate>();

        /// <summary>
        /// Incremented by Continue and sent to OrderFuelPaymentView as an int message. It starts at
        /// 0 and nothing here resets it.
        /// </summary>
        private int currentPage;

        private double _heightRequest;

        private double _heightRequest2;

        /// <summary>
        /// Selected position in CCCompanies, or -1 before a company is chosen.
        /// CheckInvalidInformation, CheckDuplicateCC and SendPaymentCapture index CCCompanies with
        /// it and match the name against _model.CreditCardCompanies.
        /// </summary>
        private int _pickerCardType = -1;

        private string _invalidFields = "";

        /// <summary>
        /// Result of the most recent CheckInvalidInformation call. ConfirmPaymentAsync stops and
        /// shows the error summary when it is false.
        /// </summary>
        private bool _confirmedSwitchEnabled;

        private bool _payAmountVisible;

        private bool _creditCardTypeVisible;

        private bool _creditCardNumberVisible;

        private bool _errorMessageVisible;

        private bool _errorMessagesVisible;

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

        private string _emailReceipt = "";

        /// <summary>
        /// Recomputed by the ConfirmedSwitch and PolicySwitch setters. The choose methods and the
        /// CreditCardNumber setter force it false when the payment method changes or the number is
        /// not 16 characters long.
        /// </summary>
        private bool _confirmPaymentEnabled;

        private bool _confirmedSwitch;

        private bool _policySwitch;

        private string _paymentCardConfirmText = "";

        private string _paymentTotalConfirmText = "";

        /// <summary>
        /// Company names offered for card type. PickerCardType indexes this list, and the name is
        /// the key used to find the matching entry in _model.CreditCardCompanies.
        /// </summary>
        private List<string> _ccComapnies = new List<string>();

        /// <summary>
        /// ProvinceIndex and StateIndex are picker positions, and the two dictionaries map
        /// two-letter codes to them and back. Only one pair is in use at a time, chosen by
        /// GetUnitOfMeasurement through _stateListVisible.
        /// </summary>
        private int _provinceIndex;

        private int _stateIndex;

        /// <summary>
        /// Code-to-position map for the province picker, filled by PopulateProvinceDictionary
        /// during the LoginModel handler. ChooseNew and ChooseBank look codes up here, and
        /// SendPaymentCapture searches it in reverse to turn ProvinceIndex back into a code.
        /// </summary>
        private Dictionary<string, int> _provinceDictionary = new Dictionary<string, int>();

        private Dictionary<string, int> _stateDictionary = new Dictionary<string, int>();

        /// <summary>
        /// A value of -1 means no bank account type has been chosen. In bank-entry mode
        /// CheckInvalidInformation rejects anything below 0, and ChooseBank resets the value to -1
        /// when it opens that mode.
        /// </summary>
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
        /// Reset to -1, meaning nothing picked, by ChooseExisting, ChooseNew and ChooseBank.
        /// </summary>
        private int _pickerIndex = -1;

        private string _expiresOn = "";

        /// <summary>
        /// LightGreen while the pay-amount field is editable, LightGray otherwise. PayFullAmount
        /// toggles it and branches on its current value.
        /// </summary>
        private Color _fullAmountColor = Color.LightGray;

        /// <summary>
        /// Amount to charge, as text. It starts as "0.00" without a currency symbol and is later
        /// set to currency-formatted text; both forms parse with NumberStyles.Currency.
        /// </summary>
        private string _payAmount = "0.00";

        private bool _payAmountEnabled;

        /// <summary>
        /// Backs PaymentInfoVisible. The choose methods and ReceiveMessage(int) turn it on when
        /// payment details are to be shown.
        /// </summary>
        private bool _existingCreditCardVisbile;

        private string _cardEnding = "";

        /// <summary>
        /// Position in _model.CustCreditCardVault of the chosen saved card or bank account, or -1
        /// for none and for newly typed details. It is a vault position rather than a list
        /// position, because the lists skip expired and duplicate entries. SendPaymentCapture and
        /// SendFuelOrderReceipt index the vault with it.
        /// </summary>
        private int ccIndex = -1;

        /// <summary>
        /// Copy of LoginModel.Index taken by the LoginModel handler. It selects the account in
        /// CustBillingQuickLookupList for most reads here.
        /// </summary>
        private int _index;

        private bool _paymentVisible;

        private bool _isPickerVisible;

        /// <summary>
        /// The three mode colours double as state. LightGreen marks the mode the user chose (saved
        /// picker, new card or new bank account), and the choose methods toggle on that comparison.
        /// Validation, CardEnding and SendPaymentCapture read NewColor and BankColor to decide
        /// which fields apply.
        /// </summary>
        private Color _existingColor = StaticProperties.SystemColors.OrderFuelColor;

        private Color _newColor = StaticProperties.SystemColors.OrderFuelColor;

        private Color _bankColor = StaticProperties.SystemColors.OrderFuelColor;

        private bool _emailVisible;

        private string _accountNumber2 = "";

        private string _name2 = "";

        private string _address2 = "";

        private string _location2 = "";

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
        /// Colour a mode button returns to when deselected. The same colour is also reset onto
        /// every list item when new-card or bank entry is opened.
        /// </summary>
        private Color defaultColor = StaticProperties.SystemColors.OrderFuelColor;

        private bool _requiredBalanceVisible;

        private bool _payFullButtonVisible = true;

        private bool _totalAmountDueButtonVisible;

        /// <summary>
        /// Amount to pay while RequiredBalanceVisible is true. SendPaymentCapture and
        /// SendFuelOrderReceipt then send it in place of PayAmount.
        /// </summary>
        private string _requiredBalance = "$0.00";

        /// <summary>
        /// Saved by PayFullAmount2 before RequiredBalance is replaced with the full total, and
        /// restored by PayTotalAmountDue, so the two commands swap between the two amounts.
        /// </summary>
        private string _previousRequiredBalance = "";

        /// <summary>
        /// After GetUnitOfMeasurement exactly one of these two flags is true. _stateListVisible
        /// decides which dictionary and index supply the address code.
        /// </summary>
        private bool _provinceListVisible;

        private bool _stateListVisible;

        private int _unitOfMeasurement;

        private bool _confirmPaymentTextVisible = true;

        private string _chargeToAccountTotalConfirmText;

        private bool _confirmChargeToAccountTextVisible;

        private bool _notTBDVisible = true;

        public OrderFuelPaymentViewModel()
        {

        }

        public bool NotTBDVisible
        {
            get { return _notTBDVisible; }
            set
            {
                _notTBDVisible = value;
                InvokePropertyChanged("NotTBDVisible");
            }
        }

        /// <summary>
        /// Setting this also sets NotTBDVisible to the opposite value. Setting NotTBDVisible
        /// directly leaves this one unchanged, so the pair stays opposite only when written through
        /// here.
        /// </summary>
        public bool TBDVisible
        {
            get { return _tbdVisible; }
            set
            {
                _tbdVisible = value;

                NotTBDVisible = !value;

                InvokePropertyChanged("TBDVisible");
            }
        }

        public bool ConfirmPaymentTextVisible
        {
            get { return _confirmPaymentTextVisible; }
            set
            {
                _confirmPaymentTextVisible = value;
                InvokePropertyChanged("ConfirmPaymentTextVisible");
            }
        }

        public string ChargeToAccountTotalConfirmText
        {
            get { return _chargeToAccountTotalConfirmText; }
            set
            {
                _chargeToAccountTotalConfirmText = value;
                InvokePropertyChanged("ChargeToAccountTotalConfirmText");
            }
        }

        public bool ConfirmChargeToAccountTextVisible
        {
            get { return _confirmChargeToAccountTextVisible; }
            set
            {
                _confirmChargeToAccountTextVisible = value;
                InvokePropertyChanged("ConfirmChargeToAccountTextVisible");
            }
        }

        public string CreditBalance
        {
            get { return _creditBalance; }
            set
            {
                _creditBalance = value;
                InvokePropertyChanged("CreditBalance");
            }
        }

        public bool CreditBalanceVisible
        {
            get { return _creditBalanceVisible; }
            set
            {
                _creditBalanceVisible = value;
                InvokePropertyChanged("CreditBalanceVisible");
            }
        }

        public bool PayFullButtonVisible
        {
            get { return _payFullButtonVisible; }
            set
            {
                _payFullButtonVisible = value;
                InvokePropertyChanged("PayFullButtonVisible");
            }
        }

        public bool TotalAmountDueButtonVisible
        {
            get { return _totalAmountDueButtonVisible; }
            set
            {
                _totalAmountDueButtonVisible = value;
                InvokePropertyChanged("TotalAmountDueButtonVisible");
            }
        }

        public bool RequiredBalanceVisible
        {
            get { return _requiredBalanceVisible; }
            set
            {
                _requiredBalanceVisible = value;
                InvokePropertyChanged("RequiredBalanceVisible");
            }
        }

        public string RequiredBalance
        {
            get { return _requiredBalance; }
            set
            {
                _requiredBalance = value;
                InvokePropertyChanged("RequiredBalance");
            }
        }

        public bool CreditCardTypeNumberVisible
        {
            get { return _creditCardTypeNumberVisible; }
            set
            {
                _creditCardTypeNumberVisible = value;
                InvokePropertyChanged("CreditCardTypeNumberVisible");
            }
        }

        public string ChargeText
        {
            get
            {
                return _chargeText;
            }
            set
            {
                _chargeText = value;
                InvokePropertyChanged("ChargeText");
            }
        }

        public string AccountBalance
        {
            get { return _accountBalance; }
            set
            {
                _accountBalance = value;
                InvokePropertyChanged("AccountBalance");
            }
        }

        public bool BalanceVisible
        {
            get { return _balanceVisible; }
            set
            {
                _balanceVisible = value;
                InvokePropertyChanged("BalanceVisible");
            }
        }

        public bool DeliveryChargeVisible
        {
            get { return _deliveryChargeVisible; }
            set
            {
                _deliveryChargeVisible = value;
                InvokePropertyChanged("DeliveryChargeVisible");
            }
        }

        public bool PaymentVisible
        {
            get { return _paymentVisible; }
            set
            {
                _paymentVisible = value;
                InvokePropertyChanged("PaymentVisible");
            }
        }

        /// <summary>
        /// Turning the receipt switch on or off re-runs validation, because while the switch is
        /// visible the email address is checked only when the switch is on. Before the first
        /// submission the re-run simply returns true.
        /// </summary>
        public bool EmailSwitch
        {
            get { return _emailSwitch; }
            set
            {
                _emailSwitch = value;
                InvokePropertyChanged("EmailSwitch");
                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
        }

        public bool EmailSwitchVisible
        {
            get { return _emailSwitchVisible; }
            set
            {
                _emailSwitchVisible = value;
                InvokePropertyChanged("EmailSwitchVisible");
            }
        }

        public bool AllowPaymentChoice
        {
            get { return _allowPaymentChoice; }
            set
            {
                _allowPaymentChoice = value;
                InvokePropertyChanged("AllowPaymentChoice");
            }
        }

        /// <summary>
        /// Choosing charge-to-account turns card/bank mode off, hides the payment options, and
        /// recomputes Total and PayAmount with the account balance netted in. Clearing it is
        /// refused while UseCardBank is also false. The result can still end in card/bank mode,
        /// because CalculateCreditRules may force UseCardBank back on for accounts whose credit
        /// rule locks payment.
        /// </summary>
        public bool BillToAccount
        {
            get
            {
                return _billToAccount;
            }
            set
            {
                // The field is stored before UseCardBank is touched. UseCardBank = false reads
                // BillToAccount in its guard, and with this flag already true the guard lets
                // card/bank mode switch off instead of turning it back on.
                _billToAccount = value;

                if (value)
                {
                    UseCardBank = false;
                    PaymentOptionsVisible = false;
                    ConfirmedSwitchEnabled = CheckInvalidInformation();

                    // Fixed-gallon order. The price is rebuilt from the gallon count, the
                    // per-gallon price less the per-gallon promo, the flat promo, the coupon,
                    // additional charges and the model's delivery charge.
                    if (_model != null && GallonsToDeliver != "FILL")
                    {

                        // Coupon type 1 subtracts CouponTotal as money after multiplying; any
                        // other type subtracts it from the gallon count. With 100 gallons,
                        // TotalFull 3.00, TotalPromoPer 0.10, TotalPromo 5 and CouponTotal 10, and
                        // no other charges, type 1 gives 100 × 2.90 − 5 − 10 = 275.00. Any other
                        // type gives (100 − 10) × 2.90 − 5 = 256.00.
                        if (_model.Coupon.FIDzCouponType == 1)
                        {
                            Total = ((decimal.Parse(GallonsToDeliver) * (_model.TotalFull - _model.TotalPromoPer) - _model.TotalPromo) - (_model.CouponTotal) + decimal.Parse(AdditionalCharges, System.Globalization.NumberStyles.Currency) + decimal.Parse(_model.DeliveryCharge, System.Globalization.NumberStyles.Currency)).ToString("C");
                            // Keeps the total before netting. If the netted figure is zero or
                            // below, Total can go back to the order price while CreditBalance
                            // shows the net and nothing is charged.
                            var TotalHolder = decimal.Parse(Total, System.Globalization.NumberStyles.Currency);

                            // FactorAccountBalance adds a negative, non-budget balance when
                            // setting 44 is "1". It may also write PayAmount itself, which the
                            // branches below then overwrite.
                            Total = FactorAccountBalance(decimal.Parse(Total, System.Globalization.NumberStyles.Currency)).ToString("C");
                            // For example, a 100.00 order against a balance of -150.00 nets to
                            // -50.00: CreditBalance gets that text, Total goes back to 100.00 and
                            // PayAmount becomes $0.00. A 200.00 order nets to 50.00, and PayAmount
                            // takes that amount.
                            if (decimal.Parse(Total, System.Globalization.NumberStyles.Currency) <= 0)
                            {
                                CreditBalanceVisible = true;
                                CreditBalance = Total;
                                Total = TotalHolder.ToString("C");
                                PayAmount = "$0.00";
                            }
                            else
                            {
                                CreditBalanceVisible = false;
                                PayAmount = Total;
                            }
                        }
                        else
                        {
                            // Same netting as the branch above; here the coupon amount reduces the
                            // gallons before the per-gallon price is applied.
                            Total = (((decimal.Parse(GallonsToDeliver) - _model.CouponTotal) * (_model.TotalFull - _model.TotalPromoPer)) - _model.TotalPromo + decimal.Parse(AdditionalCharges, System.Globalization.NumberStyles.Currency) + decimal.Parse(_model.DeliveryCharge, System.Globalization.NumberStyles.Currency)).ToString("C");
                            var TotalHolder = decimal.Parse(Total, System.Globalization.NumberStyles.Currency);

                            Total = FactorAccountBalance(decimal.Parse(Total, System.Globalization.NumberStyles.Currency)).ToString("C");
                            if (decimal.Parse(Total, System.Globalization.NumberStyles.Currency) <= 0)
                            {
                                CreditBalanceVisible = true;
                                CreditBalance = Total;
                                Total = TotalHolder.ToString("C");
                                PayAmount = "$0.00";
                            }
                            else
                            {
                                CreditBalanceVisible = false;
                                PayAmount = Total;
                            }
                        }
                    }
                    else if (_model != null && GallonsToDeliver == "FILL")
                    {
                        if (_model.Coupon.FIDzCouponType == 1)
                        {
                            // For coupon type 1, CouponTotal is subtracted as money; the other
                            // FILL branch below subtracts no coupon.
                            PayAmount = (_model.RealTotal - _model.CouponTotal + decimal.Parse(AdditionalCharges, System.Globalization.NumberStyles.Currency) + decimal.Parse(_model.DeliveryCharge, System.Globalization.NumberStyles.Currency)).ToString("C");
                            var PayAmountHolder = decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency);

                            PayAmount = FactorAccountBalance(decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency)).ToString("C");
                            if (decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency) <= 0)
                            {
                                CreditBalanceVisible = true;
                                CreditBalance = PayAmount;
                                PayAmount = PayAmountHolder.ToString("C");
                                // PayAmount ends as $0.00 on this path, and the netted figure
                                // stays in CreditBalance.
                                PayAmount = "$0.00";
                            }
                            else
                            {
                                CreditBalanceVisible = false;
                            }

                        }
                        else
                        {
                            PayAmount = (_model.RealTotal + decimal.Parse(AdditionalCharges, System.Globalization.NumberStyles.Currency) + decimal.Parse(_model.DeliveryCharge, System.Globalization.NumberStyles.Currency)).ToString("C");
                            var PayAmountHolder = decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency);

                            PayAmount = FactorAccountBalance(decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency)).ToString("C");
                            if (decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency) <= 0)
                            {
                                CreditBalanceVisible = true;
                                CreditBalance = PayAmount;
                                PayAmount = PayAmountHolder.ToString("C");
                                PayAmount = "$0.00";
                            }
                            else
                            {
                                CreditBalanceVisible = false;
                                // Re-assigning the same value re-runs the PayAmount setter, which
                                // rewrites PaymentTotalConfirmText and raises change notification.
                                PayAmount = PayAmount;
                            }
                        }
                    }

                    if (_model != null)
                    {
                        // Netting may have changed the amount, so the pay-full toggle returns to
                        // its default before credit rules are applied.
                        TotalAmountDueButtonVisible = false;
                        PayFullButtonVisible = true;

                        // May set UseCardBank back to true. That setter then sets BillToAccount
                        // false and recomputes the totals for card/bank payment.
                        CalculateCreditRules();
                    }
                }

                // Clearing this flag while card/bank mode is also off is undone, so one of the two
                // modes stays on. For example, BillToAccount = false while UseCardBank is false
                // leaves _billToAccount true.
                if (!value && !UseCardBank)
                {
                    _billToAccount = !value;
                }

                InvokePropertyChanged("BillToAccount");
            }
        }

        /// <summary>
        /// Choosing card or bank payment turns BillToAccount off and resets Total and PayAmount
        /// from the model's TotalInitial, or from RealTotal for a FILL order. It then nets the
        /// balance, applies credit rules and re-validates. Clearing it is refused while
        /// BillToAccount is also false.
        /// </summary>
        public bool UseCardBank
        {
            get
            {
                return _useCardBank;
            }
            set
            {
                // Stored before BillToAccount = false runs, so that setter's guard sees card/bank
                // mode on and lets billing switch off. It also makes the nested
                // CalculateCreditRules call skip its own UseCardBank = true.
                _useCardBank = value;

                if (value)
                {
                    BillToAccount = false;

                    if (_model != null && GallonsToDeliver != "FILL")
                    {
                        // Card/bank payment starts from the model's TotalInitial rather than the
                        // gallon arithmetic BillToAccount uses.
                        Total = _model.TotalInitial.ToString("C");
                        var TotalHolder = decimal.Parse(Total, System.Globalization.NumberStyles.Currency);
                        Total = FactorAccountBalance(decimal.Parse(Total, System.Globalization.NumberStyles.Currency)).ToString("C");
                        if (decimal.Parse(Total, System.Globalization.NumberStyles.Currency) <= 0)
                        {
                            CreditBalanceVisible = true;
                            CreditBalance = Total;
                            Total = TotalHolder.ToString("C");
                            PayAmount = "$0.00";
                        }
                        else
                        {
                            CreditBalanceVisible = false;
                            PayAmount = Total;
                        }
                    }
                    else if (_model != null)
                    {
                        // Setting 44 enables netting the account credit against the order. Either
                        // way a FILL order is priced as RealTotal plus additional charges less the
                        // coupon.
                        if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 44) == "1")
                        {
                            // With netting on, a FILL order's pay amount is RealTotal plus
                            // additional charges less Coupon.Amount, then reduced by any negative,
                            // non-budget balance.
                            var tmpTotal = _model.RealTotal + decimal.Parse(AdditionalCharges, System.Globalization.NumberStyles.Currency) - _model.Coupon.Amount;
                            PayAmount = FactorAccountBalance(tmpTotal).ToString("C");
                            if (decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency) <= 0)
                            {
                                CreditBalanceVisible = true;
                                // Any parentheses are removed from the formatted negative and a
                                // minus sign is put in front, so text such as ($12.50) becomes
                                // -$12.50.
                                CreditBalance = "-" + PayAmount.Replace("(", string.Empty).Replace(")", string.Empty);
                                PayAmount = "$0.00";
                            }
                            else
                            {
                                CreditBalanceVisible = false;
                                PayAmount = PayAmount;
                            }
                        }
                        else
                        {
                            // With netting off no balance is applied, and CreditBalanceVisible
                            // keeps whatever value it had.
                            PayAmount = (_model.RealTotal + decimal.Parse(AdditionalCharges, System.Globalization.NumberStyles.Currency) - _model.Coupon.Amount).ToString("C");
                        }
                    }

                    if (_model != null)
                    {
                        TotalAmountDueButtonVisible = false;
                        PayFullButtonVisible = true;

                        // CalculateCreditRules sees UseCardBank already true here, so it only
                        // adjusts AllowPaymentChoice.
                        CalculateCreditRules();
                    }

                    // Payment options come back into view, since BillToAccount hides them, and
                    // validation runs again for the new mode.
                    PaymentOptionsVisible = true;
                    ConfirmedSwitchEnabled = CheckInvalidInformation();
                }

                // Clearing card/bank mode while BillToAccount is false is undone, so one of the
                // two modes stays on.
                if (!value && !BillToAccount)
                {
                    _useCardBank = !value;
                }

                InvokePropertyChanged("UseCardBank");
            }
        }

        public bool PaymentOptionsVisible
        {
            get { return _paymentOptionsVisible; }
            set
            {
                _paymentOptionsVisible = value;
                InvokePropertyChanged("PaymentOptionsVisible");
            }
        }

        public string AccountNumber
        {
            get { return _accountNumber; }
            set
            {
                _accountNumber = value;
                InvokePropertyChanged("AccountNumber");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                InvokePropertyChanged("Name");
            }
        }

        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                InvokePropertyChanged("Address");
            }
        }

        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                InvokePropertyChanged("Location");
            }
        }

        public string NameLocation
        {
            get { return _nameLocation; }
            set
            {
                _nameLocation = value;
                InvokePropertyChanged("NameLocation");
            }
        }

        public string AddressLocation
        {
            get { return _addressLocation; }
            set
            {
                _addressLocation = value;
                InvokePropertyChanged("AddressLocation");
            }
        }

        public string LocationLocation
        {
            get { return _locationLocation; }
            set
            {
                _locationLocation = value;
                InvokePropertyChanged("LocationLocation");
            }
        }

        public string FuelType
        {
            get
            {
                return _fuelType;
            }
            set
            {
                _fuelType = value;
                InvokePropertyChanged("FuelType");
            }
        }

        public string PricePerGallon
        {
            get { return _pricePerGallon; }
            set
            {
                _pricePerGallon = value;
                InvokePropertyChanged("PricePerGallon");
            }
        }

        public string GallonsToDeliver
        {
            get { return _gallonsToDeliver; }
            set
            {
                _gallonsToDeliver = value;
                InvokePropertyChanged("GallonsToDeliver");
            }
        }

        public string AmountOfSale
        {
            get { return _amountOfSale; }
            set
            {
                _amountOfSale = value;
                InvokePropertyChanged("AmountOfSale");
            }
        }

        public string DeliveryCharge
        {
            get { return _deliveryCharge; }
            set
            {
                _deliveryCharge = value;
                InvokePropertyChanged("DeliveryCharge");
            }
        }

        public string ApplicableTaxesAndFees
        {
            get { return _applicableTaxesAndFees; }
            set
            {
                _applicableTaxesAndFees = value;
                InvokePropertyChanged("ApplicableTaxesAndFees");
            }
        }

        public string AdditionalCharges
        {
            get { return _additionalCharges; }
            set
            {
                _additionalCharges = value;
                InvokePropertyChanged("AdditionalCharges");
            }
        }

        public string Total
        {
            get { return _total; }
            set
            {
                _total = value;
                InvokePropertyChanged("Total");
            }
        }

        /// <summary>
        /// Each read builds a new DelegateCommand with no can-execute condition, so the command can
        /// run in any state. The same applies to the other commands below.
        /// </summary>
        public DelegateCommand ChooseExistingCommand
        {
            get
            {
                return new DelegateCommand(() => ChooseExisting());
            }
        }

        public DelegateCommand ChooseNewCommand
        {
            get
            {
                return new DelegateCommand(() => ChooseNew());
            }
        }

        public DelegateCommand ChooseBankCommand
        {
            get
            {
                return new DelegateCommand(() => ChooseBank());
            }
        }

        public DelegateCommand PayFullAmountCommand
        {
            get
            {
                return new DelegateCommand(() => PayFullAmount());
            }
        }

        /// <summary>
        /// PayFullAmountCommand2 switches the amount to the order's full total;
        /// PayTotalAmountDueCommand switches it back.
        /// </summary>
        public DelegateCommand PayFullAmountCommand2
        {
            get
            {
                return new DelegateCommand(() => PayFullAmount2());
            }
        }

        public DelegateCommand PayTotalAmountDueCommand
        {
            get
            {
                return new DelegateCommand(() => PayTotalAmountDue());
            }
        }

        public DelegateCommand ConfirmPaymentCommand
        {
            get
            {
                return new DelegateCommand(() => ConfirmPayment());
            }
        }

        public DelegateCommand ContinueCommand
        {
            get
            {
                return new DelegateCommand(() => Continue());
            }
        }

        public bool ProvinceListVisible
        {
            get
            {
                return _provinceListVisible;
            }
            set
            {
                _provinceListVisible = value;
                InvokePropertyChanged("ProvinceListVisible");
            }
        }

        public bool StateListVisible
        {
            get
            {
                return _stateListVisible;
            }
            set
            {
                _stateListVisible = value;
                InvokePropertyChanged("StateListVisible");
            }
        }

        public bool CCMethodSwitch
        {
            get
            {
                return _ccMethodSwitch;
            }
            set
            {
                _ccMethodSwitch = value;
                InvokePropertyChanged("CCMethodSwitch");
            }
        }

        public bool BankMethodSwitch
        {
            get
            {
                return _bankMethodSwitch;
            }
            set
            {
                _bankMethodSwitch = value;
                InvokePropertyChanged("BankMethodSwitch");
            }
        }

        public bool AgingVisible
        {
            get { return _agingVisible; }
            set
            {
                _agingVisible = value;
                InvokePropertyChanged("AgingVisible");
            }
        }

        public bool BudgetVisible
        {
            get { return _budgetVisbile; }
            set
            {
                _budgetVisbile = value;
                InvokePropertyChanged("BudgetVisible");
            }
        }

        public string BudgetAmountDue
        {
            get { return _budgetAmountDue; }
            set
            {
                _budgetAmountDue = value;
                InvokePropertyChanged("BudgetAmountDue");
            }
        }

        public string NonBudgetAmountDue
        {
            get { return _nonBudgetAmountdue; }
            set
            {
                _nonBudgetAmountdue = value;
                InvokePropertyChanged("NonBudgetAmountDue");
            }
        }

        public bool CreditCardCompanyVisible
        {
            get { return _creditCardCompanyVisible; }
            set
            {
                _creditCardCompanyVisible = value;
                InvokePropertyChanged("CreditCardCompanyVisible");
            }
        }

        public bool EmailVisible
        {
            get { return _emailVisible; }
            set
            {
                _emailVisible = value;
                InvokePropertyChanged("EmailVisible");
            }
        }

        public string PaymentNotes
        {
            get { return _paymentNotes; }
            set
            {
                _paymentNotes = value;
                InvokePropertyChanged("PaymentNotes");
            }
        }

        public bool CreditCardButtonVisible
        {
            get { return _creditCardButtonVisible; }
            set
            {
                _creditCardButtonVisible = value;
                InvokePropertyChanged("CreditCardButtonVisible");
            }
        }

        public bool BankButtonVisible
        {
            get { return _bankButtonVisible; }
            set
            {
                _bankButtonVisible = value;
                InvokePropertyChanged("BankButtonVisible");
            }
        }

        public bool AccountInfoVisible
        {
            get { return _accountInfoVisible; }
            set
            {
                _accountInfoVisible = value;
                InvokePropertyChanged("AccountInfoVisible");
            }
        }

        public string AccountInfoText
        {
            get { return _accountInfoText; }
            set
            {
                _accountInfoText = value;
                InvokePropertyChanged("AccountInfoText");
            }
        }

        public object CustCCListSelectedIndex
        {
            get { return _custCCListSelectedIndex; }
            set
            {
                _custCCListSelectedIndex = value;
                InvokePropertyChanged("CustCCListSelectedIndex");
            }
        }

        public object CustBankListSelectedIndex
        {
            get { return _custBankListSelectedIndex; }
            set
            {
                _custBankListSelectedIndex = value;
                InvokePropertyChanged("CustBankListSelectedIndex");
            }
        }

        public bool ExistingBankVisible
        {
            get { return _existingBankVisible; }
            set
            {
                _existingBankVisible = value;
                InvokePropertyChanged("ExistingBankVisible");
            }
        }

        public bool ExistingCCVisible
        {
            get { return _existingCCVisible; }
            set
            {
                _existingCCVisible = value;
                InvokePropertyChanged("ExistingCCVisible");
            }
        }

        public bool NoPaymentVisible
        {
            get { return _noPaymentVisible; }
            set
            {
                _noPaymentVisible = value;
                InvokePropertyChanged("NoPaymentVisible");
            }
        }

        public double HeightRequest
        {
            get { return _heightRequest; }
            set
            {
                _heightRequest = value;
                InvokePropertyChanged("HeightRequest");
            }
        }

        public double HeightRequest2
        {
            get { return _heightRequest2; }
            set
            {
                _heightRequest2 = value;
                InvokePropertyChanged("HeightRequest2");
            }
        }

        public List<CustCCItemTemplate> CustCCList
        {
            get { return _custCCList; }
            set
            {
                _custCCList = value;
                InvokePropertyChanged("CustCCList");
            }
        }

        public List<CustCCItemTemplate> CustBankAccountList
        {
            get { return _custBankAccountList; }
            set
            {
                _custBankAccountList = value;
                InvokePropertyChanged("CustBankAccountList");
            }
        }

        public bool ConfirmedSwitchEnabled
        {
            get { return _confirmedSwitchEnabled; }
            set
            {
                _confirmedSwitchEnabled = value;
                InvokePropertyChanged("ConfirmedSwitchEnabled");
            }
        }

        public bool PayAmountVisible
        {
            get { return _payAmountVisible; }
            set
            {
                _payAmountVisible = value;
                InvokePropertyChanged("PayAmountVisible");
            }
        }

        public int PickerCardType
        {
            get { return _pickerCardType; }
            set
            {
                _pickerCardType = value;
                InvokePropertyChanged("PickerCardType");
            }
        }

        public bool CreditCardTypeVisible
        {
            get { return _creditCardTypeVisible; }
            set
            {
                _creditCardTypeVisible = value;
                InvokePropertyChanged("CreditCardTypeVisible");
            }
        }

        public bool CreditCardNumberVisible
        {
            get { return _creditCardNumberVisible; }
            set
            {
                _creditCardNumberVisible = value;
                InvokePropertyChanged("CreditCardNumberVisible");
            }
        }

        public bool ErrorMessageVisible
        {
            get { return _errorMessageVisible; }
            set
            {
                _errorMessageVisible = value;
                InvokePropertyChanged("ErrorMessageVisible");
            }
        }

        public bool ErrorMessagesVisible
        {
            get { return _errorMessagesVisible; }
            set
            {
                _errorMessagesVisible = value;
                InvokePropertyChanged("ErrorMessagesVisible");
            }
        }

        public bool BankAccountZipCodeVisible
        {
            get { return _bankAccountZipCodeVisible; }
            set
            {
                _bankAccountZipCodeVisible = value;
                InvokePropertyChanged("BankAccountZipCodeVisible");
            }
        }

        public bool BankAccountStateVisible
        {
            get { return _bankAccountStateVisible; }
            set
            {
                _bankAccountStateVisible = value;
                InvokePropertyChanged("BankAccountStateVisible");
            }
        }

        public bool BankAccountCityVisible
        {
            get { return _bankAccountCityVisible; }
            set
            {
                _bankAccountCityVisible = value;
                InvokePropertyChanged("BankAccountCityVisible");
            }
        }

        public bool BankAccountStreetVisible
        {
            get { return _bankAccountStreetVisible; }
            set
            {
                _bankAccountStreetVisible = value;
                InvokePropertyChanged("BankAccountStreetVisible");
            }
        }

        public bool BankAccountStreetNumberVisible
        {
            get { return _bankAccountStreetNumberVisible; }
            set
            {
                _bankAccountStreetNumberVisible = value;
                InvokePropertyChanged("BankAccountStreetNumberVisible");
            }
        }

        public bool BankAccountLastNameVisible
        {
            get { return _bankAccountLastNameVisible; }
            set
            {
                _bankAccountLastNameVisible = value;
                InvokePropertyChanged("BankAccountLastNameVisible");
            }
        }

        public bool BankAccountFirstNameVisible
        {
            get { return _bankAccountFirstNameVisible; }
            set
            {
                _bankAccountFirstNameVisible = value;
                InvokePropertyChanged("BankAccountFirstNameVisible");
            }
        }

        public bool BankNameVisible
        {
            get { return _bankNameVisible; }
            set
            {
                _bankNameVisible = value;
                InvokePropertyChanged("BankNameVisible");
            }
        }

        public bool BankAccountNumberVisible
        {
            get { return _bankAccountNumberVisible; }
            set
            {
                _bankAccountNumberVisible = value;
                InvokePropertyChanged("BankAccountNumberVisible");
            }
        }

        public bool RoutingNumberVisible
        {
            get { return _routingNumberVisible; }
            set
            {
                _routingNumberVisible = value;
                InvokePropertyChanged("RoutingNumberVisible");
            }
        }

        public bool BankAccountTypeVisible
        {
            get { return _bankAccountTypeVisible; }
            set
            {
                _bankAccountTypeVisible = value;
                InvokePropertyChanged("BankAccountTypeVisible");
            }
        }

        public bool ExpirationYearVisible
        {
            get { return _expirationYearVisible; }
            set
            {
                _expirationYearVisible = value;
                InvokePropertyChanged("ExpirationYearVisible");
            }
        }

        public bool ExpirationMonthVisible
        {
            get { return _expirationMonthVisible; }
            set
            {
                _expirationMonthVisible = value;
                InvokePropertyChanged("ExpirationMonthVisible");
            }
        }

        public List<string> EntryErrors
        {
            get { return _entryErrors; }
            set
            {
                _entryErrors = value;
                InvokePropertyChanged("EntryErrors");
            }
        }

        public bool ConfirmPaymentEnabled
        {
            get { return _confirmPaymentEnabled; }
            set
            {
                _confirmPaymentEnabled = value;
                InvokePropertyChanged("ConfirmPaymentEnabled");
            }
        }

        public string EmailReceipt
        {
            get { return _emailReceipt; }
            set
            {
                _emailReceipt = value;
                InvokePropertyChanged("EmailReceipt");
            }
        }

        /// <summary>
        /// In card/bank mode, ConfirmPaymentEnabled needs both this switch and PolicySwitch on.
        /// When billing the account, this switch alone decides it.
        /// </summary>
        public bool ConfirmedSwitch
        {
            get
            {
                return _confirmedSwitch;
            }
            set
            {
                _confirmedSwitch = value;

                if (UseCardBank)
                {
                    if (PolicySwitch && value)
                    {
                        ConfirmPaymentEnabled = true;
                    }
                    else
                    {
                        ConfirmPaymentEnabled = false;
                    }
                }
                else if (value)
                {
                    ConfirmPaymentEnabled = true;
                }
                else
                {
                    ConfirmPaymentEnabled = false;
                }

                InvokePropertyChanged("ConfirmedSwitch");
            }
        }

        /// <summary>
        /// Unlike ConfirmedSwitch, this setter requires both switches on in every mode, so turning
        /// the policy switch off while billing the account also disables confirmation.
        /// </summary>
        public bool PolicySwitch
        {
            get
            {
                return _policySwitch;
            }
            set
            {
                _policySwitch = value;

                if (ConfirmedSwitch && value)
                {
                    ConfirmPaymentEnabled = true;
                }
                else
                {
                    ConfirmPaymentEnabled = false;
                }

                InvokePropertyChanged("PolicySwitch");
            }
        }

        public string PaymentTotalConfirmText
        {
            get { return _paymentTotalConfirmText; }
            set
            {
                _paymentTotalConfirmText = value;
                InvokePropertyChanged("PaymentTotalConfirmText");
            }
        }

        public string PaymentCardConfirmText
        {
            get { return _paymentCardConfirmText; }
            set
            {
                _paymentCardConfirmText = value;
                InvokePropertyChanged("PaymentCardConfirmText");
            }
        }

        public List<string> CCCompanies
        {
            get { return _ccComapnies; }
            set
            {
                _ccComapnies = value;
                InvokePropertyChanged("CCCompanies");
            }
        }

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
                InvokePropertyChanged("BankZipCode");
            }
        }

        public int ProvinceIndex
        {
            get { return _provinceIndex; }
            set
            {
                _provinceIndex = value;
                InvokePropertyChanged("ProvinceIndex");
            }
        }

        public int StateIndex
        {
            get { return _stateIndex; }
            set
            {
                _stateIndex = value;
                InvokePropertyChanged("StateIndex");
            }
        }

        public string BankCity
        {
            get { return _bankCity; }
            set
            {
                _bankCity = value;
                InvokePropertyChanged("BankCity");
            }
        }

        public string BankStreet2
        {
            get { return _bankStreet2; }
            set
            {
                _bankStreet2 = value;
                InvokePropertyChanged("BankStreet2");
            }
        }
        public string BankStreet
        {
            get { return _bankStreet; }
            set
            {
                _bankStreet = value;
                InvokePropertyChanged("BankStreet");
            }
        }

        public string BankStreetNumber
        {
            get { return _bankStreetNumber; }
            set
            {
                _bankStreetNumber = value;
                InvokePropertyChanged("BankStreetNumber");
            }
        }

        public string BankLastName
        {
            get { return _bankLastName; }
            set
            {
                _bankLastName = value;
                InvokePropertyChanged("BankLastName");
            }
        }

        public string BankFirstName
        {
            get { return _bankFirstName; }
            set
            {
                _bankFirstName = value;
                InvokePropertyChanged("BankFirstName");
            }
        }

        public bool BankAccountVisible
        {
            get { return _bankAccountVisible; }
            set
            {
                _bankAccountVisible = value;
                InvokePropertyChanged("BankAccountVisible");
            }
        }

        public bool CreditCardInfoVisible
        {
            get { return _creditCardInfoVisible; }
            set
            {
                _creditCardInfoVisible = value;
                InvokePropertyChanged("CreditCardInfoVisible");
            }
        }

        public bool NewCreditCardIsVisible
        {
            get { return _newCreditcardIsVisible; }
            set
            {
                _newCreditcardIsVisible = value;
                InvokePropertyChanged("NewCreditCardIsVisible");
            }
        }

        /// <summary>
        /// Only a 16-character number updates the confirmation text with its last four digits; for
        /// example, a number ending 9876 shows "Card Ending in 9876". Any other length disables
        /// confirmation and shows no payment type.
        /// </summary>
        public string CreditCardNumber
        {
            get { return _creditCardNumber; }
            set
            {
                _creditCardNumber = value;

                if (_creditCardNumber.Length == 16)
                {
                    PaymentCardConfirmText = "Payment Type: \nCard Ending in " + _creditCardNumber.Substring(12, 4);
                }
                else
                {
                    ConfirmPaymentEnabled = false;
                    PaymentCardConfirmText = "Payment Type: \nNone";
                }

                InvokePropertyChanged("CreditCardNumber");
            }
        }

        public string RoutingNumber
        {
            get { return _routingNumber; }
            set
            {
                _routingNumber = value;
                InvokePropertyChanged("RoutingNumber");
            }
        }

        public string BankName
        {
            get { return _bankName; }
            set
            {
                _bankName = value;
                InvokePropertyChanged("BankName");
            }
        }

        public string BankAccountNumber
        {
            get { return _bankAccountNumber; }
            set
            {
                _bankAccountNumber = value;
                InvokePropertyChanged("BankAccountNumber");
            }
        }

        public string ExpirationMonth
        {
            get { return _expirationMonth; }
            set
            {
                _expirationMonth = value;
                InvokePropertyChanged("ExpirationMonth");
            }
        }

        public string ExpirationYear
        {
            get { return _expirationYear; }
            set
            {
                _expirationYear = value;
                InvokePropertyChanged("ExpirationYear");
            }
        }

        public int PickerIndex
        {
            get { return _pickerIndex; }
            set
            {
                _pickerIndex = value;
                InvokePropertyChanged("PickerIndex");
            }
        }

        public bool PayAmountEnabled
        {
            get { return _payAmountEnabled; }
            set
            {
                _payAmountEnabled = value;
                InvokePropertyChanged("PayAmountEnabled");
            }
        }

        public string ExpiresOn
        {
            get
            {
                return _expiresOn;
            }
            set
            {
                _expiresOn = value;
                InvokePropertyChanged("ExpiresOn");
            }
        }

        public bool PaymentInfoVisible
        {
            get { return _existingCreditCardVisbile; }
            set
            {
                _existingCreditCardVisbile = value;
                InvokePropertyChanged("PaymentInfoVisible");
            }
        }

        public Color FullAmountBackground
        {
            get { return _fullAmountColor; }
            set
            {
                _fullAmountColor = value;
                InvokePropertyChanged("FullAmountBackground");
            }
        }

        /// <summary>
        /// Every assignment, including re-assigning the current value, rewrites
        /// PaymentTotalConfirmText through SetPaymentAmountText. That call writes nothing until
        /// _loginModel is set.
        /// </summary>
        public string PayAmount
        {
            get { return _payAmount; }
            set
            {
                _payAmount = value;

                SetPaymentAmountText(value);

                InvokePropertyChanged("PayAmount");
            }
        }

        /// <summary>
        /// The confirmation wording depends on the current selection. A saved bank account gives
        /// bank wording; a saved card or new-card mode gives card wording; any other state falls
        /// back to bank wording. An empty value leaves the prefix with nothing after it.
        /// </summary>
        public string CardEnding
        {
            get
            {
                return _cardEnding;
            }
            set
            {
                _cardEnding = value;

                if (CustBankListSelectedIndex != null)
                {
                    PaymentCardConfirmText = "Payment Type: \nBank account # ending in " + value;
                }
                else if (CustCCListSelectedIndex != null)
                {
                    PaymentCardConfirmText = "Payment Type: \nCard Ending in " + value;
                }
                else if (NewColor == Color.LightGreen)
                {
                    PaymentCardConfirmText = "Payment Type: \nCard Ending in " + value;
                }
                else
                {
                    PaymentCardConfirmText = "Payment Type: \nBank account # ending in " + value;
                }


                InvokePropertyChanged("CardEnding");
            }
        }

        /// <summary>
        /// Plain wrapper without change notification. The LoginModel message handler assigns
        /// _loginModel directly rather than going through this property.
        /// </summary>
        public LoginModel LoginModel
        {
            get { return _loginModel; }
            set
            {
                _loginModel = value;
            }
        }

        public Color ExistingColor
        {
            get { return _existingColor; }
            set
            {
                _existingColor = value;
                InvokePropertyChanged("ExistingColor");
            }
        }

        public Color NewColor
        {
            get { return _newColor; }
            set
            {
                _newColor = value;
                InvokePropertyChanged("NewColor");
            }
        }

        public Color BankColor
        {
            get { return _bankColor; }
            set
            {
                _bankColor = value;
                InvokePropertyChanged("BankColor");
            }
        }

        public bool PickerVisible
        {
            get { return _isPickerVisible; }
            set
            {
                _isPickerVisible = value;
                InvokePropertyChanged("PickerVisible");
            }
        }

        public Color BalanceColor
        {
            get { return _balanceColor; }
            set
            {
                _balanceColor = value;
                InvokePropertyChanged("BalanceColor");
            }
        }

        public string AccountNumber2
        {
            get { return _accountNumber2; }
            set
            {
                _accountNumber2 = value;
                InvokePropertyChanged("AccountNumber2");
            }
        }

        public string Name2
        {
            get { return _name2; }
            set
            {
                _name2 = value;
                InvokePropertyChanged("Name2");
            }
        }

        public string Address2
        {
            get { return _address2; }
            set
            {
                _address2 = value;
                InvokePropertyChanged("Address2");
            }
        }

        public string Location2
        {
            get { return _location2; }
            set
            {
                _location2 = value;
                InvokePropertyChanged("Location2");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                InvokePropertyChanged("Message");
            }
        }

        public string Balance
        {
            get { return _balance; }
            set
            {
                _balance = value;
                InvokePropertyChanged("Balance");
            }
        }

        public string CurrentBalance
        {
            get { return _currentBalance; }
            set
            {
                _currentBalance = value;
                InvokePropertyChanged("CurrentBalance");
            }
        }

        public string ThirtyDay
        {
            get { return _thirtyDay; }
            set
            {
                _thirtyDay = value;
                InvokePropertyChanged("ThirtyDay");
            }
        }

        public string SixtyDay
        {
            get { return _sixtyDay; }
            set
            {
                _sixtyDay = value;
                InvokePropertyChanged("SixtyDay");
            }
        }

        public string NinetyDay
        {
            get { return _ninetyDay; }
            set
            {
                _ninetyDay = value;
                InvokePropertyChanged("NinetyDay");
            }
        }

        public string OneTwentyDay
        {
            get { return _oneTwentyDay; }
            set
            {
                _oneTwentyDay = value;
                InvokePropertyChanged("OneTwentyDay");
            }
        }

        public string BalanceMessage
        {
            get { return _balanceMessage; }
            set
            {
                _balanceMessage = value;
                InvokePropertyChanged("BalanceMessage");
            }
        }

        /// <summary>
        /// Stores the list item at the given position as the saved card or bank selection. A value
        /// of -1 leaves the current selection untouched, and a position outside the list throws.
        /// The method contains no await, so it completes synchronously.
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
                if (index != -1)
                {
                    CustBankListSelectedIndex = CustBankAccountList[index];
                }
            }
        }

        /// <summary>
        /// Looks for a saved card matching the typed one: same company name, same last four digits,
        /// and expiry formatted as MM and yy equal to ExpirationMonth and ExpirationYear. An expiry
        /// month of 7, for example, formats as "07", so it matches only if "07" was entered.
        /// Returns that entry's PIDCustomerCreditCard, or -1.
        /// </summary>
        private int CheckDuplicateCC()
        {
            foreach (CustCreditCardVaultEntity cred in _model.CustCreditCardVault)
            {
                if (cred.FIDzBankAccountType == (int)OrderFuelCCType.CC)
                {
                    // A typed number of four characters or fewer skips every card, so -1 is
                    // returned.
                    if (CreditCardNumber.Length > 4)
                    {
                        if (PickerCardType >= 0)
                        {
                            var tmpLastFour = CreditCardNumber.Substring(CreditCardNumber.Length - 4);
                            if (cred.InventoryItemName == CCCompanies[PickerCardType] && cred.LastFour == tmpLastFour)
                            {
                                if (cred.ExpirationDate.ToString("MM") == ExpirationMonth)
                                {
                                    if (cred.ExpirationDate.ToString("yy") == ExpirationYear)
                                    {
                                        return cred.PIDCustomerCreditCard;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without a chosen company, the search stops at the first saved card
                            // that is reached and returns -1.
                            return -1;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Looks for a saved bank entry, meaning any vault type other than card, with the same
        /// routing number and the same last four digits as the typed account number. Returns its
        /// PIDCustomerCreditCard, or -1. Account numbers of four characters or fewer are not
        /// compared.
        /// </summary>
        private int CheckDuplicateBank()
        {
            foreach (CustCreditCardVaultEntity bank in _model.CustCreditCardVault)
            {
                if (bank.FIDzBankAccountType != (int)OrderFuelCCType.CC)
                {
                    if (BankAccountNumber.Length > 4)
                    {
                        var tmpLastFour = BankAccountNumber.Substring(BankAccountNumber.Length - 4);

                        if (bank.RoutingNumber == RoutingNumber)
                        {
                            if (bank.LastFour == tmpLastFour)
                            {
                                return bank.PIDCustomerCreditCard;
                            }
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Handles an int message carrying a tapped row's position in whichever saved list is
        /// selected. It finds the vault entry with the same PIDCustomerCreditCard, records its
        /// vault position in ccIndex, fills CardEnding and ExpiresOn, and closes any open entry
        /// form. With no saved item selected, it moves between the new-card and bank entry forms
        /// instead.
        /// </summary>
        public void ReceiveMessage(int action)
        {
            try
            {
                // Counts every vault entry, cards and bank accounts alike, so ccIndex ends up as a
                // position in _model.CustCreditCardVault rather than in the displayed list.
                var index = 0;
                //when return from adding a card or bank account, refresh information
                if (CustBankListSelectedIndex != null)
                {
                    //check credit cards for correct one based on index: action
                    //set to that card
                    foreach (CustCreditCardVaultEntity credCard in _model.CustCreditCardVault)
                    {
                        // Matches by id rather than by position, because the list omits duplicate
                        // and expired entries. The loop does not stop at a match, so if two vault
                        // entries share an id the later one wins.
                        if (credCard.PIDCustomerCreditCard == CustBankAccountList[action].PIDCustomerCreditCard)
                        {
                            ccIndex = index;

                            //set information on card being paid with
                            CardEnding = credCard.LastFour;
                            ExpiresOn = "Bank Name: " + credCard.BankName;
                        }
                        index++;
                    }

                    // Calling ChooseBank or ChooseNew while its colour is LightGreen takes the
                    // toggle-off path, which closes the new-entry form now that a saved method is
                    // chosen.
                    if (BankColor == Color.LightGreen)
                    {
                        ChooseBank();
                    }

                    if (NewColor == Color.LightGreen)
                    {
                        ChooseNew();
                    }
                }
                else if (CustCCListSelectedIndex != null)
                {
                    //check credit cards for correct one based on index: action
                    //set to that card
                    foreach (CustCreditCardVaultEntity credCard in _model.CustCreditCardVault)
                    {
                        if (credCard.PIDCustomerCreditCard == CustCCList[action].PIDCustomerCreditCard)
                        {
                            ccIndex = index;

                            //set information on card being paid with
                            CardEnding = credCard.LastFour;
                            // For a card, the detail line shows the expiry date formatted as
                            // MM/dd/yyyy; the bank branch above shows the bank name instead.
                            ExpiresOn = "Expires on " + credCard.ExpirationDate.ToString("MM/dd/yyyy");
                        }
                        index++;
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
                else if (NewColor == Color.LightGreen)
                {
                    ChooseBank();
                }
                else
                {
                    ChooseNew();
                }

                // Payment details are shown whatever branch ran, and validation re-runs for the
                // changed selection.
                PaymentInfoVisible = true;

                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
            catch (Exception ex)
            {
                ActivityColor = Color.LightGreen;
                IsBusy = false;
                EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");

                var props = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                Crashes.TrackError(ex, props);
            }
        }

        /// <summary>
        /// Handles string commands from the page. "Validate" re-runs validation, "Duplicates"
        /// offers a matching saved method in place of the one being typed, "NavigatePayment" sends
        /// the payment policy text to PaymentPolicyView, and "Unregister" removes this instance's
        /// messenger handlers. Any other string does nothing.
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
                    // Only the entry form that is open is checked: bank entry first, then new
                    // card.
                    if (BankColor == Color.LightGreen)
                    {
                        var id = CheckDuplicateBank();

                        if (id != -1)
                        {
                            if (await Application.Current.MainPage.DisplayAlert("Duplicate Checking", "We detected a possible existing checking account. Would you like to use this instead?", "Yes", "No"))
                            {
                                //find existing id to use
                                foreach (CustCCItemTemplate bank in CustBankAccountList)
                                {
                                    if (bank.PIDCustomerCreditCard == id)
                                    {
                                        // bank.Index equals the item's position in
                                        // CustBankAccountList, so this selects that item.
                                        // ChooseBank then takes its toggle-off path, because
                                        // BankColor is still LightGreen.
                                        CustBankListSelectedIndex = CustBankAccountList[bank.Index];
                                        ChooseBank();
                                    }
                                }
                            }
                        }
                    }
                    else if (NewColor == Color.LightGreen)
                    {
                        var id = CheckDuplicateCC();

                        if (id != -1)
                        {
                            // DisplayAlert with two buttons returns true for "Yes", so answering
                            // "No" keeps the typed card.
                            if (await Application.Current.MainPage.DisplayAlert("Duplicate Credit Card", "We detected a possible existing credit card. Would you like to use this instead?", "Yes", "No"))
                            {
                                //find existing id to use
                                foreach (CustCCItemTemplate cred in CustCCList)
                                {
                                    if (cred.PIDCustomerCreditCard == id)
                                    {
                                        // cred.Index is the item's position in CustCCList.
                                        // ChooseNew then closes new-card entry, because NewColor
                                        // is still LightGreen.
                                        CustCCListSelectedIndex = CustCCList[cred.Index];
                                        ChooseNew();
                                    }
                                }
                            }
                        }
                    }
                }
                else if (action == "NavigatePayment")
                {
                    // Sends the account's payment policy text to PaymentPolicyView as a string
                    // message.
                    Messenger.Default.Send<string, PaymentPolicyView>(_loginModel.PaymentPolicy.Message);
                }
                else if (action == "Unregister")
                {
                    // Unregisters every handler of each type for this instance.
                    Messenger.Default.Unregister<LoginModel>(this);
                    Messenger.Default.Unregister<int>(this);
                    Messenger.Default.Unregister<string>(this);
                    Messenger.Default.Unregister<OrderFuelPaymentModel>(this);
                }
            }
            catch (Exception ex)
            {
                EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");

                var props = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                Crashes.TrackError(ex, props);
            }
        }

        /// <summary>
        /// Toggles the saved-method picker. Turning it off hides the picker and payment details and
        /// clears both confirmation switches. Turning it on clears the card details, deselects
        /// new-card and bank modes and shows the picker.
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
                    // Opening the picker leaves CustCCListSelectedIndex, CustBankListSelectedIndex
                    // and ccIndex as they were; only the displayed card details and the
                    // confirmation text are cleared.
                    ExistingColor = Color.LightGreen;
                    PickerVisible = true;
                    CreditCardInfoVisible = true;
                    PaymentInfoVisible = false;
                    BankAccountVisible = false;
                    AccountInfoVisible = false;
                }

                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
            catch (Exception ex)
            {
                EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");

                var props = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                Crashes.TrackError(ex, props);
            }
        }

        /// <summary>
        /// Toggles new-card entry. Turning it on clears any saved selection and ccIndex, pre-fills
        /// the billing name and address from the account, and resets list highlights. Turning it
        /// off hides the form. Either way both confirmation switches are cleared, so the user has
        /// to confirm again.
        /// </summary>
        public void ChooseNew()
        {
            try
            {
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

                    // This sets the final NoPaymentVisible on the toggle-off path, replacing the
                    // value set from ccIndex earlier in this branch: false when the account's
                    // accepted method is NONE, otherwise true.
                    if (_loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.NONE)
                    {
                        NoPaymentVisible = false;
                    }
                    else
                    {
                        NoPaymentVisible = true;
                    }
                }
                else
                {
                    AccountInfoText = "Billing Information:";
                    // Both saved selections are cleared, so CardEnding and ReceiveMessage(int)
                    // treat the payment as new-card entry.
                    CustCCListSelectedIndex = null;
                    CustBankListSelectedIndex = null;
                    NoPaymentVisible = false;
                    CardEnding = "";
                    ExpiresOn = "";
                    // ccIndex is reset to -1 because a new card has no vault position.
                    // SendPaymentCapture then sends an empty vaultID and reads the typed card
                    // number.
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
                    // Re-assigning the typed number re-runs its setter, so a 16-character number
                    // already in the field shows its last four in the confirmation text.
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
                    // The account's State code picks the picker position from the state or
                    // province map, chosen by _stateListVisible. An unknown code gives position 0,
                    // the first entry. For example, "TX" gives StateIndex 42 and "ON" gives
                    // ProvinceIndex 8.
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

                    // List backgrounds are reset, then each list is re-assigned to itself. The
                    // same reference goes back in, so the setter's only effect is the change
                    // notification that redraws the rows.
                    foreach (CustCCItemTemplate item in CustCCList)
                    {
                        item.BackgroundColor = StaticProperties.SystemColors.OrderFuelColor;
                    }

                    foreach (CustCCItemTemplate item in CustBankAccountList)
                    {
                        item.BackgroundColor = StaticProperties.SystemColors.OrderFuelColor;
                    }

                    CustBankAccountList = CustBankAccountList;
                    CustCCList = CustCCList;
                }
                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
            catch (Exception ex)
            {
                EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");

                var props = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                Crashes.TrackError(ex, props);
            }
        }

        /// <summary>
        /// Toggles new bank-account entry the same way ChooseNew toggles card entry. Opening it
        /// uses the cheque-style heading, clears the account type and shows the bank form.
        /// </summary>
        public void ChooseBank()
        {
            try
            {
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

                    // As in ChooseNew, this replaces the NoPaymentVisible value set from ccIndex
                    // earlier in this branch.
                    if (_loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.NONE)
                    {
                        NoPaymentVisible = false;
                    }
                    else
                    {
                        NoPaymentVisible = true;
                    }
                }
                else
                {
                    AccountInfoText = "Account Info As It Appears On Check:";
                    CustCCListSelectedIndex = null;
                    CustBankListSelectedIndex = null;
                    ccIndex = -1;
                    ConfirmedSwitch = false;
                    PolicySwitch = false;
                    ConfirmPaymentEnabled = false;
                    // The account type goes back to -1 so the user has to pick it again;
                    // validation rejects -1.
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
                    // Unlike ChooseNew, this shows the bank form and leaves CreditCardNumber
                    // unassigned.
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

                    foreach (CustCCItemTemplate item in CustCCList)
                    {
                        item.BackgroundColor = StaticProperties.SystemColors.OrderFuelColor;
                    }
                    // The re-assignments only raise change notification, since the same list
                    // objects go back in.
                    CustCCList = CustCCList;

                    foreach (CustCCItemTemplate item in CustBankAccountList)
                    {
                        item.BackgroundColor = StaticProperties.SystemColors.OrderFuelColor;
                    }
                    CustBankAccountList = CustBankAccountList;

                }
                ConfirmedSwitchEnabled = CheckInvalidInformation();
            }
            catch (Exception ex)
            {
                EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");

                var props = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                Crashes.TrackError(ex, props);
            }
        }

        /// <summary>
        /// Maps each two-letter code to a picker position, 0 to 12 in alphabetical order.
        /// Dictionary.Add throws on an existing key, so this can run only once per instance; the
        /// LoginModel handler calls it.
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
        /// Maps fifty two-letter codes to positions 0 to 49 in alphabetical order of the codes, so
        /// "AK" is 0 and "WY" is 49. Like the province map, it can be filled only once per
        /// instance.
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
        /// Switches from the required amount to paying the order's full total. The pay-full button
        /// hides, the amount-due button shows, and the current RequiredBalance is saved for
        /// PayTotalAmountDue to restore.
        /// </summary>
        public void PayFullAmount2()
        {
            if (Total == "FILL")
            {
                // The coupon counts only when Coupon.applyFlag is true; a null or false flag
                // leaves it at 0.
                decimal tmpCoupon = 0M;
                if (_model.Coupon.applyFlag != null)
                {
                    if (_model.Coupon.applyFlag != false)
                    {
                        tmpCoupon = _model.Coupon.Amount;
                    }
                }

                PayFullButtonVisible = false;
                TotalAmountDueButtonVisible = true;

                _previousRequiredBalance = RequiredBalance;
                // On a FILL order this puts the text "FILL" into RequiredBalance.
                RequiredBalance = Total;

                // FILL total is RealTotal less the applicable coupon, plus delivery and additional
                // charges; for example, 300.00 − 10.00 + 25.00 + 5.00 = 320.00. The next line nets
                // it against the account balance.
                PayAmount = (_model.RealTotal - tmpCoupon + decimal.Parse(DeliveryCharge, System.Globalization.NumberStyles.Currency) + decimal.Parse(AdditionalCharges, System.Globalization.NumberStyles.Currency)).ToString("C");
                PayAmount = FactorAccountBalance(decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency)).ToString("C");

            }
            else
            {
                PayFullButtonVisible = false;
                TotalAmountDueButtonVisible = true;

                _previousRequiredBalance = RequiredBalance;
                RequiredBalance = Total;

                // For a priced order the full amount is Total as shown, which the LoginModel
                // handler may already have netted.
                PayAmount = RequiredBalance;
            }
        }

        /// <summary>
        /// Undoes PayFullAmount2 by restoring the saved RequiredBalance and paying that. Until
        /// PayFullAmount2 has run, the saved value is an empty string.
        /// </summary>
        public void PayTotalAmountDue()
        {
            PayFullButtonVisible = true;
            TotalAmountDueButtonVisible = false;

            RequiredBalance = _previousRequiredBalance;

            PayAmount = RequiredBalance;
        }

        /// <summary>
        /// Toggles between a fixed pay amount and one the user types. Turning editing off sets
        /// PayAmount from the account balance with two decimals, so 125.5 becomes "125.50", and a
        /// negative balance gives "0.00". Turning editing on enables the field and sends 1 to
        /// OrderFuelPaymentView.
        /// </summary>
        public void PayFullAmount()
        {
            try
            {
                if (FullAmountBackground == Color.LightGreen)
                {
                    FullAmountBackground = Color.LightGray;
                    if (_loginModel.CustBillingQuickLookupList[_index].Balance < 0)
                    {
                        PayAmount = "0.00";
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
                    Messenger.Default.Send<int, OrderFuelPaymentView>(1);
                    ConfirmedSwitchEnabled = CheckInvalidInformation();
                }
            }
            catch (Exception ex)
            {
                EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");

                var props = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                Crashes.TrackError(ex, props);
            }
        }

        /// <summary>
        /// Runs when the LoginModel message arrives, after the order message has set _model. It
        /// fills the account header, nets the balance into Total or PayAmount, loads saved cards
        /// and bank accounts, hides payment modes the account or settings do not accept, and
        /// applies credit rules. When the accepted method is NONE it switches to bill-to-account.
        /// The state and province maps are filled near the end, and the choose methods depend on
        /// them.
        /// </summary>
        public async Task ReceiveMessageAsync(LoginModel action)
        {
            // Stored first, because the PayAmount re-assignment just below goes through
            // SetPaymentAmountText, which writes nothing while _loginModel is null.
            _loginModel = action;

            //if PayAmount is bigger than rawBalance, we need to inform user of currentbalance
            PayAmount = PayAmount;

            ConfirmPaymentEnabled = false;

            // Decides between the state and province lists before any address code is looked up.
            GetUnitOfMeasurement();

            _index = action.Index;
            AccountNumber = "Account #" + action.CustBillingQuickLookupList[_index].CustNum;

            Name = action.CustBillingQuickLookupList[_index].FirstName + " " + action.CustBillingQuickLookupList[_index].LastName;

            Address = action.CustBillingQuickLookupList[_index].StreetNumber + " " + action.CustBillingQuickLookupList[_index].Street + " " + action.CustBillingQuickLookupList[_index].StreetLine2;

            Location = action.CustBillingQuickLookupList[_index].City + ", " + action.CustBillingQuickLookupList[_index].State + " " + action.CustBillingQuickLookupList[_index].ZipCode;

            // Priced order. Total is replaced by the netted amount when that stays positive. When
            // netting reaches zero or below, Total keeps the original price and the net moves to
            // CreditBalance.
            if (Total != "FILL")
            {
                decimal TotalHolder = decimal.Parse(Total, System.Globalization.NumberStyles.Currency);
                var tmpTotal = FactorAccountBalance(decimal.Parse(Total, System.Globalization.NumberStyles.Currency));

                Total = tmpTotal.ToString("C");
                if (decimal.Parse(Total, System.Globalization.NumberStyles.Currency) <= 0)
                {
                    CreditBalanceVisible = true;
                    CreditBalance = Total;
                    Total = TotalHolder.ToString("C");
                    PayAmount = "$0.00";
                }
                else
                {
                    CreditBalanceVisible = false;
                    PayAmount = Total;
                }
            }
            else
            {
                // FILL order with netting on: RealTotal less Coupon.Amount plus additional
                // charges, reduced by the balance. With netting off nothing is recalculated here,
                // and PayAmount keeps the value set by the order message.
                if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 44) == "1")
                {
                    var tmpTotal = _model.RealTotal - _model.Coupon.Amount + decimal.Parse(AdditionalCharges, System.Globalization.NumberStyles.Currency);
                    var fullBalance = FactorAccountBalance(tmpTotal);

                    PayAmount = fullBalance.ToString("C");
                    if (decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency) <= 0)
                    {
                        CreditBalanceVisible = true;
                        CreditBalance = "-" + PayAmount.Replace("(", string.Empty).Replace(")", string.Empty);
                        PayAmount = "$0.00";
                    }
                    else
                    {
                        CreditBalanceVisible = false;
                        PayAmount = PayAmount;
                    }
                }
            }

            // Setting 129 at "1" relabels the bill-to-account option.
            if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 129) == "1")
            {
                ChargeText = "Leave Payment At House";
            }

            EmailReceipt = _loginModel.CustBillingQuickLookupList[_index].EmailAddress;

            // The busy state is raised before the vault fetch and lowered at the end of this
            // method.
            IsBusy = true;
            ActivityColor = Color.Red;

            // Loads the saved cards and bank accounts that the lists below, the duplicate checks
            // and SendPaymentCapture read from _model.CustCreditCardVault.
            await _model.GetCustCreditCards(_loginModel.CustBillingQuickLookupList[_index].PIDCustBilling);

            // The balance line is shown only when netting is on and the account has a negative,
            // non-budget balance. Its text gets a minus sign with any parentheses removed.
            if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 44) == "1")
            {
                if (_loginModel.CustBillingQuickLookupList[_loginModel.Index].Balance < 0)
                {
                    if (_loginModel.CustBillingQuickLookupList[_loginModel.Index].IsBudget)
                    {
                        BalanceVisible = false;
                    }
                    else
                    {
                        BalanceVisible = true;

                        AccountBalance = "-" + (_loginModel.CustBillingQuickLookupList[_loginModel.Index].Balance).ToString("C").Replace("(", string.Empty).Replace(")", string.Empty);
                    }
                }
                else
                {
                    BalanceVisible = false;
                }
            }
            else
            {
                BalanceVisible = false;
            }

            //populate credit card information if needed
            if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 30) == "1" || _model.GetSystemSettingsValue(_loginModel.SystemSettings, 30) == "2" || _model.GetSystemSettingsValue(_loginModel.SystemSettings, 30) == "3")
            {
                // The lists are built in new objects and assigned once after the loop, so each
                // list setter runs a single time.
                List<CustCCItemTemplate> tmpCCList = new List<CustCCItemTemplate>();
                List<CustCCItemTemplate> tmpBankList = new List<CustCCItemTemplate>();

                // ccCount and bankCount number only the items actually added, so each item's Index
                // is its position in its own list. ccIndex, by contrast, counts vault positions.
                var ccCount = 0;
                var bankCount = 0;
                // Used as sets of keys already shown. A card is skipped when its name, last four
                // and full expiry date text repeat; a bank account is skipped when its last four
                // and routing number repeat.
                var tmpCCCheck = new Dictionary<string, string>();
                var tmpCheckCheck = new Dictionary<string, string>();
                foreach (CustCreditCardVaultEntity credCard in _model.CustCreditCardVault)
                {
                    //check if credit card, else, check if checking account. Checking account has different binds
                    if (credCard.FIDzBankAccountType == (int)OrderFuelCCType.CC)
                    {
                        //show credit cards only if not expired.
                        if (credCard.ExpirationDate > DateTime.Now.AddDays(-1))
                        {
                            //check for duplicates by associating key with Name + LastFour + ExpirationMonth which MUST be unique
                            if (!tmpCCCheck.Keys.Contains(credCard.InventoryItemName + credCard.LastFour + credCard.ExpirationDate.ToString()))
                            {
                                //if valid, add to list to display
                                if (credCard.OrderToShow == 1)
                                {
                                    tmpCCList.Add(new CustCCItemTemplate() { Text = credCard.InventoryItemName + " ending in " + credCard.LastFour + "*", Description = "Expires On " + credCard.ExpirationDate.ToString("MM/dd/yyyy"), Index = ccCount, ForegroundColor = Color.Black, BackgroundColor = StaticProperties.SystemColors.OrderFuelColor, PIDCustomerCreditCard = credCard.PIDCustomerCreditCard });
                                }
                                else
                                {
                                    tmpCCList.Add(new CustCCItemTemplate() { Text = credCard.InventoryItemName + " ending in " + credCard.LastFour, Description = "Expires On " + credCard.ExpirationDate.ToString("MM/dd/yyyy"), Index = ccCount, ForegroundColor = Color.Black, BackgroundColor = StaticProperties.SystemColors.OrderFuelColor, PIDCustomerCreditCard = credCard.PIDCustomerCreditCard });
                                }

                                // The counter and key are recorded only for added cards, so
                                // expired and repeated cards take no list position.
                                ccCount++;
                                tmpCCCheck.Add(credCard.InventoryItemName + credCard.LastFour + credCard.ExpirationDate.ToString(), "");
                            }
                        }

                    }
                    else if (!tmpCheckCheck.Keys.Contains(credCard.LastFour + credCard.RoutingNumber))
                    {
                        //if valid, add to list to display
                        if (credCard.OrderToShow == 1)
                        {
                            // An OrderToShow of 1 adds a trailing asterisk to the row text, for
                            // bank accounts as for cards.
                            tmpBankList.Add(new CustCCItemTemplate() { Text = "Bank account ending in " + credCard.LastFour + "*", Description = credCard.BankName, Index = bankCount, ForegroundColor = Color.Black, BackgroundColor = StaticProperties.SystemColors.OrderFuelColor, PIDCustomerCreditCard = credCard.PIDCustomerCreditCard });
                        }
                        else
                        {
                            tmpBankList.Add(new CustCCItemTemplate() { Text = "Bank account ending in " + credCard.LastFour, Description = credCard.BankName, Index = bankCount, ForegroundColor = Color.Black, BackgroundColor = StaticProperties.SystemColors.OrderFuelColor, PIDCustomerCreditCard = credCard.PIDCustomerCreditCard });
                        }

                        bankCount++;
                        tmpCheckCheck.Add(credCard.LastFour + credCard.RoutingNumber, "");
                    }

                    // Recomputed on every pass, so after the loop the flags reflect the finished
                    // lists. With an empty vault the loop body does not run, and both flags keep
                    // their current values.
                    if (tmpCCList.Count > 0)
                    {
                        ExistingCCVisible = true;
                    }
                    else
                    {
                        ExistingCCVisible = false;
                    }

                    if (tmpBankList.Count > 0)
                    {
                        ExistingBankVisible = true;
                    }
                    else
                    {
                        ExistingBankVisible = false;
                    }
                }

                CustCCList = tmpCCList;
                CustBankAccountList = tmpBankList;

                // Each row is given 50 units, so three cards give a list height of 150.
                HeightRequest = tmpCCList.Count * 50;
                HeightRequest2 = tmpBankList.Count * 50;

                //over writing user's email receipt with default login's email if no custCC email was provided
                if (_loginModel.CustBillingQuickLookupList[_index].EmailAddress == "" || _loginModel.CustBillingQuickLookupList[_index].EmailAddress == null)
                {
                    EmailReceipt = _loginModel.UserName;
                }
                else
                {
                    EmailReceipt = _loginModel.CustBillingQuickLookupList[_index].EmailAddress;
                }

                // Setting 127 at "1" hides the receipt switch. With the switch hidden, validation
                // and both request builders use EmailReceipt unconditionally.
                if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 127) == "1")
                {
                    EmailSwitchVisible = false;
                }
                else
                {
                    EmailSwitchVisible = true;
                }
            }

            //dont allow to recieve payments of cc
            if (_loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.HOMEBALANCE || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.BC || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.CHECK || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.ACH || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.NONE || _model.GetSystemSettingsValue(_loginModel.SystemSettings, 20) == "2")
            {
                // Bank payment is hidden for accounts whose accepted method is HOMEBALANCE, BC,
                // CHECK, ACH or NONE, or when setting 20 is "2".
                BankButtonVisible = false;
                ExistingBankVisible = false;
            }

            if (_loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.HOMEBALANCE || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.BC || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.NONE || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.CREDIT_CARD || _loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.DEBIT_CARD || _model.GetSystemSettingsValue(_loginModel.SystemSettings, 20) == "3")
            {
                // Card payment is hidden for accounts whose accepted method is HOMEBALANCE, BC,
                // NONE, CREDIT_CARD or DEBIT_CARD, or when setting 20 is "3".
                CreditCardButtonVisible = false;
                ExistingCCVisible = false;
            }

            TotalAmountDueButtonVisible = false;
            PayFullButtonVisible = true;

            // Applied after the buttons are set, since a credit rule that locks payment can turn
            // UseCardBank on and recompute the amounts.
            CalculateCreditRules();

            // When nothing is due, for example because a credit balance covers the order, the
            // confirmation text, payment options, mode choice and both amount buttons are hidden.
            if (decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency) == 0)
            {
                ConfirmPaymentTextVisible = false;
                PaymentOptionsVisible = false;
                AllowPaymentChoice = false;
                PayFullButtonVisible = false;
                TotalAmountDueButtonVisible = false;
            }
            else
            {
                PaymentOptionsVisible = true;
                ConfirmPaymentTextVisible = true;
            }

            // An account that accepts no payment method is forced to bill to account, and the
            // BillToAccount setter recomputes the totals.
            if (_loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.NONE)
            {
                NoPaymentVisible = false;
                AllowPaymentChoice = false;
                PaymentOptionsVisible = false;
                TBDVisible = true;

                ConfirmPaymentTextVisible = false;
                BillToAccount = true;
            }
            else
            {
                TBDVisible = false;
            }

            // Card companies are loaded after the lists. Validation and SendPaymentCapture match
            // CCCompanies names against _model.CreditCardCompanies.
            await _model.GetCreditCardCompanies();

            // Filled here, once. ChooseNew, ChooseBank and SendPaymentCapture look codes up in
            // these maps. A second LoginModel message to the same instance would call
            // Dictionary.Add with existing keys and throw.
            PopulateProvinceDictionary();
            PopulateStateDictionary();

            // Before any submission this just sets ConfirmedSwitchEnabled true.
            ConfirmedSwitchEnabled = CheckInvalidInformation();

            IsBusy = false;
        }

        /// <summary>
        /// Applies the account's credit rule. OnTerm, PastDueThreshold and PastDueOffTerm lock
        /// payment to card or bank only while the balance is above zero; PrePaid and DepositsOnly
        /// lock it in every case; PastDue and any other value change nothing. Locking clears
        /// AllowPaymentChoice and turns UseCardBank on if it is off.
        /// </summary>
        public void CalculateCreditRules()
        {
            //FIDzCreditRule
            if (_loginModel.CustBillingQuickLookupList[_index].FIDzCreditRule == (int)CreditRules.OnTerm)
            {
                if (_loginModel.CustBillingQuickLookupList[_index].Balance > 0)
                {
                    AllowPaymentChoice = false;
                    // This guard stops the calls from going round forever. UseCardBank's setter
                    // calls this method again, and by then _useCardBank is already true, so the
                    // nested call skips the assignment.
                    if (!UseCardBank)
                        UseCardBank = true;
                }
            }
            else if (_loginModel.CustBillingQuickLookupList[_index].FIDzCreditRule == (int)CreditRules.PastDueThreshold)
            {
                if (_loginModel.CustBillingQuickLookupList[_index].Balance > 0)
                {
                    AllowPaymentChoice = false;
                    if (!UseCardBank)
                        UseCardBank = true;
                }
            }
            else if (_loginModel.CustBillingQuickLookupList[_index].FIDzCreditRule == (int)CreditRules.PrePaid)
            {
                AllowPaymentChoice = false;
                if (!UseCardBank)
                    UseCardBank = true;
            }
            else if (_loginModel.CustBillingQuickLookupList[_index].FIDzCreditRule == (int)CreditRules.PastDue)
            {
            }
            else if (_loginModel.CustBillingQuickLookupList[_index].FIDzCreditRule == (int)CreditRules.PastDueOffTerm)
            {
                if (_loginModel.CustBillingQuickLookupList[_index].Balance > 0)
                {
                    AllowPaymentChoice = false;
                    if (!UseCardBank)
                        UseCardBank = true;
                }
            }
            else if (_loginModel.CustBillingQuickLookupList[_index].FIDzCreditRule == (int)CreditRules.DepositsOnly)
            {
                AllowPaymentChoice = false;
                if (!UseCardBank)
                    UseCardBank = true;
            }
        }

        /// <summary>
        /// Runs when the order message arrives. It copies the order's display texts, hides the
        /// delivery charge when it is zero, sets PayAmount to the FILL estimate or to Total, sends
        /// each promotion text to the view, and gives the model a back-reference to this view
        /// model. It has to run before the LoginModel message, whose handler calls into _model.
        /// </summary>
        public void ReceiveMessageAsync(OrderFuelPaymentModel action)
        {
            _model = action;
            Total = _model.Total;
            AdditionalCharges = _model.AdditionalCharges;
            ApplicableTaxesAndFees = _model.ApplicableTaxesAndFees;
            DeliveryCharge = _model.DeliveryCharge;
            // DeliveryChargeVisible also decides whether a delivery-charge detail line is written
            // with the order, so a zero charge adds none.
            if (decimal.Parse(DeliveryCharge, System.Globalization.NumberStyles.Currency) == 0.00M)
            {
                DeliveryChargeVisible = false;
            }
            FuelType = _model.FuelType;
            PricePerGallon = _model.PricePerGallon;
            GallonsToDeliver = _model.GallonsToDeliver;
            AmountOfSale = _model.AmountOfSale;
            LocationLocation = _model.LocationLocation;
            NameLocation = _model.NameLocation;
            AddressLocation = _model.AddressLocation;

            if (Total == "FILL")
            {
                decimal tmpCoupon = 0M;
                if (_model.Coupon.applyFlag != null)
                {
                    if (_model.Coupon.applyFlag != false)
                    {
                        tmpCoupon = _model.Coupon.Amount;
                    }
                }

                // FILL estimate is RealTotal less any applied coupon, plus delivery and additional
                // charges; for example, 300.00 − 10.00 + 25.00 + 5.00 = 320.00. The account
                // balance is not netted yet; that happens when the LoginModel message arrives.
                PayAmount = (_model.RealTotal - tmpCoupon + decimal.Parse(DeliveryCharge, System.Globalization.NumberStyles.Currency) + +decimal.Parse(AdditionalCharges, System.Globalization.NumberStyles.Currency)).ToString("C");
            }
            else
            {
                PayAmount = Total;
            }

            // Each promotion text goes to the view as its own string message.
            foreach (string str in _model.PromosList)
            {
                Messenger.Default.Send<string, OrderFuelPaymentView>(str);
            }

            _model._ovm = this;

            IsBusy = false;
        }

        /// <summary>
        /// Returns the order total plus a negative, non-budget account balance when setting 44 is
        /// "1"; for example, 120.00 + (−200.00) = −80.00. Otherwise it returns the total unchanged.
        /// It also shows or hides the balance line, and when the result is zero or less it writes
        /// that result to PayAmount before returning.
        /// </summary>
        private decimal FactorAccountBalance(decimal initialTotal)
        {
            decimal ret = 0M;

            //we need to factor this into the order
            if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 44) == "1")
            {
                if (_loginModel.CustBillingQuickLookupList[_loginModel.Index].Balance < 0)
                {
                    if (!_loginModel.CustBillingQuickLookupList[_loginModel.Index].IsBudget)
                    {
                        BalanceVisible = true;

                        AccountBalance = "-" + _loginModel.CustBillingQuickLookupList[_loginModel.Index].Balance.ToString("C").Replace("(", string.Empty).Replace(")", string.Empty);

                        ret = initialTotal + _loginModel.CustBillingQuickLookupList[_loginModel.Index].Balance;
                    }
                    else
                    {
                        ret = initialTotal;

                        BalanceVisible = false;
                    }
                }
                else
                {
                    ret = initialTotal;

                    BalanceVisible = false;
                }
            }
            else
            {
                ret = initialTotal;

                BalanceVisible = false;
            }

            // Callers overwrite PayAmount after this returns, but the write still runs the
            // PayAmount setter and refreshes the confirmation text.
            if (ret <= 0)
            {
                PayAmount = ret.ToString("C");
            }

            return ret;
        }

        /// <summary>
        /// Chooses the confirmation label for an amount. Billing the account gives "Amount Charged
        /// to Account". Otherwise setting 26 at "0" gives "Authorize Amount" and "1" gives "Payment
        /// Amount"; any other value gives "Authorize Amount" for FILL orders and "Payment Amount"
        /// for priced ones. Does nothing before _loginModel is set.
        /// </summary>
        public void SetPaymentAmountText(string value)
        {
            if (_loginModel != null)
            {
                if (BillToAccount)
                {
                    PaymentTotalConfirmText = "Amount Charged to Account: " + value;
                }
                else
                {
                    // Outside bill-to-account this reads _model, so it needs the order message to
                    // have arrived.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 26) == "0")
                    {
                        PaymentTotalConfirmText = "Authorize Amount: " + value;
                    }
                    else if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 26) == "1")
                    {
                        PaymentTotalConfirmText = "Payment Amount: " + value;
                    }
                    else
                    {
                        if (Total == "FILL")
                        {
                            PaymentTotalConfirmText = "Authorize Amount: " + value;
                        }
                        else
                        {
                            PaymentTotalConfirmText = "Payment Amount: " + value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates the fields for the current payment mode and returns whether confirmation may
        /// go ahead. After the first submission it clears every error flag and both confirmation
        /// switches, then sets a field flag and ErrorMessageVisible for each problem found.
        /// Bill-to-account is subject only to the card-prefix check. Any exception is logged and
        /// returns false.
        /// </summary>
        public bool CheckInvalidInformation()
        {
            //we still want all errors highlighted with label next to field if no attempted submissions
            //currently, the clearing of fields is triggered by the card being changed or account type being changed, so this checker is not needed there
            //for the other text fields that user can enter a lot, we only need to check on submission, not every time they retype


            try
            {
                if (!hasAttemptedSubmission)
                {
                    return true;
                }

                // Flags are cleared first so that only the problems found on this pass stay
                // highlighted.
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
                // Clearing both switches sets ConfirmPaymentEnabled false, so after each
                // validation pass the user has to turn them on again.
                ConfirmedSwitch = false;
                PolicySwitch = false;
                NoPaymentVisible = false;
                EmailVisible = false;
                CreditCardTypeNumberVisible = false;
                var check = true;


                // Holds the FIDccType of the company named at PickerCardType, or -1 when no
                // company is picked or no name matches. The prefix check below compares against
                // it.
                var tmpPaymentMethod = -1;
                //find credit card type
                if (PickerCardType != -1)
                {
                    foreach (CCCompaniesEntity comp in _model.CreditCardCompanies)
                    {
                        if (CCCompanies[PickerCardType] == comp.Name)
                        {
                            tmpPaymentMethod = comp.FIDccType;
                        }
                    }
                }

                // This check runs before the mode branches, so a typed card number is checked in
                // every mode. With two or more digits, a prefix of 34 or 37 needs type 1, a
                // leading 4 needs type 2, 5 needs type 3 and 6 needs type 4. Anything else flags a
                // number/type mismatch; for example, a number starting with 4 and a type-3 company
                // fails.
                if (_creditCardNumber.Length > 1)
                {
                    if (CreditCardNumber[0] == '3' && (CreditCardNumber[1] == '4' || CreditCardNumber[1] == '7') && tmpPaymentMethod == 1) //amex
                    {
                        CreditCardTypeNumberVisible = false;
                        check = true;
                    }
                    else if (CreditCardNumber[0] == '4' && tmpPaymentMethod == 2)
                    {
                        CreditCardTypeNumberVisible = false;
                        check = true;
                    }
                    else if (CreditCardNumber[0] == '5' && tmpPaymentMethod == 3)
                    {
                        CreditCardTypeNumberVisible = false;
                        check = true;
                    }
                    else if (CreditCardNumber[0] == '6' && tmpPaymentMethod == 4)
                    {
                        CreditCardTypeNumberVisible = false;
                        check = true;
                    }
                    else
                    {
                        CreditCardTypeNumberVisible = true;
                        check = false;
                    }
                }
                else if (_creditCardNumber.Length > 0)
                {
                    // With a single digit the 34 and 37 prefixes cannot be told apart yet, so only
                    // a leading 4, 5 or 6 is accepted.
                    if (CreditCardNumber[0] == '4' && tmpPaymentMethod == 2)
                    {
                        CreditCardTypeNumberVisible = false;
                        check = true;
                    }
                    else if (CreditCardNumber[0] == '5' && tmpPaymentMethod == 3)
                    {
                        CreditCardTypeNumberVisible = false;
                        check = true;
                    }
                    else if (CreditCardNumber[0] == '6' && tmpPaymentMethod == 4)
                    {
                        CreditCardTypeNumberVisible = false;
                        check = true;
                    }
                    else
                    {
                        CreditCardTypeNumberVisible = true;
                        check = false;
                    }
                }

                // Billing the account needs no payment details, so the mode checks are skipped.
                if (!BillToAccount)
                {
                    // Neither new-card nor bank entry is open, so the payment has to come from a
                    // saved method.
                    if (NewColor != Color.LightGreen && BankColor != Color.LightGreen)
                    {
                        // A saved method is required only when something is due; with PayAmount at
                        // $0.00 and nothing selected this check passes.
                        if (ccIndex == -1 && decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency) > 0)
                        {
                            check = false;
                            if (_loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.NONE)
                            {
                                NoPaymentVisible = false;
                            }
                            else
                            {
                                NoPaymentVisible = true;
                            }

                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                        }

                        // The receipt email is checked when the switch is visible and on, or when
                        // the switch is hidden. The same condition appears in each mode and in
                        // both request builders.
                        if ((EmailSwitchVisible && EmailSwitch) || !EmailSwitchVisible)
                        {
                            if (!CheckValidEmail(EmailReceipt))
                            {
                                if (_errorMessageVisible == false)
                                    ErrorMessageVisible = true;
                                EmailVisible = true;
                                check = false;
                            }
                        }
                    }
                    else if (_newColor == Color.LightGreen)
                    {
                        // New-card entry requires a chosen company, a month from 1 to 12, a year
                        // that is not expired, at least 16 characters, and a first digit equal to
                        // the company's ccCheckDigit.
                        if (_pickerCardType < 0)
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            CreditCardTypeVisible = true;
                            check = false;
                        }
                        if (_expirationMonth.Length > 0)
                        {
                            // A non-numeric entry throws here, and the catch below returns false.
                            if (int.Parse(_expirationMonth) < 1 || int.Parse(_expirationMonth) > 12)
                            {
                                if (_errorMessageVisible == false)
                                    ErrorMessageVisible = true;
                                ExpirationMonthVisible = true;
                                check = false;
                            }
                        }
                        else
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            ExpirationMonthVisible = true;
                            check = false;
                        }

                        if (_expirationYear.Length > 0)
                        {
                            // Compares two-digit years. For example, "24" against the current "25"
                            // fails, and so does an earlier month of the current year.
                            if (CheckCardExpired(_expirationYear, _expirationMonth))
                            {
                                if (_errorMessageVisible == false)
                                    ErrorMessageVisible = true;
                                ExpirationYearVisible = true;
                                check = false;
                            }
                        }
                        else
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            ExpirationYearVisible = true;
                            check = false;
                        }

                        // Only a minimum length is enforced; longer numbers pass this check.
                        if (_creditCardNumber.Length < 16)
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            CreditCardNumberVisible = true;
                            check = false;
                        }

                        if (_creditCardNumber.Length > 0 && PickerCardType > -1)
                        {
                            foreach (CCCompaniesEntity comp in _model.CreditCardCompanies)
                            {
                                if (CCCompanies[PickerCardType] == comp.Name)
                                {
                                    // The first digit is compared as text with the company's
                                    // ccCheckDigit; for example, a ccCheckDigit of 5 and a number
                                    // starting with 4 flags the card type.
                                    if (CreditCardNumber[0].ToString() != comp.ccCheckDigit.ToString())
                                    {
                                        if (_errorMessageVisible == false)
                                            ErrorMessageVisible = true;
                                        CreditCardTypeVisible = true;
                                        check = false;
                                    }
                                }
                            }
                        }

                        if ((EmailSwitchVisible && EmailSwitch) || !EmailSwitchVisible)
                        {
                            if (!CheckValidEmail(EmailReceipt))
                            {
                                if (_errorMessageVisible == false)
                                    ErrorMessageVisible = true;
                                EmailVisible = true;
                                check = false;
                            }
                        }


                    }
                    else if (_bankColor == Color.LightGreen)
                    {
                        // New bank-account entry requires a chosen type, a routing number of at
                        // least 9 characters, an account number of at least 4, and non-empty bank
                        // name, first and last name, street number, street, city, state or
                        // province, and zip.
                        if (_bankAccountType < 0)
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            BankAccountTypeVisible = true;
                            check = false;
                        }
                        if (_routingNumber.Length < 9)
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            RoutingNumberVisible = true;
                            check = false;
                        }
                        if (_bankAccountNumber.Length < 4)
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            BankAccountNumberVisible = true;
                            check = false;
                        }
                        if (_bankName == "")
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            BankNameVisible = true;
                            check = false;
                        }
                        if (_bankFirstName == "")
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            BankAccountFirstNameVisible = true;
                            check = false;
                        }
                        if (_bankLastName == "")
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            BankAccountLastNameVisible = true;
                            check = false;
                        }
                        if (_bankStreetNumber == "")
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            BankAccountStreetNumberVisible = true;
                            check = false;
                        }
                        if (_bankStreet == "")
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            BankAccountStreetVisible = true;
                            check = false;
                        }
                        if (_bankCity == "")
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            BankAccountCityVisible = true;
                            check = false;
                        }
                        if (_stateListVisible)
                        {
                            if (_stateIndex < 0)
                            {
                                if (_errorMessageVisible == false)
                                    ErrorMessageVisible = true;
                                BankAccountStateVisible = true;
                                check = false;
                            }
                        }
                        else
                        {
                            if (_provinceIndex < 0)
                            {
                                if (_errorMessageVisible == false)
                                    ErrorMessageVisible = true;
                                BankAccountStateVisible = true;
                                check = false;
                            }
                        }

                        if (_bankZipCode == "")
                        {
                            if (_errorMessageVisible == false)
                                ErrorMessageVisible = true;
                            BankAccountZipCodeVisible = true;
                            check = false;
                        }

                        if (EmailSwitchVisible && EmailSwitch || !EmailSwitchVisible)
                        {
                            if (!CheckValidEmail(EmailReceipt))
                            {
                                if (_errorMessageVisible == false)
                                    ErrorMessageVisible = true;
                                EmailVisible = true;
                                check = false;
                            }
                        }
                    }
                }

                // The result is false if any rule failed on this pass.
                return check;
            }
            catch (Exception ex)
            {
                EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");

                var props = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                Crashes.TrackError(ex, props);
                // Treating an exception as invalid stops ConfirmPaymentAsync at its validation
                // step.
                return false;
            }
        }

        /// <summary>
        /// Each handler is a new lambda. Unregister below and the string "Unregister" command
        /// remove every handler of each type for this instance.
        /// </summary>
        public void Register()
        {
            // The LoginModel and string handlers await their async methods, and the int and
            // OrderFuelPaymentModel handlers call synchronous overloads. The overload is picked by
            // message type, so an int message reaches ReceiveMessage(int) and a string reaches
            // ReceiveMessage(string).
            Messenger.Default.Register<LoginModel>(this, async (action) => await ReceiveMessageAsync(action));
            Messenger.Default.Register<int>(this, (action) => ReceiveMessage(action));
            Messenger.Default.Register<string>(this, async (action) => await ReceiveMessage(action));
            Messenger.Default.Register<OrderFuelPaymentModel>(this, (action) => ReceiveMessageAsync(action));
        }

        /// <summary>
        /// Makes the same removals as the "Unregister" string command.
        /// </summary>
        public void Unregister()
        {
            Messenger.Default.Unregister<LoginModel>(this);
            Messenger.Default.Unregister<int>(this);
            Messenger.Default.Unregister<string>(this);
            Messenger.Default.Unregister<OrderFuelPaymentModel>(this);
        }

        /// <summary>
        /// Reads the unit-of-measurement setting: 0 shows the state list and any other value shows
        /// the province list. The choice decides which map and index supply the address in
        /// ChooseNew, ChooseBank, validation and SendPaymentCapture.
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

        /// <summary>
        /// Builds the payment request from the current selection and typed details, sends it
        /// through _model.SendPayment, and handles the reply. A required fee is shown to the user,
        /// and the request is resent with feeAcknowledged true only if the user accepts. On success
        /// it records the fuel order, coupon and promo use, the detail lines and the receipt,
        /// refreshes the account list and returns to the root page. Declines and errors are shown
        /// as alerts.
        /// </summary>
        private async Task SendPaymentCapture()
        {
            IsBusy = true;
            ActivityColor = Color.Red;

            // HomeViewModel is sent the current login data before any payment work starts.
            Messenger.Default.Send<LoginModel, HomeViewModel>(_loginModel);

            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();

                parameters = new Dictionary<string, string>();

                parameters.Add("pidCB", _loginModel.CustBillingQuickLookupList[_index].PIDCustBilling.ToString());
                parameters.Add("custNum", _loginModel.CustBillingQuickLookupList[_index].CustNum);

                // payAmount is RequiredBalance while that is shown, otherwise PayAmount, parsed
                // from currency text into a plain decimal string. FILL and priced orders follow
                // the same rule.
                if (Total == "FILL")
                {
                    if (RequiredBalanceVisible)
                    {
                        parameters.Add("payAmount", decimal.Parse(RequiredBalance, System.Globalization.NumberStyles.Currency).ToString());
                    }
                    else
                    {
                        // A FILL order is charged the amount shown on screen.
                        parameters.Add("payAmount", decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency).ToString());
                    }
                }
                else
                {
                    if (RequiredBalanceVisible)
                    {
                        parameters.Add("payAmount", decimal.Parse(RequiredBalance, System.Globalization.NumberStyles.Currency).ToString());
                    }
                    else
                    {
                        parameters.Add("payAmount", decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency).ToString());
                    }
                }

                // ccType is the PIDzPaymentMethod of the company whose name matches the picked
                // entry. If a company is picked but no name matches, no ccType key is added.
                if (PickerCardType > -1)
                {
                    foreach (CCCompaniesEntity comp in _model.CreditCardCompanies)
                    {
                        if (CCCompanies[PickerCardType] == comp.Name)
                        {
                            parameters.Add("ccType", comp.PIDzPaymentMethod.ToString());
                        }
                    }
                }
                else
                {
                    parameters.Add("ccType", "");
                }

                // isCC is true for a new card, follows the vault type for a saved method, and is
                // false for a new bank account.
                if (NewColor == Color.LightGreen)
                {
                    parameters.Add("isCC", "true");
                }
                else if (ccIndex != -1)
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

                // ccNum carries the typed bank account number, the typed card number, or the saved
                // method's last four. The last case indexes the vault with ccIndex, which
                // validation requires to be set whenever an amount is due.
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

                // Bank and expiry fields are sent in every mode, holding whatever the fields
                // currently contain.
                parameters.Add("routingNo", RoutingNumber);
                parameters.Add("bankAcctType", BankAccountType.ToString());
                parameters.Add("bankN", BankName);
                parameters.Add("expM", ExpirationMonth);
                parameters.Add("expY", ExpirationYear);

                if (NewColor == Color.LightGreen)
                {
                    parameters.Add("payT", "CC");
                }
                else if (ccIndex != -1)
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

                parameters.Add("bnkAcctNum", BankAccountNumber);
                parameters.Add("routingNum", RoutingNumber);
                parameters.Add("fN", BankFirstName);
                parameters.Add("lN", BankLastName);
                parameters.Add("streetN", BankStreetNumber);
                parameters.Add("street", BankStreet);
                parameters.Add("city", BankCity);

                // state starts blank and is filled by looking up which code maps to the picker
                // position; for example, StateIndex 42 gives "TX". A position with no code leaves
                // it blank.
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

                // The raw values of settings 30 and 20, and of setting 37 further down, are passed
                // through unchanged.
                parameters.Add("useCCV", _model.GetSystemSettingsValue(_loginModel.SystemSettings, 30));
                parameters.Add("sysPayMeth", _model.GetSystemSettingsValue(_loginModel.SystemSettings, 20));

                // vaultID identifies a saved method; a new card or bank account sends an empty
                // string.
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

                // The receipt address is sent under the same switch rule validation uses;
                // otherwise it is blank.
                if ((EmailSwitchVisible && EmailSwitch) || !EmailSwitchVisible)
                {
                    parameters.Add("tmpEmailAddress", EmailReceipt);
                }
                else
                {
                    parameters.Add("tmpEmailAddress", "");
                }

                // isDefault follows the save-as-default switch of whichever entry form is open.
                // bool.ToString gives "True" or "False", while a saved method sends lowercase
                // "false".
                if (BankColor == Color.LightGreen)
                {
                    parameters.Add("isDefault", BankMethodSwitch.ToString());
                }
                else if (NewColor == Color.LightGreen)
                {
                    parameters.Add("isDefault", CCMethodSwitch.ToString());
                }
                else
                {
                    parameters.Add("isDefault", "false");
                }

                // authType follows setting 26. "0" authorizes cards, saved or new, and captures
                // bank payments. "1" captures everything. "2" behaves like "0" for FILL orders and
                // captures for priced ones. Any other value adds no authType key.
                switch (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 26))
                {
                    case ("0"):
                        {
                            if (ccIndex != -1)
                            {
                                if (_model.CustCreditCardVault[ccIndex].FIDzBankAccountType == (int)OrderFuelCCType.CC)
                                {
                                    parameters.Add("authType", "AUTH_ONLY");
                                }
                                else
                                {
                                    parameters.Add("authType", "AUTH_CAPTURE");
                                }
                            }
                            else if (NewCreditCardIsVisible)
                            {
                                parameters.Add("authType", "AUTH_ONLY");
                            }
                            else
                            {
                                parameters.Add("authType", "AUTH_CAPTURE");
                            }
                        }
                        break;
                    case ("1"):
                        {
                            parameters.Add("authType", "AUTH_CAPTURE");
                        }
                        break;
                    case ("2"):
                        {
                            if (Total == "FILL")
                            {
                                if (ccIndex != -1)
                                {
                                    if (_model.CustCreditCardVault[ccIndex].FIDzBankAccountType == (int)OrderFuelCCType.CC) // cc vs bank
                                    {
                                        parameters.Add("authType", "AUTH_ONLY");
                                    }
                                    else
                                    {
                                        parameters.Add("authType", "AUTH_CAPTURE");
                                    }
                                }
                                else if (NewCreditCardIsVisible)
                                {
                                    parameters.Add("authType", "AUTH_ONLY");
                                }
                                else
                                {
                                    parameters.Add("authType", "AUTH_CAPTURE");
                                }
                            }
                            else
                            {
                                parameters.Add("authType", "AUTH_CAPTURE");
                            }
                        }
                        break;
                }

                parameters.Add("fromFuelOrder", "true");

                parameters.Add("addressLine1Del", NameLocation);
                parameters.Add("addressLine2Del", AddressLocation);
                parameters.Add("addressLine3Del", LocationLocation);

                if (Total == "FILL")
                {
                    parameters.Add("isFill", "true");
                }
                else
                {
                    parameters.Add("isFill", "false");
                }

                parameters.Add("paymentNote", PaymentNotes);

                // For a FILL order whose tax text reads "FILL", taxes are the model's RealTaxes
                // plus each additional charge's TaxTotal plus the delivery charge; for example,
                // 12.40 + 1.10 + 25.00 = 38.50. Otherwise the displayed tax text is parsed as
                // currency.
                decimal totalTaxes = 0.00M;
                if (ApplicableTaxesAndFees == "FILL")
                {
                    totalTaxes = (decimal)_model.RealTaxes;
                    foreach (AdditionalChargeItemTemplate add in _model.AdditionalChargeList)
                    {
                        totalTaxes += (decimal)add.charges.TaxTotal;
                    }

                    totalTaxes += decimal.Parse(_model.DeliveryCharge, System.Globalization.NumberStyles.Currency);
                }
                else
                {
                    totalTaxes = decimal.Parse(ApplicableTaxesAndFees, System.Globalization.NumberStyles.Currency);
                }

                parameters.Add("taxes", totalTaxes.ToString());
                // The first request goes out with feeAcknowledged false; it becomes true only
                // after the user accepts a fee.
                parameters.Add("feeAcknowledged", "false");
                // isDebit comes from the saved vault entry as "True" or "False"; new cards and
                // bank accounts send "false".
                parameters.Add("isDebit", ccIndex == -1 ? "false" : _model.CustCreditCardVault[ccIndex].IsDebit.ToString());

                IsBusy = true;
                ActivityColor = Color.Red;

                string feeAmount = "0"; // the value to store the fee information, to be used in the fuel order > payment table (if accepting the fee)
                var payment = await _model.SendPayment(parameters, _model.LineItemDetails);
                IsBusy = false;

                // When the reply sets feeRequired to "1", its feeAmount is shown as currency and
                // the user chooses whether to continue.
                if (payment.feeRequired == "1") // fee is required, explain to the user the fee, dynamically set the fee to be added and the cvs
                {
                    var feeResult = await Application.Current.MainPage.DisplayAlert(
                        $"Payment Fee",
                        $"The selected payment method is subject to a fee of {Double.Parse(payment.feeAmount).ToString("C")}. Click 'OK' to accept the fee and process your payment. Otherwise, click 'Cancel'.",
                        "OK",
                        "Cancel");

                    // user accepted the fee
                    if (feeResult)
                    {
                        IsBusy = true;
                        // The same parameter set is resent with only feeAcknowledged changed, and
                        // feeAmount is kept for the receipt.
                        parameters["feeAcknowledged"] = "true";
                        feeAmount = payment.feeAmount.ToString();
                        payment = await _model.SendPayment(parameters, _model.LineItemDetails);
                    }
                    else // user denied the fee, back to payment
                    {
                        // Declining the fee returns to the payment page without recording an
                        // order.
                        return;
                    }
                }

                IsBusy = false;

                // An ErrorMessage containing "RECEIPT", in any case, also counts as success here,
                // so the order is still recorded. Status is compared without regard to case.
                if (payment.Status.ToUpper() == "SUCCESS" || payment.ErrorMessage.ToUpper().Contains("RECEIPT"))
                {
                    //create fuel order

                    IsBusy = true;
                    // The order copies the model's fuel, price, gallons, tank level and schedule;
                    // the customer number and login user come from the selected account.
                    FuelOrderEntity fuelOrder = new FuelOrderEntity();
                    fuelOrder.CustomerNumber = _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum;
                    fuelOrder.CustomerPhoneNumber = _model.PhoneNumber;
                    fuelOrder.DateAdded = DateTime.Now;
                    fuelOrder.FIDCustFuel = _model.FIDCustFuel;
                    fuelOrder.FIDUser = _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDLoginUser;
                    fuelOrder.FromMobileApp = true;
                    fuelOrder.FuelName = _model.FuelType;
                    fuelOrder.FuelPrice = decimal.Parse(_model.PricePerGallon, System.Globalization.NumberStyles.Currency);
                    fuelOrder.Gallons = _model.GallonsToDeliver;
                    fuelOrder.HowFullIsTank = _model.HowFullIsTank;
                    if (_model.PromosSend != "")
                    {
                        // The promo code id is the text before the first "|" in the first
                        // comma-separated entry, so "7|X,9|Y," gives 7. Non-numeric text throws
                        // into the catch below.
                        fuelOrder.FIDzFuelOrderPromotionalCode = int.Parse(_model.PromosSend.Split(',')[0].Split('|')[0]);
                    }
                    else
                    {
                        fuelOrder.FIDzFuelOrderPromotionalCode = null;
                    }

                    // The order note is the model's note followed by the delivery charge when it
                    // is non-zero, each additional charge name, and the text before the first
                    // comma of each promo, all joined with " ; ".
                    string tmpNote = _model.Note;

                    if (decimal.Parse(DeliveryCharge, System.Globalization.NumberStyles.Currency) != 0)
                    {
                        tmpNote += " ; Delivery Charge " + DeliveryCharge;
                    }

                    foreach (AdditionalChargeItemTemplate add in _model.AdditionalChargeList)
                    {
                        tmpNote += " ; " + add.Name;
                    }

                    foreach (string promo in _model.PromosList)
                    {
                        tmpNote += " ; " + promo.Split(',')[0];
                    }

                    fuelOrder.OrderNote = tmpNote;

                    fuelOrder.DateScheduled = _model.DateScheduled;
                    // TheTotal is the payAmount actually sent, parsed back from the parameter
                    // string, so an accepted fee is not included.
                    fuelOrder.TheTotal = decimal.Parse(parameters["payAmount"]);

                    int pidCustFuelOrder = await _model.CreateFuelOrder(fuelOrder);

                    // A failed coupon or promo update is only logged; the order stays recorded.
                    bool couponResult = await _model.UpdateCoupon(_model.Coupon.PIDCustomerCoupon);
                    if (couponResult == false)
                    {
                        EmailService.SendErrorLog("Could not update coupon: " + _model.Coupon.PIDCustomerCoupon.ToString(), false);
                    }

                    if (_model.PromosSend != "")
                    {
                        // Trailing commas are trimmed, so "7|X,9|Y," becomes "7|X,9|Y".
                        bool promoResult = await _model.UpdatePromos(_model.PromosSend.TrimEnd(','));
                        if (promoResult == false)
                        {
                            EmailService.SendErrorLog("Could not Update Promos" + _model.PromosSend.TrimEnd(','), false);
                        }
                    }

                    // Writes one detail line per additional charge, with cost and price equal to
                    // the charge price and a quantity of 1.
                    foreach (AdditionalChargeItemTemplate add in _model.AdditionalChargeList)
                    {
                        FuelOrderDetailEntity focs = new FuelOrderDetailEntity();

                        focs.DateAdded = DateTime.Now;
                        focs.Deleted = false;
                        focs.Description = add.Name;
                        focs.FIDCustomerFuel = _model.FIDCustFuel;
                        focs.FIDFuelOrder = pidCustFuelOrder;
                        focs.FIDInventoryItem = add.charges.FIDInventoryItem;
                        focs.FIDInventoryLocation = 0;
                        focs.OurCost = add.charges.Price;
                        focs.Price = add.charges.Price;
                        focs.SubTotal = decimal.Parse(add.charges.SubTotal.ToString());
                        focs.TaxTotal = decimal.Parse(add.charges.TaxTotal.ToString());
                        focs.Quantity = 1;

                        await _model.CreateFuelOrderDetail(focs);
                    }

                    // A promo detail line is written when PromoInvId is set and non-zero.
                    // PromoType 2 records the per-gallon discount TotalPromoPer; any other type
                    // records the flat TotalPromo.
                    if (_model.PromoInvId != null)
                    {
                        if (_model.PromoInvId != 0)
                        {
                            FuelOrderDetailEntity promo = new FuelOrderDetailEntity();
                            promo.DateAdded = DateTime.Now;
                            promo.Deleted = false;
                            promo.Description = _model.PromoName + ((_model.PromoType == 2) ? " (The price includes your Promo Code of " + _model.TotalPromoPer.ToString("C") + " off per gallon.)" : " (The price includes your Promo Code of " + _model.TotalPromo.ToString("C") + " off.)");
                            promo.FIDCustomerFuel = _model.FIDCustFuel;
                            promo.FIDFuelOrder = pidCustFuelOrder;
                            promo.FIDInventoryItem = (int)_model.PromoInvId;
                            promo.FIDInventoryLocation = 0;
                            promo.OurCost = _model.PromoType == 2 ? _model.TotalPromoPer : _model.TotalPromo;
                            promo.Price = _model.PromoType == 2 ? _model.TotalPromoPer : _model.TotalPromo;
                            promo.SubTotal = _model.PromoType == 2 ? _model.TotalPromoPer : _model.TotalPromo;
                            promo.TaxTotal = 0M;
                            promo.Quantity = 1;

                            await _model.CreateFuelOrderDetail(promo);
                        }
                    }

                    // The delivery charge is recorded as a detail line only when it was shown,
                    // which means when it is non-zero.
                    if (DeliveryChargeVisible)
                    {
                        FuelOrderDetailEntity below = new FuelOrderDetailEntity();
                        below.DateAdded = DateTime.Now;
                        below.Deleted = false;
                        below.Description = _model.BelowMinFeeDescription;
                        below.FIDCustomerFuel = _model.FIDCustFuel;
                        below.FIDFuelOrder = pidCustFuelOrder;
                        below.FIDInventoryItem = _model.BelowMinFeeID;
                        below.FIDInventoryLocation = 0;
                        below.OurCost = decimal.Parse(DeliveryCharge, System.Globalization.NumberStyles.Currency);
                        below.Price = decimal.Parse(DeliveryCharge, System.Globalization.NumberStyles.Currency);
                        below.SubTotal = decimal.Parse(DeliveryCharge, System.Globalization.NumberStyles.Currency);
                        below.TaxTotal = 0M;
                        below.Quantity = 1;

                        await _model.CreateFuelOrderDetail(below);
                    }

                    // The receipt request gets the taxes that were sent and the accepted fee, "0"
                    // when none, so its amount matches what was charged.
                    string receipt = await SendFuelOrderReceipt(pidCustFuelOrder.ToString(), parameters["taxes"], DeliveryCharge, true, feeAmount == "0" ? "0" : feeAmount);
                    if (receipt != "SUCCESS")
                    {
                        Application.Current.MainPage.DisplayAlert("Fuel Order Created", "Your fuel order was created successfully but we were unable to send a receipt.", "OK");
                    }
                    else
                    {
                        Application.Current.MainPage.DisplayAlert("Fuel Order Created", "Your fuel order was created successfully.", "OK");
                    }

                    ActivityColor = Color.LightGreen;

                    // The account list is fetched again to pick up new balances, and the selected
                    // position is put back because the list is replaced.
                    var tmpIndex = _loginModel.Index;
                    _loginModel.CustBillingQuickLookupList = await _model.GetCustBillingQuickLookupList(_loginModel.UserName);
                    _loginModel.Index = tmpIndex;
                    IsBusy = false;

                    // Navigation returns to the root page, then HomeViewModel is sent the
                    // refreshed login data.
                    await Application.Current.MainPage.Navigation.PopToRootAsync();
                    Messenger.Default.Send<LoginModel, HomeViewModel>(_loginModel);
                    return;
                }
                else if (payment.Status == "ERROR")
                {
                    // An ERROR reply with a message shows that message and logs ErrorReason; an
                    // empty message shows "Unknown Reason" instead.
                    if (payment.ErrorMessage != "")
                    {
                        if (payment.ErrorMessage.ToUpper().Contains("RECEIPT"))
                        {
                            var tmpIndex = _loginModel.Index;
                            _loginModel.CustBillingQuickLookupList = await _model.GetCustBillingQuickLookupList(_loginModel.UserName);
                            _loginModel.Index = tmpIndex;
                            await Application.Current.MainPage.Navigation.PopToRootAsync();
                            Messenger.Default.Send<LoginModel, HomeViewModel>(_loginModel);
                        }
                        ActivityColor = Color.Red;
                        IsBusy = false;
                        EmailService.SendErrorLog(payment.ErrorReason, false);
                        Application.Current.MainPage.DisplayAlert("Error!", payment.Status + ": " + payment.ErrorMessage, "OK");
                        return;
                    }
                    else
                    {
                        ActivityColor = Color.Red;
                        IsBusy = false;
                        EmailService.SendErrorLog(payment.ErrorReason, false);
                        Application.Current.MainPage.DisplayAlert("Error!", payment.Status + ": Unknown Reason.", "OK");
                        return;
                    }
                }
                else if (payment.Status == "Declined")
                {
                    // A decline shows ErrorReason when it is present, otherwise ErrorMessage,
                    // otherwise "Unknown Reason".
                    ActivityColor = Color.Red;

                    IsBusy = false;

                    if (payment.ErrorReason != "")
                    {
                        Application.Current.MainPage.DisplayAlert("Error!", payment.Status + ": " + payment.ErrorReason, "OK");
                        return;
                    }

                    if (payment.ErrorMessage != "")
                    {
                        Application.Current.MainPage.DisplayAlert("Error!", payment.Status + ": " + payment.ErrorMessage, "OK");
                        return;
                    }

                    Application.Current.MainPage.DisplayAlert("Error!", payment.Status + ": Unknown Reason.", "OK");
                }
                else if (payment.Status.ToUpper() == "INVALIDREQUEST")
                {
                    // Alert user to the fact that the username or routing number is bad
                    var ans = await Application.Current.MainPage.DisplayAlert(
                        "Account Verification",
                        "Our payment processor, BillingTree, cannot validate your bank account information.  Please use a different form of payment to complete your transaction.",
                        "OK",
                        "More Information"
                        );

                    // The alert's second button is labelled "More Information", so a false answer
                    // opens the information view, while "OK" stays on the page.
                    if (!ans)
                    {
                        // Open GIACT more information view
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
                    // Any other status is reported as an unknown reason.
                    ActivityColor = Color.Red;
                    IsBusy = false;
                    Application.Current.MainPage.DisplayAlert("Error!", payment.Status + ": Unknown Reason.", "OK");
                }
            }
            catch (Exception ex)
            {
                // An exception ends the busy state, alerts the user, logs the error and reports it
                // with the customer number.
                IsBusy = false;
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong while sending the payment, if this problem persists please contact support.", "OK");
                EmailService.SendErrorLog(ex.ToString(), false);

                var props = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                Crashes.TrackError(ex, props);
            }
        }

        /// <summary>
        /// Fire-and-forget. An exception from the async path ends in the error alert.
        /// </summary>
        public async void ConfirmPayment()
        {
            try
            {
                await ConfirmPaymentAsync();
            }
            catch (Exception ex)
            {
                IsBusy = false;
                ActivityColor = Color.LightGreen;
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                EmailService.SendErrorLog(ex.ToString(), false);

                var props = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };
                Crashes.TrackError(ex, props);
            }
        }

        /// <summary>
        /// Validates with submission checks on, then takes one of two paths. Card/bank mode with an
        /// amount above zero sends a payment through SendPaymentCapture. Bill-to-account, or
        /// nothing due, records the order directly with its coupon, promo and detail lines and
        /// sends a receipt without card details.
        /// </summary>
        public async Task ConfirmPaymentAsync()
        {
            // From here on CheckInvalidInformation performs full validation, including on later
            // switch and selection changes.
            hasAttemptedSubmission = true;
            ConfirmedSwitchEnabled = CheckInvalidInformation();
            if (!ConfirmedSwitchEnabled)
            {
                // The error summary is shown alongside the per-field flags set during validation.
                ErrorMessagesVisible = true;
                return;
            }

            //send cap
            if (!BillToAccount && decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency) > 0)
            {
                // Setting 26 selects the capture mode. Each listed case starts SendPaymentCapture;
                // any other value sends nothing.
                var captureMode = _model.GetSystemSettingsValue(_loginModel.SystemSettings, 26);

                {
                    switch (captureMode)
                    {
                        // SendPaymentCapture is started without await and handles its own alerts,
                        // errors and navigation.
                        case ("0"):
                            {
                                //auth only - always
                                SendPaymentCapture();
                            }
                            break;

                        case ("1"):
                            {
                                if (decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency) > 0)
                                {
                                    SendPaymentCapture();
                                }
                            }
                            break;

                        case ("2"):
                            {
                                if (decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency) > 0)
                                {
                                    SendPaymentCapture();
                                }
                            }
                            break;
                    }
                }

            }
            else
            {
                // Bill-to-account, or nothing due: no payment request is made.
                IsBusy = true;
                ActivityColor = Color.Red;

                //create fuel order

                IsBusy = true;
                FuelOrderEntity fuelOrder = new FuelOrderEntity();
                // Collects the additional charge names as "A, B" for AdditionalChargeDesc,
                // alongside the note built with " ; ".
                string tmpAdditionalFeeNames = "";
                fuelOrder.CustomerNumber = _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum;
                fuelOrder.CustomerPhoneNumber = _model.PhoneNumber;
                fuelOrder.DateAdded = DateTime.Now;
                fuelOrder.FIDCustFuel = _model.FIDCustFuel;
                fuelOrder.FIDUser = _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDLoginUser;
                fuelOrder.FromMobileApp = true;
                fuelOrder.FuelName = _model.FuelType;
                fuelOrder.FuelPrice = decimal.Parse(_model.PricePerGallon, System.Globalization.NumberStyles.Currency);
                fuelOrder.Gallons = _model.GallonsToDeliver;
                fuelOrder.HowFullIsTank = _model.HowFullIsTank;
                if (_model.PromosSend != "")
                {
                    fuelOrder.FIDzFuelOrderPromotionalCode = int.Parse(_model.PromosSend.Split(',')[0].Split('|')[0]);
                }
                else
                {
                    fuelOrder.FIDzFuelOrderPromotionalCode = null;
                }

                string tmpNote = _model.Note;

                if (decimal.Parse(DeliveryCharge, System.Globalization.NumberStyles.Currency) != 0)
                {
                    tmpNote += " ; Delivery Charge " + DeliveryCharge;
                }

                foreach (AdditionalChargeItemTemplate add in _model.AdditionalChargeList)
                {
                    tmpNote += " ; " + add.Name;

                    if (tmpAdditionalFeeNames == "")
                    {
                        tmpAdditionalFeeNames = add.Name;
                    }
                    else
                    {
                        tmpAdditionalFeeNames = tmpAdditionalFeeNames + ", " + add.Name;
                    }
                }



                foreach (string promo in _model.PromosList)
                {
                    tmpNote += " ; " + promo.Split(',')[0];
                }

                fuelOrder.AdditionalChargeDesc = tmpAdditionalFeeNames;
                fuelOrder.OrderNote = tmpNote;

                fuelOrder.DateScheduled = _model.DateScheduled;
                // TheTotal is the displayed PayAmount, which is $0.00 when a credit balance covers
                // the order.
                fuelOrder.TheTotal = decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency);

                int pidCustFuelOrder = await _model.CreateFuelOrder(fuelOrder);

                // The coupon and promo updates are awaited, but their results are not checked on
                // this path.
                await _model.UpdateCoupon(_model.Coupon.PIDCustomerCoupon);
                await _model.UpdatePromos(_model.PromosSend.TrimEnd(','));

                foreach (AdditionalChargeItemTemplate add in _model.AdditionalChargeList)
                {
                    FuelOrderDetailEntity focs = new FuelOrderDetailEntity();

                    focs.DateAdded = DateTime.Now;
                    focs.Deleted = false;
                    focs.Description = add.Name;
                    focs.FIDCustomerFuel = _model.FIDCustFuel;
                    focs.FIDFuelOrder = pidCustFuelOrder;
                    focs.FIDInventoryItem = add.charges.FIDInventoryItem;
                    focs.FIDInventoryLocation = 0;
                    focs.OurCost = add.charges.Price;
                    focs.Price = add.charges.Price;
                    focs.SubTotal = decimal.Parse(add.charges.SubTotal.ToString());
                    focs.TaxTotal = decimal.Parse(add.charges.TaxTotal.ToString());
                    focs.Quantity = 1;

                    await _model.CreateFuelOrderDetail(focs);
                }

                if (_model.PromoInvId != null)
                {
                    if (_model.PromoInvId != 0)
                    {
                        FuelOrderDetailEntity promo = new FuelOrderDetailEntity();
                        promo.DateAdded = DateTime.Now;
                        promo.Deleted = false;
                        promo.Description = _model.PromoName + ((_model.PromoType == 2) ? " (The price includes your Promo Code of " + _model.TotalPromoPer.ToString("C") + " off per gallon.)" : " (The price includes your Promo Code of " + _model.TotalPromo.ToString("C") + " off.)");
                        promo.FIDCustomerFuel = _model.FIDCustFuel;
                        promo.FIDFuelOrder = pidCustFuelOrder;
                        promo.FIDInventoryItem = (int)_model.PromoInvId;
                        promo.FIDInventoryLocation = 0;
                        promo.OurCost = _model.PromoType == 2 ? _model.TotalPromoPer : _model.TotalPromo;
                        promo.Price = _model.PromoType == 2 ? _model.TotalPromoPer : _model.TotalPromo;
                        promo.SubTotal = _model.PromoType == 2 ? _model.TotalPromoPer : _model.TotalPromo;
                        promo.TaxTotal = 0M;
                        promo.Quantity = 1;

                        await _model.CreateFuelOrderDetail(promo);
                    }
                }

                // As on the payment path, a delivery line is written only for a non-zero delivery
                // charge.
                if (DeliveryChargeVisible)
                {
                    FuelOrderDetailEntity below = new FuelOrderDetailEntity();
                    below.DateAdded = DateTime.Now;
                    below.Deleted = false;
                    below.Description = _model.BelowMinFeeDescription;
                    below.FIDCustomerFuel = _model.FIDCustFuel;
                    below.FIDFuelOrder = pidCustFuelOrder;
                    below.FIDInventoryItem = _model.BelowMinFeeID;
                    below.FIDInventoryLocation = 0;
                    below.OurCost = decimal.Parse(DeliveryCharge, System.Globalization.NumberStyles.Currency);
                    below.Price = decimal.Parse(DeliveryCharge, System.Globalization.NumberStyles.Currency);
                    below.SubTotal = decimal.Parse(DeliveryCharge, System.Globalization.NumberStyles.Currency);
                    below.TaxTotal = 0M;
                    below.Quantity = 1;

                    await _model.CreateFuelOrderDetail(below);
                }

                // With useCC false the receipt sends "Nothing" for the card fields and passes the
                // displayed tax text, which may read "FILL".
                string receipt = await SendFuelOrderReceipt(pidCustFuelOrder.ToString(), ApplicableTaxesAndFees, DeliveryCharge, false, "0");

                ActivityColor = Color.LightGreen;

                // The account list is fetched again, and the selected position is restored on the
                // replaced list.
                var tmpIndex = _loginModel.Index;
                _loginModel.CustBillingQuickLookupList = await _model.GetCustBillingQuickLookupList(_loginModel.UserName);
                _loginModel.Index = tmpIndex;
                IsBusy = false;
                if (receipt != "SUCCESS")
                {
                    Application.Current.MainPage.DisplayAlert("Fuel Order Created", "Your fuel order was created successfully but we were unable to send a receipt.", "OK");
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert("Fuel Order Created", "Your fuel order was created successfully.", "OK");
                }

                await Application.Current.MainPage.Navigation.PopToRootAsync();
            }
        }

        /// <summary>
        /// Builds the receipt request for a recorded order and returns the model's reply; callers
        /// treat "SUCCESS" as sent. It reads the page's current amounts and selection rather than
        /// taking them as arguments.
        /// </summary>
        public async Task<string> SendFuelOrderReceipt(string tmpTransactionID, string taxesAndfees, string deliveryCharge, bool useCC, string convenienceFee = "0")
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("pidCustBilling", _loginModel.CustBillingQuickLookupList[_index].PIDCustBilling.ToString());
            parameters.Add("CustNum", _loginModel.CustBillingQuickLookupList[_index].CustNum);
            parameters.Add("FIDCompany", _loginModel.CustBillingQuickLookupList[_index].FIDCompany.ToString());
            parameters.Add("tmpTransactionID", tmpTransactionID);

            // isFill here follows Total, while the tax fields further down branch on
            // GallonsToDeliver.
            if (Total == "FILL")
            {
                parameters.Add("isFill", "true");
            }
            else
            {
                parameters.Add("isFill", "false");
            }

            parameters.Add("description", PaymentNotes);

            parameters.Add("addressLine1Del", NameLocation);
            parameters.Add("addressLine2Del", AddressLocation);
            parameters.Add("addressLine3Del", LocationLocation);

            if (EmailSwitchVisible && EmailSwitch || !EmailSwitchVisible)
            {
                parameters.Add("tmpEmailAddress", EmailReceipt);
            }
            else
            {
                parameters.Add("tmpEmailAddress", "");
            }

            // The PayAmount sent is "-1" for accounts whose accepted method is NONE,
            // RequiredBalance while that is shown, and otherwise PayAmount plus the convenience
            // fee. FILL and priced orders use the same rule.
            if (Total == "FILL")
            {
                if (_loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.NONE)
                {
                    parameters.Add("PayAmount", "-1");
                }
                else if (RequiredBalanceVisible)
                {
                    parameters.Add("PayAmount", decimal.Parse(RequiredBalance, System.Globalization.NumberStyles.Currency).ToString());
                }
                else
                {
                    // Adds the accepted convenience fee so the receipt matches the amount charged.
                    // For example, 290.00 + 3.50 = 293.50.
                    parameters.Add("PayAmount", (decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency) + decimal.Parse(convenienceFee)).ToString());
                }
            }
            else
            {
                if (_loginModel.CustBillingQuickLookupList[_index].FIDzAcceptedPaymentMethod == (int)PaymentMethods.NONE)
                {
                    parameters.Add("PayAmount", "-1");
                }
                else if (RequiredBalanceVisible)
                {
                    parameters.Add("PayAmount", decimal.Parse(RequiredBalance, System.Globalization.NumberStyles.Currency).ToString());
                }
                else
                {
                    parameters.Add("PayAmount", (decimal.Parse(PayAmount, System.Globalization.NumberStyles.Currency) + decimal.Parse(convenienceFee)).ToString());
                }
            }

            parameters.Add("fromFuelOrder", "true");

            // With useCC set, the receipt names the method: the bank number, the typed card number
            // or the saved last four, and CC or eCheck by the same rules as the payment request.
            if (useCC)
            {
                if (BankAccountVisible)
                {
                    parameters.Add("ccNumber", BankAccountNumber);
                }
                else if (NewCreditCardIsVisible)
                {
                    parameters.Add("ccNumber", CreditCardNumber);
                }
                else
                {
                    parameters.Add("ccNumber", _model.CustCreditCardVault[ccIndex].LastFour);
                }

                if (NewColor == Color.LightGreen)
                {
                    parameters.Add("paymentType", "CC");
                }
                else if (ccIndex != -1)
                {
                    if (_model.CustCreditCardVault[ccIndex].FIDzBankAccountType == (int)OrderFuelCCType.CC)
                    {
                        parameters.Add("paymentType", "CC");
                    }
                    else
                    {
                        parameters.Add("paymentType", "eCheck");
                    }
                }
                else
                {
                    parameters.Add("paymentType", "eCheck");
                }
            }
            else
            {
                // Bill-to-account receipts send "Nothing" for both card fields.
                parameters.Add("ccNumber", "Nothing");
                parameters.Add("paymentType", "Nothing");
            }
            parameters.Add("paymentNote", PaymentNotes);
            // preTaxAmount is RealTotal less RealTaxes; for example, 300.00 − 20.00 = 280.00.
            if (GallonsToDeliver == "FILL")
            {
                parameters.Add("deliveryCharge", decimal.Parse(DeliveryCharge, System.Globalization.NumberStyles.Currency).ToString());
                // A bill-to-account FILL order passes the page's "FILL" text: its taxes are the priced ones.
                parameters.Add("taxesAndFees", (taxesAndfees == "FILL" ? _model.RealTaxes : decimal.Parse(taxesAndfees, System.Globalization.NumberStyles.Currency)).ToString());
                parameters.Add("preTaxAmount", (_model.RealTotal - _model.RealTaxes).ToString());
            }
            else
            {
                parameters.Add("deliveryCharge", decimal.Parse(DeliveryCharge, System.Globalization.NumberStyles.Currency).ToString());
                // For a priced order the tax text has to parse as currency; "FILL" is handled only
                // in the FILL branch above.
                parameters.Add("taxesAndFees", decimal.Parse(taxesAndfees, System.Globalization.NumberStyles.Currency).ToString());
                parameters.Add("preTaxAmount", (_model.RealTotal - _model.RealTaxes).ToString());
            }

            // convenienceFee is the text passed in, "0" when no fee was accepted.
            parameters.Add("convenienceFee", convenienceFee);

            return await _model.SendFuelOrderEmail(parameters);
        }

        /// <summary>
        /// Moves to the next page by sending the incremented page number to OrderFuelPaymentView as
        /// an int message.
        /// </summary>
        public void Continue()
        {
            currentPage++;
            Messenger.Default.Send<int, OrderFuelPaymentView>(currentPage);
        }
    }
}
