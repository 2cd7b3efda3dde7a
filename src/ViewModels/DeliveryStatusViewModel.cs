/*
 * Drives the delivery status screen. The first LoginModel message loads the account's deliveries,
 * the policy text and the display settings. Each int message then reloads the detail record for
 * SelectedDelivery. ChangeSelectedDelivery puts that record into DeliveryList and uses system
 * settings and the record to set the request button, estimated date, price, special pricing plan
 * and tank gauge. String messages switch to other views, passing on the stored LoginModel, or send
 * the policy text. Selection changes depend on the login handler having stored _loginModel first.
 */
#region

using GalaSoft.MvvmLight.Messaging;
using phoneApp.Business_Entities;
using phoneApp.Models;
using phoneApp.Services;
using phoneApp.ViewModels.Views;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

#endregion

namespace phoneApp.ViewModels
{
    /// <summary>
    /// Every property setter below raises a change notification under the property's own name, so
    /// bindings follow each assignment.
    /// </summary>
    public class DeliveryStatusViewModel : BaseViewModel
    {
        #region Public Fields

        /// <summary>
        /// When true, SubmitRequestDeliveryAsync and ChangeSelectedDelivery return at once without
        /// touching the view or the model.
        /// </summary>
        public bool unloaded = false;

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// Bound index of the picker selection.
        /// </summary>
        private int _selectedDeliveryIndex;
        private string _emailAddressDelivery = "";
        private bool _priceVisible;
        private bool _nextEstimatedDateVisible;
        private bool _requestDeliveryVisible;
        private bool _confirmEmailDelivery;
        private bool _confirmRequestDelivery;
        private bool _requestDeliveryButtonVisible;
        private DeliveryStatusModel _model;
        /// <summary>
        /// Login data kept from the first LoginModel message. Later calls read settings, the
        /// billing row at Index and the user name from it, and navigation hands it to the next view
        /// model.
        /// </summary>
        public LoginModel _loginModel;
        private string _location = "";
        private string _fuelName = "";
        private string _forecastType = "";
        private string _lastDeliveryDate = "";
        private string _lastDeliveryQty = "";
        private string _nextEstDeliveryDate = "";
        private string _price = "";
        private string _specialPricingPlan = "";
        /// <summary>
        /// Text of system message 13, filled by GetPolicy during the first load and sent to
        /// DeliveryPolicyView on a "policy" message.
        /// </summary>
        private string policy = "";
        private bool _specialPricingPlanVisible;
        /// <summary>
        /// Set only after the list, policy and price setting have been applied. A failure before
        /// that point lets a later login message run the load again.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Set true at the start of ChangeSelectedDelivery and back to false after the estimate,
        /// price and visibility updates.
        /// </summary>
        private bool DeliveryLoaded;
        private List<CustomerDeliveryStatusEntity> _deliveryList;
        private CustomerDeliveryStatusEntity _selectedDelivery;
        private bool _tankSizeVisible;
        private bool _fillLevelVisible;
        private bool _percentFullVisible;
        private bool _oilVisible;
        private string _oilImage;
        private bool _propaneVisible;
        private string _propaneImage;
        private string _tankSize;
        private string _fillLevel;
        private string _percentFull;
        private string _lastReadingDate;
        private bool _tankMonitorVisible;

        #endregion Private Fields

        #region Public Constructors

        public DeliveryStatusViewModel()
        {
            // Created before the handlers are registered, so the model exists when the first
            // message arrives.
            _model = new DeliveryStatusModel(this);

            // Login data triggers the one-time load in ReceiveMessage(LoginModel).
            Messenger.Default.Register<LoginModel>(this, (action) => ReceiveMessage(action));

            // An int message of any value reloads details for the current SelectedDelivery; the
            // number itself is ignored.
            Messenger.Default.Register<int>(this, async (action) => await ChangeSelectedDelivery());

            // String messages are navigation or policy requests that ReceiveMessage(string)
            // routes; Unregister removes all three handlers.
            Messenger.Default.Register<string>(this, (action) => ReceiveMessage(action));
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Each read builds a new DelegateCommand, so the bound command instance differs on every
        /// get; the three commands below work the same way.
        /// </summary>
        public DelegateCommand SubmitRequestDeliveryCommand
        {
            get { return new DelegateCommand(SubmitRequestDelivery); }
        }

        public DelegateCommand RequestDeliveryCommand
        {
            get { return new DelegateCommand(RequestDelivery); }
        }

        public DelegateCommand XDeliveryCommand
        {
            get { return new DelegateCommand(XDelivery); }
        }

        public DelegateCommand ShowDeliveryHistoryCommand
        {
            get { return new DelegateCommand(ShowDeliveryHistory); }
        }

        /// <summary>
        /// The tank monitor properties from here on are filled only by ChangeSelectedDelivery when
        /// setting 148 is "1".
        /// </summary>
        public bool TankSizeVisible
        {
            get { return _tankSizeVisible; }
            set { _tankSizeVisible = value; InvokePropertyChanged("TankSizeVisible"); }
        }

        public bool FillLevelVisible
        {
            get { return _fillLevelVisible; }
            set { _fillLevelVisible = value; InvokePropertyChanged("FillLevelVisible"); }
        }

        public bool PercentFullVisible
        {
            get { return _percentFullVisible; }
            set { _percentFullVisible = value; InvokePropertyChanged("PercentFullVisible"); }
        }

        public bool OilVisible
        {
            get { return _oilVisible; }
            set { _oilVisible = value; InvokePropertyChanged("OilVisible"); }
        }

        public string OilImage
        {
            get { return _oilImage; }
            set { _oilImage = value; InvokePropertyChanged("OilImage"); }
        }

        public bool PropaneVisible
        {
            get { return _propaneVisible; }
            set { _propaneVisible = value; InvokePropertyChanged("PropaneVisible"); }
        }

        public string PropaneImage
        {
            get { return _propaneImage; }
            set { _propaneImage = value; InvokePropertyChanged("PropaneImage"); }
        }

        public string TankSize
        {
            get { return _tankSize; }
            set { _tankSize = value; InvokePropertyChanged("TankSize"); }
        }

        public string FillLevel
        {
            get { return _fillLevel; }
            set { _fillLevel = value; InvokePropertyChanged("FillLevel"); }
        }

        public string PercentFull
        {
            get { return _percentFull; }
            set { _percentFull = value; InvokePropertyChanged("PercentFull"); }
        }

        public string LastReadingDate
        {
            get { return _lastReadingDate; }
            set { _lastReadingDate = value; InvokePropertyChanged("LastReadingDate"); }
        }

        public bool TankMonitorVisible
        {
            get { return _tankMonitorVisible; }
            set { _tankMonitorVisible = value; InvokePropertyChanged("TankMonitorVisible"); }
        }

        public int SelectedDeliveryIndex
        {
            get { return _selectedDeliveryIndex; }
            set { _selectedDeliveryIndex = value; InvokePropertyChanged("SelectedDeliveryIndex"); }
        }

        public bool PriceVisible
        {
            get { return _priceVisible; }
            set { _priceVisible = value; InvokePropertyChanged("PriceVisible"); }
        }

        public bool NextEstimatedDateVisible
        {
            get { return _nextEstimatedDateVisible; }
            set { _nextEstimatedDateVisible = value; InvokePropertyChanged("NextEstimatedDateVisible"); }
        }

        public bool RequestDeliveryVisible
        {
            get { return _requestDeliveryVisible; }
            set { _requestDeliveryVisible = value; InvokePropertyChanged("RequestDeliveryVisible"); }
        }

        /// <summary>
        /// When true, SubmitRequestDeliveryAsync checks EmailAddressDelivery before sending.
        /// </summary>
        public bool ConfirmEmailDelivery
        {
            get { return _confirmEmailDelivery; }
            set { _confirmEmailDelivery = value; InvokePropertyChanged("ConfirmEmailDelivery"); }
        }

        /// <summary>
        /// Starts as the billing email, or the user name when that is empty, and is sent with every
        /// delivery request.
        /// </summary>
        public string EmailAddressDelivery
        {
            get { return _emailAddressDelivery; }
            set { _emailAddressDelivery = value; InvokePropertyChanged("EmailAddressDelivery"); }
        }

        public bool ConfirmRequestDelivery
        {
            get { return _confirmRequestDelivery; }
            set { _confirmRequestDelivery = value; InvokePropertyChanged("ConfirmRequestDelivery"); }
        }

        public bool RequestDeliveryButtonVisible
        {
            get { return _requestDeliveryButtonVisible; }
            set { _requestDeliveryButtonVisible = value; InvokePropertyChanged("RequestDeliveryButtonVisible"); }
        }

        /// <summary>
        /// ChangeSelectedDelivery writes the detail record straight into the backing field and
        /// raises the change itself later, so this setter is bypassed for that swap.
        /// </summary>
        public CustomerDeliveryStatusEntity SelectedDelivery
        {
            get
            {
                return _selectedDelivery;
            }
            set
            {
                _selectedDelivery = value;
                InvokePropertyChanged("SelectedDelivery");
            }
        }

        /// <summary>
        /// ChangeSelectedDelivery replaces entries in place when a detail record arrives, with no
        /// DeliveryList change notification.
        /// </summary>
        public List<CustomerDeliveryStatusEntity> DeliveryList

        {
            get
            {
                return _deliveryList;
            }
            set
            {
                _deliveryList = value; InvokePropertyChanged("DeliveryList");
            }
        }

        public bool SpecialPricingPlanVisible
        {
            get
            {
                return _specialPricingPlanVisible;
            }
            set
            {
                _specialPricingPlanVisible = value;
                InvokePropertyChanged("SpecialPricingPlanVisible");
            }
        }

        public string SpecialPricingPlan
        {
            get
            {
                return _specialPricingPlan;
            }
            set
            {
                _specialPricingPlan = value;
                InvokePropertyChanged("SpecialPricingPlan");
            }
        }

        public string Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                InvokePropertyChanged("Location");
            }
        }

        public string FuelName
        {
            get
            {
                return _fuelName;
            }
            set
            {
                _fuelName = value;
                InvokePropertyChanged("FuelName");
            }
        }

        public string ForecastType
        {
            get
            {
                return _forecastType;
            }
            set
            {
                _forecastType = value;
                InvokePropertyChanged("ForecastType");
            }
        }

        public string LastDeliveryDate
        {
            get
            {
                return _lastDeliveryDate;
            }
            set
            {
                _lastDeliveryDate = value;
                InvokePropertyChanged("LastDeliveryDate");
            }
        }

        public string LastDeliveryQTY
        {
            get
            {
                return _lastDeliveryQty;
            }
            set
            {
                _lastDeliveryQty = value;
                InvokePropertyChanged("LastDeliveryQTY");
            }
        }

        public string NextEstDeliveryDate
        {
            get
            {
                return _nextEstDeliveryDate;
            }
            set
            {
                _nextEstDeliveryDate = value;
                InvokePropertyChanged("NextEstDeliveryDate");
            }
        }

        public string Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
                InvokePropertyChanged("Price");
            }
        }
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// async void because it runs as a messenger callback; no caller can observe its
        /// exceptions, so all of them are caught here.
        /// </summary>
        public async void ReceiveMessage(LoginModel model)
        {
            try
            {
                // Only the first login message loads data; later ones do nothing once loaded is
                // true.
                if (!loaded)
                {
                    _loginModel = model;

                    // IsBusy and a red ActivityColor mark the load in progress. They go back to
                    // false and light green after the list and policy arrive.
                    IsBusy = true;

                    // Setting 105 holds a hex color string used for the page background.
                    SystemBackground = Xamarin.Forms.Color.FromHex(_model.GetSystemSettingsValue(_loginModel.SystemSettings, 105));

                    UpdateSystemMessage(_loginModel, 81);
                    ActivityColor = Xamarin.Forms.Color.Red;

                    // The delivery list has to be here before the Count check further down.
                    DeliveryList = await _model.GetDeliveryStatuses();

                    await GetPolicy();

                    IsBusy = false;
                    ActivityColor = Xamarin.Forms.Color.LightGreen;

                    // Price is shown only when setting 15 is exactly "1"; any other value hides
                    // it.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 15) == "1")
                    {
                        PriceVisible = true;
                    }
                    else
                    {
                        PriceVisible = false;
                    }

                    // Hands the loaded model to DeliveryStatusView, addressed by recipient type so
                    // only instances of that view receive it.
                    Messenger.Default.Send<DeliveryStatusModel, phoneApp.Views.DeliveryStatusView>(_model);

                    loaded = true;

                    if (DeliveryList.Count == 1)
                    {
                        SelectedDeliveryIndex = 1;
                    }

                    // The confirmation email defaults to the current billing row's address and
                    // falls back to the login user name when that address is null or empty.
                    if ((_loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress == "" || _loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress == null))
                    {
                        EmailAddressDelivery = _loginModel.UserName;
                    }
                    else
                    {
                        EmailAddressDelivery = _loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress;
                    }

                    // Setting 64 equal to "0" hides the next estimated date no matter what else
                    // would show it; ChangeSelectedDelivery applies the same override again.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 64) == "0")
                    {
                        NextEstimatedDateVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are reported three ways: an emailed error log, an alert to the user,
                // and an AppCenter error tagged with the current billing row's customer number.
                EmailService.SendErrorLog(ex.ToString());
                IsBusy = false;
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> errorMessages = new Dictionary<string, string>();
                errorMessages.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorMessages);
            }
        }

        /// <summary>
        /// Three view names slide that view in and forward the stored LoginModel to its view model.
        /// "policy" sends the policy text and "Unregister" detaches this instance. Any other string
        /// does nothing.
        /// </summary>
        public void ReceiveMessage(string action)
        {
            if (action == "PaymentView")
            {
                // Navigation happens first, then the target view model gets the login data.
                // Payment slides from the bottom, service status from the right and account info
                // from the top.
                SlideFromBottom("PaymentView");
                Messenger.Default.Send<LoginModel, PaymentViewModel>(_loginModel);
            }
            else if (action == "ServiceStatusView")
            {
                SlideFromRight("ServiceStatusView");
                Messenger.Default.Send<LoginModel, ServiceStatusViewModel>(_loginModel);
            }
            else if (action == "AccountInfoView")
            {
                SlideFromTop("AccountInfoView");
                Messenger.Default.Send<LoginModel, AccountInfoViewModel>(_loginModel);
            }
            else if (action == "policy")
            {
                // Sends the text stored by GetPolicy, addressed only to DeliveryPolicyView
                // instances.
                Messenger.Default.Send<string, DeliveryPolicyView>(policy);
            }
            else if (action == "Unregister")
            {
                Unregister();
            }
        }

        /// <summary>
        /// Removes every handler of the three message types that Register added for this instance.
        /// </summary>
        public void Unregister()
        {
            Messenger.Default.Unregister<LoginModel>(this);
            Messenger.Default.Unregister<int>(this);
            Messenger.Default.Unregister<string>(this);
        }

        /// <summary>
        /// Reads system message 13 for the login through the model and keeps its text in policy.
        /// Nothing inside is awaited, so it completes synchronously.
        /// </summary>
        public async Task GetPolicy()
        {
            SystemMessageEntity sysMsg = _model.GetSystemMessage(_loginModel, 13);

            policy = sysMsg.Message;
        }

        /// <summary>
        /// Command handler that starts SubmitRequestDeliveryAsync without awaiting it; that method
        /// catches its own errors.
        /// </summary>
        public void SubmitRequestDelivery()
        {
            SubmitRequestDeliveryAsync();
        }

        /// <summary>
        /// Sends an auto delivery request for SelectedDelivery's fuel id, using the current billing
        /// row's customer number and ids and EmailAddressDelivery. It then reports the outcome in
        /// an alert.
        /// </summary>
        public async Task SubmitRequestDeliveryAsync()
        {
            try
            {
                if (unloaded == true)
                {
                    return;
                }
                // Validation runs only when confirmation is wanted and an address is entered. An
                // empty address, or confirmation turned off, goes straight on to submit.
                if (ConfirmEmailDelivery == true && EmailAddressDelivery != "" && (!CheckValidEmail(EmailAddressDelivery)))
                {
                    Application.Current.MainPage.DisplayAlert("Email Error!", "You did not enter a valid email.", "OK");

                    return;
                }

                IsBusy = true;

                ActivityColor = Xamarin.Forms.Color.Red;

                // Keyed by SelectedDelivery.custfuelID, so a delivery must be selected before
                // submitting.
                string result = await _model.SubmitRequest(SelectedDelivery.custfuelID, null, _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum, _loginModel.CustBillingQuickLookupList[_loginModel.Index].PIDCustBilling, _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDLoginUser, null, null, null, EmailAddressDelivery, 1);

                IsBusy = false;

                ActivityColor = Xamarin.Forms.Color.LightGreen;

                // SubmitRequest answers with a string. "email" means the request went through but
                // the confirmation mail did not, "error" means failure, and any other value counts
                // as success.
                if (result == "email")
                {
                    Application.Current.MainPage.DisplayAlert("Error!", "We were able to submit the auto delivery request, but could not send the confirmation email.", "OK");
                }
                else if (result == "error")
                {
                    Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert("Success!", "You successfully submitted your auto delivery request!", "OK");
                }
            }
            catch (Exception ex)
            {
                // Busy state and color are reset before reporting, so the spinner does not stay on
                // after a failure.
                IsBusy = false;
                ActivityColor = Xamarin.Forms.Color.LightGreen;
                EmailService.SendErrorLog(ex.ToString());
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> errorMessages = new Dictionary<string, string>();
                errorMessages.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorMessages);
            }
        }

        /// <summary>
        /// Runs for each int message. It loads the detail record for SelectedDelivery and
        /// recomputes every value that depends on it: request button, estimated date, price,
        /// special plan, estimate visibility and tank gauge.
        /// </summary>
        public async Task ChangeSelectedDelivery()
        {
            try
            {
                if (unloaded == true)
                {
                    return;
                }

                IsBusy = true;

                ActivityColor = Xamarin.Forms.Color.Red;
                DeliveryLoaded = true;

                // The detail call needs both the fuel id and the current billing row's customer
                // number.
                CustomerDeliveryStatusEntity statuses = await _model.GetDeliveryStatusDetails(SelectedDelivery.custfuelID, _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);                
                // PickerDisplay is copied from the old entry so the picker text stays the same
                // after the record is swapped.
                statuses.PickerDisplay = SelectedDelivery.PickerDisplay;
                // Assigned to the field, not the property, so no change event fires until the list
                // has been updated below.
                _selectedDelivery = statuses;

                // The request button is shown only when setting 65 is "1", both the inventory and
                // collection-code flags allow it, and the forecast type is not AUTOMATIC.
                if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 65) == "1")
                {
                    if (statuses.AllowautoInv == true)
                    {
                        if (statuses.AllowautoCollectioncode == true)
                        {
                            if (statuses.ForecastType.ToUpper() != "AUTOMATIC")
                            {
                                RequestDeliveryButtonVisible = true;
                            }
                            else
                            {
                                RequestDeliveryButtonVisible = false;
                            }
                        }
                        else
                        {
                            RequestDeliveryButtonVisible = false;
                        }
                    }
                    else
                    {
                        RequestDeliveryButtonVisible = false;
                    }
                }
                else
                {
                    RequestDeliveryButtonVisible = false;
                }

                // Setting 11 is a day offset added to the next delivery date. If it does not
                // parse, the error goes to AppCenter and daysout stays 0.
                int daysout = 0;
                try
                {
                    daysout = int.Parse(_model.GetSystemSettingsValue(_loginModel.SystemSettings, 11));
                }
                catch (Exception esda)
                {
                    Dictionary<string, string> errorMessages = new Dictionary<string, string>();
                    errorMessages.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(esda, errorMessages);
                }

                DateTime testdatetime;
                // Example: with daysout 2 and a parsable date, the shown date is two days later,
                // formatted MM/dd/yyyy. An unparsable date, or daysout 0, shows the raw string.
                if (daysout != 0)
                {
                    if (DateTime.TryParse(statuses.nextdeliverydate, out testdatetime))
                    {
                        NextEstDeliveryDate = testdatetime.AddDays(daysout).ToString("MM/dd/yyyy");
                    }
                    else
                    {
                        NextEstDeliveryDate = statuses.nextdeliverydate;
                    }
                }
                else
                {
                    NextEstDeliveryDate = statuses.nextdeliverydate;
                }

                // Any open request form is closed when the selection changes.
                RequestDeliveryVisible = false;

                // Price is formatted to four decimals, so 2.5 becomes "$2.5000". If the fuel id is
                // not yet in PriceDictionary, the code waits synchronously for three seconds and
                // checks once more. Price is left as it was if the id is still absent.
                if (_model.PriceDictionary.ContainsKey(statuses.custfuelID))
                {
                    Price = "$" + string.Format("{0:0.0000}", _model.PriceDictionary[statuses.custfuelID]);
                }
                else
                {
                    Task.Delay(3000).Wait();
                    if (_model.PriceDictionary.ContainsKey(statuses.custfuelID))
                    {
                        Price = "$" + string.Format("{0:0.0000}", _model.PriceDictionary[statuses.custfuelID]);
                    }
                }

                // The special pricing plan shows only when setting 83 is "1" and the record's plan
                // text is non-empty.
                if(_model.GetSystemSettingsValue(_loginModel.SystemSettings,83) == "1")
                {                    
                    if (statuses.specialpricingplan != "")
                    {
                        SpecialPricingPlanVisible = true;
                    }
                    else
                    {
                        SpecialPricingPlanVisible = false;
                    }
                }
                else
                {
                    SpecialPricingPlanVisible = false;
                }

                // The forecast type is compared after ToUpper, so "automatic" and "Automatic" both
                // show the estimated date.
                if (statuses.ForecastType.ToUpper() == "AUTOMATIC")
                {
                    NextEstimatedDateVisible = true;
                }
                else
                {
                    NextEstimatedDateVisible = false;
                }

                if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 64) == "0")
                {
                    NextEstimatedDateVisible = false;
                }

                // Busy is cleared here, before the tank monitor work; each early return below
                // clears it again.
                IsBusy = false;
                DeliveryLoaded = false;

                // Every entry with the same fuel id is replaced by the detail record, so the list
                // shows fresh data. A null or empty list is skipped.
                if (DeliveryList?.Any() == true)
                {
                    for (int i = 0; i < DeliveryList.Count(); i++)
                    {
                        if (DeliveryList[i].custfuelID == SelectedDelivery.custfuelID)
                        {
                            DeliveryList[i] = SelectedDelivery;
                        }
                    }
                }
                // Raised only now, after the list holds the new object, so bindings see the detail
                // record.
                InvokePropertyChanged("SelectedDelivery");

                if (_loginModel.GetSystemSettingsValue(_loginModel.SystemSettings, 148) == "1")//Turn on Tank Monitor
                {
                    // Each early return hides the gauge. The cases are no selection, no monitor
                    // data, a default DateTime reading date (year 1), or a reading three or more
                    // days old.
                    if (SelectedDelivery == null)
                    {
                        IsBusy = false;
                        TankMonitorVisible = false;
                        return;
                    }
                    else if (SelectedDelivery.customerTankMonitor == null)
                    {
                        IsBusy = false;
                        TankMonitorVisible = false;
                        return;
                    }

                    if (SelectedDelivery.customerTankMonitor.LastReadingDate.Year == 1)
                    {
                        IsBusy = false;
                        TankMonitorVisible = false;
                        return;
                    }
                    else if (DateTime.Now.AddDays(-3) >= SelectedDelivery.customerTankMonitor.LastReadingDate)
                    {
                        IsBusy = false;
                        TankMonitorVisible = false;
                        return;
                    }

                    TankMonitorVisible = true;

                    // The fill percentage is converted from its stored value once here, and both
                    // image ladders below use the result.
                    double percentFull = Convert.ToDouble(SelectedDelivery.customerTankMonitor.FillPercentageFull);

                    // The Ignite unit-of-measurement setting picks the unit: "0" means gallons and any other value
                    // means liters.
                    string tankmonitorunit = _loginModel.GetSystemSettingFromIgniteValue(_loginModel.SystemSettingFromIgnite, (int)SystemSettingsFromIgnite.UnitOfMeasurement).ToString();

                    // Capacity and fill text get the unit appended; "500" becomes "500 Gallons"
                    // when the unit setting is "0".
                    TankSize = SelectedDelivery.customerTankMonitor.TotalCapacity + ((tankmonitorunit == "0") ? " Gallons" : " Liters");
                    FillLevel = SelectedDelivery.customerTankMonitor.FillLevel + ((tankmonitorunit == "0") ? " Gallons" : " Liters");
                    // Rounded to two decimals, so 45.678 shows as 45.68.
                    PercentFull = Math.Round(percentFull, 2).ToString();
                    LastReadingDate = SelectedDelivery.customerTankMonitor.LastReadingDate.ToString("MM/dd/yyyy");

                    // Each gauge field is hidden when its source text is null or empty,
                    // independently of the others.
                    if (SelectedDelivery.customerTankMonitor.FillLevel == null || SelectedDelivery.customerTankMonitor.FillLevel == "")
                    {
                        FillLevelVisible = false;
                    }
                    else
                    {
                        FillLevelVisible = true;
                    }

                    if (SelectedDelivery.customerTankMonitor.TotalCapacity == null || SelectedDelivery.customerTankMonitor.TotalCapacity == "")
                    {
                        TankSizeVisible = false;
                    }
                    else
                    {
                        TankSizeVisible = true;
                    }

                    if (SelectedDelivery.customerTankMonitor.FillPercentageFull == null || SelectedDelivery.customerTankMonitor.FillPercentageFull == "")
                    {
                        PercentFullVisible = false;
                    }
                    else
                    {
                        PercentFullVisible = true;
                    }

                    // TankMonitorImage 1 picks the oil tank images; any other value picks propane.
                    if (SelectedDelivery.InvItemDetails.TankMonitorImage == 1)
                    {
                        PropaneVisible = false;
                        OilVisible = true;

                        // Oil steps go up in roughly eighths. For example, 30 percent is past 25
                        // and within 38, giving oiltank38.png. Anything above 88, including values
                        // over 100, shows fulloiltank.png.
                        if (percentFull <= 12)
                        {
                            OilImage = "oiltank18.png";
                        }
                        else if (percentFull <= 25)
                        {
                            OilImage = "oiltank28.png";
                        }
                        else if (percentFull <= 38)
                        {
                            OilImage = "oiltank38.png";
                        }
                        else if (percentFull <= 50)
                        {
                            OilImage = "oiltank48.png";
                        }
                        else if (percentFull <= 62)
                        {
                            OilImage = "oiltank58.png";
                        }
                        else if (percentFull <= 75)
                        {
                            OilImage = "oiltank68.png";
                        }
                        else if (percentFull <= 88)
                        {
                            OilImage = "oiltank78.png";
                        }
                        else if (percentFull <= 100)
                        {
                            OilImage = "fulloiltank.png";
                        }
                        else
                        {
                            OilImage = "fulloiltank.png";
                        }
                    }
                    else
                    {
                        PropaneVisible = true;
                        OilVisible = false;

                        // Propane steps go up by ten points. For example, 30 percent gives
                        // tallpropane2130.png and 35 gives tallpropane3140.png. Everything above
                        // 80, including values over 100, uses tallpropane8190.png.
                        if (percentFull <= 10)
                        {
                            PropaneImage = "tallpropane110.png";
                        }
                        else if (percentFull <= 20)
                        {
                            PropaneImage = "tallpropane1120.png";
                        }
                        else if (percentFull <= 30)
                        {
                            PropaneImage = "tallpropane2130.png";
                        }
                        else if (percentFull <= 40)
                        {
                            PropaneImage = "tallpropane3140.png";
                        }
                        else if (percentFull <= 50)
                        {
                            PropaneImage = "tallpropane4150.png";
                        }
                        else if (percentFull <= 60)
                        {
                            PropaneImage = "tallpropane5160.png";
                        }
                        else if (percentFull <= 70)
                        {
                            PropaneImage = "tallpropane6170.png";
                        }
                        else if (percentFull <= 80)
                        {
                            PropaneImage = "tallpropane7180.png";
                        }
                        else if (percentFull <= 90)
                        {
                            PropaneImage = "tallpropane8190.png";
                        }
                        else if (percentFull <= 100)
                        {
                            PropaneImage = "tallpropane8190.png";
                        }
                        else
                        {
                            PropaneImage = "tallpropane8190.png";
                        }
                    }
                }
                else
                {
                    // When setting 148 is not "1", the gauge stays hidden.
                    TankMonitorVisible = false;
                }

                IsBusy = false;
            }
            catch (Exception ex)
            {
                // No alert or error email is sent here, only an AppCenter error carrying the
                // customer number, and ActivityColor keeps the red set at the start.
                IsBusy = false;

                Dictionary<string, string> errorMessages = new Dictionary<string, string>();
                errorMessages.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, errorMessages);
            }
        }

        /// <summary>
        /// Swaps the request button for the request form.
        /// </summary>
        public void RequestDelivery()
        {
            RequestDeliveryButtonVisible = false;
            RequestDeliveryVisible = true;
        }

        /// <summary>
        /// Pushes delivery history for the selected fuel id onto the navigation stack, passing the
        /// login data along.
        /// </summary>
        public void ShowDeliveryHistory()
        {
            Application.Current.MainPage.Navigation.PushAsync(new DeliveryHistoryView(SelectedDelivery.custfuelID, _loginModel));
        }

        /// <summary>
        /// Sends "delivery" only to DeliveryStatusView instances.
        /// </summary>
        public void XDelivery()
        {
            Messenger.Default.Send<string, phoneApp.Views.DeliveryStatusView>("delivery");
        }

        #endregion Public Methods
    }
}
