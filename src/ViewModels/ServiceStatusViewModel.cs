/*
 * Drives a screen where a customer picks one of their equipment service statuses and can ask for a
 * service visit, a tune-up or a service contract. Loading happens once, when a LoginModel arrives
 * over the MvvmLight messenger. Statuses, all contracts and scheduled work orders are fetched
 * through ServiceStatusModel, and numbered system settings from the login decide which request
 * buttons show, the earliest bookable dates and which weekdays are greyed out. Choosing a status
 * runs the SelectedServiceStatus setter, which re-evaluates the buttons. Each Request command
 * swaps a button for its form, and each Submit command validates and sends one request type, while
 * integer and string messages fill location details and pass the login on to other views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using phoneApp.Business_Entities;
using phoneApp.Helpers;
using phoneApp.Models;
using phoneApp.Services;
using phoneApp.Views;
using Prism.Commands;
using XamForms.Controls;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Microsoft.AppCenter;
using System.Diagnostics;
using GalaSoft.MvvmLight;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Debug = System.Diagnostics.Debug;
using Prism.Navigation;

namespace phoneApp.ViewModels
{
    /// <summary>
    /// View model for the service status screen. Members used here but not declared, such as
    /// InvokePropertyChanged, IsBusy, ActivityColor, the Slide methods and CheckValidEmail, come
    /// from BaseViewModel. Every property setter raises a change notification under its own name,
    /// so bindings refresh on each assignment even when the value has not changed.
    /// </summary>
    public class ServiceStatusViewModel : BaseViewModel
    {
        /// <summary>
        /// Scheduled work orders for the billing account, filled as the last step of the first
        /// load. LoadEquipment reads this list, so it must be set first.
        /// </summary>
        List<ViewExWorkOrderEntity> workOrders;

        private bool _confirmEmailTuneup;
        /// <summary>
        /// Tune-up interval in days, parsed from setting 16 during the load. It stays 0 if the
        /// setting is not an integer, and then any parsed last tune-up date that is already in the
        /// past counts as due.
        /// </summary>
        int tuneupSystemSetting;

        private bool _requestTuneupVisible = false;
        private ServiceStatusModel _model;
        /// <summary>
        /// Login data received over the messenger. Most methods index its
        /// CustBillingQuickLookupList with its Index to get the current billing account, so it must
        /// be set before any submit or status selection.
        /// </summary>
        public LoginModel _loginModel;

        private bool _confirmRequestTuneup;
        private bool _requestTuneupButtonVisible = false;
        private bool _requestServiceContractVisible = false;
        private bool _requestServiceContractButtonVisible = false;
        private bool _confirmEmail;
        private bool _confirmRequest;
        /// <summary>
        /// _serviceContractsList is what the contract picker shows: the contracts that match the
        /// selected equipment type. _serviceContractsList2 is the full list fetched during the
        /// load.
        /// </summary>
        List<ServiceContractEntity> _serviceContractsList;
        List<ServiceContractEntity> _serviceContractsList2;
        private ServiceContractEntity _selectedServiceContract;
        /// <summary>
        /// Each command property builds a new DelegateCommand on every read, so a binding gets a
        /// fresh instance each time it reads the property.
        /// </summary>
        public DelegateCommand SubmitRequestServiceContractCommand => new DelegateCommand(SubmitRequestServiceContract);
        public DelegateCommand RequestServiceContractCommand => new DelegateCommand(RequestServiceContract);

        private List<CustomerServiceStatusEntity> _serviceStatusesList;
        private CustomerServiceStatusEntity _selectedServiceStatus;


        public DelegateCommand SubmitRequestServiceCommand => new DelegateCommand(SubmitRequestService);
        public DelegateCommand RequestServiceCommand => new DelegateCommand(RequestService);

        public DelegateCommand SubmitRequestTuneupCommand => new DelegateCommand(SubmitRequestTuneup);
        public DelegateCommand RequestTuneupCommand => new DelegateCommand(RequestTuneup);
        private bool _requestServiceVisible = false;
        private bool _requestServiceButtonVisible = false;

        /// <summary>
        /// Set once the first LoginModel message has been handled far enough. After that, later
        /// LoginModel messages are ignored, even one carrying another account.
        /// </summary>
        private bool loaded = false;

        private string _descriptionTextTuneup = "";
        private string _emailAddressTuneup = "";

        private string _emailAddressService = "";

        private string _timeItem = "";
        private string _timeItemTuneup = "";
        private DateTime _dateSelectedTuneup = DateTime.Now;
        private DateTime _dateSelected = DateTime.Now;

        /// <summary>
        /// Picker indices start at -1, meaning nothing is selected. The load sets the time and
        /// contract indices to 0 but leaves ServiceIndex unchanged.
        /// </summary>
        private int _serviceIndex = -1;
        private int _timeIndex = -1;

        private int _timeIndexTuneup = -1;

        private string _emailAddress;
        private bool _confirmEmailService;
        private bool _confirmRequestService;
        private string _descriptionText = "";
        public string _location = "";
        public string _lastService = "";
        public string _lastTuneUp = "";
        public string _systemName = "";
        private string _requestServiceHeader = "Service Header";

        private string _contractDescription = "Contract Description";
        public DelegateCommand XServiceContractCommand => new DelegateCommand(XServiceContract);
        public DelegateCommand XServiceCommand => new DelegateCommand(XService);
        public DelegateCommand XTuneupCommand => new DelegateCommand(XTuneup);
        private int _serviceContractIndex = -1;

        /// <summary>
        /// One entry per day for a year from the earliest bookable date, marking which days the
        /// calendar lets the user pick.
        /// </summary>
        private List<SpecialDate> _specialDatesListService = new List<SpecialDate>();
        private List<SpecialDate> _specialDatesListTuneUp = new List<SpecialDate>();

        /// <summary>
        /// Earliest bookable dates: today plus the day offsets in settings 81 and 121.
        /// </summary>
        private DateTime _minDateService;
        private DateTime _minDateTuneup;

        public bool _ServiceContractDescriptionVisible = false;

        private bool _workOrderVisible = false;
        private string _workOrderText = "";
        /// <summary>
        /// Registering with this instance as recipient means the ReceiveMessage overloads get
        /// broadcasts of LoginModel, int and string, as well as sends aimed at
        /// ServiceStatusViewModel. _model is built with a reference back to this view model.
        /// </summary>
        public ServiceStatusViewModel()
        {
            _model = new ServiceStatusModel(this);
            Messenger.Default.Register<LoginModel>(this, (action) => ReceiveMessage(action));
            Messenger.Default.Register<int>(this, (index) => ReceiveMessage(index));
            Messenger.Default.Register<string>(this, (action) => ReceiveMessage(action));
        }

        /// <summary>
        /// Set by ServiceContractSelected, and cleared by LoadServiceContractDescription when a
        /// contract has nothing to show.
        /// </summary>
        public bool ServiceContractDescriptionVisible
        {
            get => _ServiceContractDescriptionVisible;
            set
            {
                _ServiceContractDescriptionVisible = value;
                InvokePropertyChanged("ServiceContractDescriptionVisible");
            }
        }

        /// <summary>
        /// Shown or hidden by LoadEquipment together with WorkOrderText.
        /// </summary>
        public bool WorkOrderVisible
        {
            get => _workOrderVisible;
            set
            {
                _workOrderVisible = value;
                InvokePropertyChanged("WorkOrderVisible");
            }
        }

        public string WorkOrderText
        {
            get => _workOrderText;
            set
            {
                _workOrderText = value;
                InvokePropertyChanged("WorkOrderText");
            }
        }

        public List<SpecialDate> SpecialDatesListService
        {
            get => _specialDatesListService;
            set
            {
                _specialDatesListService = value;
                InvokePropertyChanged("SpecialDatesListService");
            }
        }
        public List<SpecialDate> SpecialDatesListTuneUp
        {
            get => _specialDatesListTuneUp;
            set
            {
                _specialDatesListTuneUp = value;
                InvokePropertyChanged("SpecialDatesListTuneUp");
            }
        }

        public DateTime MinDateService
        {
            get => _minDateService;
            set
            {
                _minDateService = value;
                InvokePropertyChanged("MinDateService");
            }
        }

        public DateTime MinDateTuneup
        {
            get => _minDateTuneup;
            set
            {
                _minDateTuneup = value;
                InvokePropertyChanged("MinDateTuneup");
            }
        }

        public int ServiceContractIndex
        {
            get => _serviceContractIndex;
            set
            {
                _serviceContractIndex = value;
                InvokePropertyChanged("ServiceContractIndex");
            }
        }

        public DateTime DateSelectedTuneup
        {
            get => _dateSelectedTuneup;
            set
            {
                _dateSelectedTuneup = value;
                InvokePropertyChanged("DateSelectedTuneup");
            }
        }
        public int TimeIndexTuneup
        {
            get => _timeIndexTuneup;
            set
            {
                _timeIndexTuneup = value;
                InvokePropertyChanged("TimeIndexTuneup");
            }
        }
        public string TimeItemTuneup
        {
            get => _timeItemTuneup;
            set
            {
                _timeItemTuneup = value;
                InvokePropertyChanged("TimeItemTuneup");
            }
        }
        public bool ConfirmEmailTuneup
        {
            get => _confirmEmailTuneup;
            set
            {
                _confirmEmailTuneup = value;
                InvokePropertyChanged("ConfirmEmailTuneup");
            }
        }
        public bool RequestTuneupVisible
        {
            get => _requestTuneupVisible;
            set
            {
                _requestTuneupVisible = value;
                InvokePropertyChanged("RequestTuneupVisible");
            }
        }
        public string DescriptionTextTuneup
        {
            get => _descriptionTextTuneup;
            set
            {
                _descriptionTextTuneup = value;
                InvokePropertyChanged("DescriptionTextTuneup");
            }
        }
        public string EmailAddressTuneup
        {
            get => _emailAddressTuneup;
            set
            {
                _emailAddressTuneup = value;
                InvokePropertyChanged("EmailAddressTuneup");
            }
        }
        public bool ConfirmRequestTuneup
        {
            get => _confirmRequestTuneup;
            set
            {
                _confirmRequestTuneup = value;
                InvokePropertyChanged("ConfirmRequestTuneup");
            }
        }
        public bool RequestTuneupButtonVisible
        {
            get => _requestTuneupButtonVisible;
            set
            {
                _requestTuneupButtonVisible = value;
                InvokePropertyChanged("RequestTuneupButtonVisible");
            }
        }

        public string EmailAddressService
        {
            get => _emailAddressService;
            set
            {
                _emailAddressService = value;
                InvokePropertyChanged("EmailAddressService");
            }
        }
        /// <summary>
        /// TimeItem is the chosen time text placed after the date in a service request.
        /// TimeItemTuneup does the same for tune-ups.
        /// </summary>
        public string TimeItem
        {
            get => _timeItem;
            set
            {
                _timeItem = value;
                InvokePropertyChanged("TimeItem");
            }
        }
        public DateTime DateSelected
        {
            get => _dateSelected;
            set
            {
                _dateSelected = value;
                InvokePropertyChanged("DateSelected");
            }
        }
        public int ServiceIndex
        {
            get => _serviceIndex;
            set
            {
                _serviceIndex = value;
                InvokePropertyChanged("ServiceIndex");
            }
        }
        public int TimeIndex
        {
            get => _timeIndex;
            set
            {
                _timeIndex = value;
                InvokePropertyChanged("TimeIndex");
            }
        }
        public bool ConfirmEmailService
        {
            get => _confirmEmailService;
            set
            {
                _confirmEmailService = value;
                InvokePropertyChanged("ConfirmEmailService");
            }
        }
        public bool ConfirmRequestService
        {
            get => _confirmRequestService;
            set
            {
                _confirmRequestService = value;
                InvokePropertyChanged("ConfirmRequestService");
            }
        }
        public string DescriptionText
        {
            get => _descriptionText;
            set
            {
                _descriptionText = value;
                InvokePropertyChanged("DescriptionText");
            }
        }
        public bool RequestServiceVisible
        {
            get => _requestServiceVisible;
            set
            {
                _requestServiceVisible = value;
                InvokePropertyChanged("RequestServiceVisible");
            }
        }
        public bool RequestServiceButtonVisible
        {
            get => _requestServiceButtonVisible;
            set
            {
                _requestServiceButtonVisible = value;
                InvokePropertyChanged("RequestServiceButtonVisible");
            }
        }
        /// <summary>
        /// EmailAddress belongs to the contract form, and EmailAddressService and
        /// EmailAddressTuneup to the other two forms. All three start from the same address during
        /// the load.
        /// </summary>
        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                _emailAddress = value;
                InvokePropertyChanged("EmailAddress");
            }
        }

        public ServiceContractEntity SelectedServiceContract
        {
            get => _selectedServiceContract;
            set
            {
                _selectedServiceContract = value;
                InvokePropertyChanged("SelectedServiceContract");
            }
        }
        /// <summary>
        /// Setting a status recomputes all request buttons before the status is stored. The three
        /// request forms are hidden, then the tune-up, contract and service buttons are decided
        /// from the status and from settings 67, 68, 69 and 73 compared with "1". The value must
        /// not be null, because its fields are read at once, and _loginModel must already be set.
        /// </summary>
        public CustomerServiceStatusEntity SelectedServiceStatus
        {
            get => _selectedServiceStatus;
            set
            {
                RequestServiceVisible = false;
                RequestServiceContractVisible = false;
                RequestTuneupVisible = false;
                // When the last tune-up date parses, the button shows only if that date plus the
                // interval is already past and setting 68 is "1". Example: with an interval of 365
                // and a tune-up 400 days ago, the sum lies 35 days in the past, so the button
                // shows; a tune-up 300 days ago gives a future sum, so it stays hidden.
                DateTime date;
                if (
                    DateTime.TryParse(value.LastTuneUpDate, out date))
                {
                    if (DateTime.Parse(value.LastTuneUpDate).AddDays(tuneupSystemSetting) < DateTime.Now && _model.GetSystemSettingsValue(_loginModel.SystemSettings, 68) == "1")
                    {
                        RequestTuneupButtonVisible = true;
                    }
                    else
                    {
                        RequestTuneupButtonVisible = false;
                    }
                }
                else
                {
                    // With no readable last tune-up date, setting 69 alone decides.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 69) == "1")
                    {
                        RequestTuneupButtonVisible = true;
                    }
                    else
                    {
                        RequestTuneupButtonVisible = false;
                    }
                }

                // Only contracts for the same equipment type count. A null full list, as before
                // the load has fetched it, gives no matches.
                List<ServiceContractEntity> serviceContracts = new List<ServiceContractEntity>();
                foreach (ServiceContractEntity sc in _serviceContractsList2 ?? new List<ServiceContractEntity>())
                {
                    if (value.fidzcustomerequipmenttype == sc.FIDzCustomerEquipmentType)
                    {
                        serviceContracts.Add(sc);
                    }

                }

                // The contract button needs matching contracts, no current contract on this status
                // (null, or the "None" placeholder set during the load) and setting 67 = "1". Only
                // then is the picker list replaced; in every other case it keeps the list from the
                // previous selection.
                if (serviceContracts.Count > 0)
                {
                    if (value.ServiceContractName == null || value.ServiceContractName == "None")
                    {
                        if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 67) == "1")
                        {
                            ServiceContractsList = serviceContracts;
                            RequestServiceContractButtonVisible = true;
                        }
                        else
                        {
                            RequestServiceContractButtonVisible = false;
                        }
                    }
                    else
                    {
                        RequestServiceContractButtonVisible = false;
                    }
                }
                else
                {
                    RequestServiceContractButtonVisible = false;
                }

                // This only ever turns the service button on. When setting 73 is not "1", the
                // button keeps whatever state it already had.
                if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 73) == "1")
                {
                    RequestServiceButtonVisible = true;
                }

                // The backing field is assigned after the checks, so anything that reads
                // SelectedServiceStatus while the button properties change still sees the previous
                // status.
                _selectedServiceStatus = value;
                InvokePropertyChanged("SelectedServiceStatus");
            }
        }
        public List<ServiceContractEntity> ServiceContractsList
        {
            get => _serviceContractsList;
            set
            {
                _serviceContractsList = value;
                InvokePropertyChanged("ServiceContractsList");
            }
        }
        public List<CustomerServiceStatusEntity> ServiceStatusesList
        {
            get => _serviceStatusesList;
            set
            {
                _serviceStatusesList = value;
                InvokePropertyChanged("ServiceStatusesList");
            }
        }
        
        public bool RequestServiceContractVisible
        {
            get => _requestServiceContractVisible;
            set
            {
                _requestServiceContractVisible = value;
                InvokePropertyChanged("RequestServiceContractVisible");
            }
        }
        public bool RequestServiceContractButtonVisible
        {
            get => _requestServiceContractButtonVisible;
            set
            {
                _requestServiceContractButtonVisible = value;
                InvokePropertyChanged("RequestServiceContractButtonVisible");
            }
        }
        public string RequestServiceHeader
        {
            get => _requestServiceHeader;
            set
            {
                _requestServiceHeader = value;
                InvokePropertyChanged("RequestServiceHeader");
            }
        }
        
        public string ContractDescription
        {
            get => _contractDescription;
            set
            {
                _contractDescription = value;
                InvokePropertyChanged("ContractDescription");
            }
        }
        /// <summary>
        /// ConfirmEmail, like ConfirmEmailService and ConfirmEmailTuneup, turns on email validation
        /// in its form's submit.
        /// </summary>
        public bool ConfirmEmail
        {
            get => _confirmEmail;
            set
            {
                _confirmEmail = value;
                InvokePropertyChanged("ConfirmEmail");
            }
        }
        public bool ConfirmRequest
        {
            get => _confirmRequest;
            set
            {
                _confirmRequest = value;
                InvokePropertyChanged("ConfirmRequest");
            }
        }
        /// <summary>
        /// Location, LastService, LastTuneUp and SystemName are filled by the integer message
        /// handler from the model's status list.
        /// </summary>
        public string Location
        {
            get => _location;
            set
            {
                _location = value;
                InvokePropertyChanged("Location");
            }
        }
        public string LastService
        {
            get => _lastService;
            set
            {
                _lastService = value;
                InvokePropertyChanged("LastService");
            }
        }
        public string LastTuneUp
        {
            get => _lastTuneUp;
            set
            {
                _lastTuneUp = value;
                InvokePropertyChanged("LastTuneUp");
            }
        }
        public string SystemName
        {
            get => _systemName;
            set
            {
                _systemName = value;
                InvokePropertyChanged("SystemName");
            }
        }

        

        /// <summary>
        /// Runs the one-time load when the login arrives. It is async void, so the messenger does
        /// not wait for it, and exceptions are handled only by the catch below. Each step depends
        /// on earlier ones: settings need _loginModel, the calendar needs MinDateService, and
        /// auto-selecting a status needs both fetched lists.
        /// </summary>
        public async void ReceiveMessage(LoginModel model)
        {
            try
            {
                if (loaded == false)
                {
                    _loginModel = model;
                    UpdateSystemMessage(_loginModel, 83);
                    // IsBusy with a red activity colour marks the fetches in progress. Both are
                    // reset once the contracts have arrived.
                    IsBusy = true;
                    ActivityColor = Color.Red;

                    ServiceStatusesList = await _model.GetServiceStatuses();
                    
                    // Blank or null contract names become "None", which the SelectedServiceStatus
                    // setter treats the same as having no contract.
                    foreach (CustomerServiceStatusEntity css in ServiceStatusesList)
                    {
                        if(css.ServiceContractName == "" || css.ServiceContractName == null)
                        {
                            css.ServiceContractName = "None";
                        }
                    }
                    // _serviceContractsList2 holds every contract. SelectedServiceStatus filters
                    // it by equipment type and finds none while this list is not yet set.
                    _serviceContractsList2 = await _model.GetServiceContracts();

                    IsBusy = false;

                    ActivityColor = Color.LightGreen;

                    TimeIndex = 0;
                    TimeIndexTuneup = 0;
                    ServiceContractIndex = 0;
                    // TryParse leaves the tune-up interval at 0 on bad input. The two int.Parse
                    // calls below instead throw, which sends the load into the catch with loaded
                    // still false.
                    int.TryParse(_model.GetSystemSettingsValue(_loginModel.SystemSettings, 16), out tuneupSystemSetting);
                    MinDateService = DateTime.Now.AddDays(int.Parse(_model.GetSystemSettingsValue(_loginModel.SystemSettings, 81)));
                    MinDateTuneup = DateTime.Now.AddDays(int.Parse(_model.GetSystemSettingsValue(_loginModel.SystemSettings, 121)));
                    // Setting 95 lists disabled weekdays as digits, Monday 1 through Sunday 7, as
                    // CheckValidDate reads them.
                    string disabledDates = _model.GetSystemSettingsValue(_loginModel.SystemSettings, 95);

                    List<SpecialDate> specialDatesService = new List<SpecialDate>();
                    List<SpecialDate> specialDatesTuneup = new List<SpecialDate>();

                    // 365 consecutive days starting at MinDateService feed both calendars, so the
                    // tune-up calendar marks the same days as the service one.
                    List<DateTime> dateService = new List<DateTime>();
                    for (int i = 0; i < 365; i++)
                    {
                        dateService.Add(MinDateService.AddDays(i));
                    }

                    // Disabled weekdays get grey text and cannot be selected; all other days are
                    // black and selectable. Each list receives its own SpecialDate objects.
                    foreach (DateTime date in dateService)
                    {
                        if (CheckValidDate(date, disabledDates) == false){
                            specialDatesService.Add(new SpecialDate(date)
                            {
                                BackgroundColor = Color.White,
                                TextColor = Color.FromHex("#ACACAC"),
                                Selectable = false
                            });
                            specialDatesTuneup.Add(new SpecialDate(date)
                            {
                                BackgroundColor = Color.White,
                                TextColor = Color.FromHex("#ACACAC"),
                                Selectable = false
                            });
                        }
                        else
                        {
                            specialDatesService.Add(new SpecialDate(date)
                            {
                                BackgroundColor = Color.White,
                                TextColor = Color.Black,
                                Selectable = true
                            });
                            specialDatesTuneup.Add(new SpecialDate(date)
                            {
                                BackgroundColor = Color.White,
                                TextColor = Color.Black,
                                Selectable = true
                            });
                        }
                    }

                    SpecialDatesListService = specialDatesService;
                    SpecialDatesListTuneUp = specialDatesTuneup;
                    // loaded is set before the remaining steps, so a failure after this point
                    // still blocks any later load.
                    loaded = true;
                    // With exactly one status, it is selected automatically. This runs the setter
                    // and shows the right buttons without any user input.
                    if (ServiceStatusesList.Count == 1)
                    {
                        SelectedServiceStatus = ServiceStatusesList[0];
                    }
                    // The email fields default to the billing account's address, or to the login
                    // user name when that address is empty or null.
                    if (_loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress == "" || _loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress == null)
                    {
                        EmailAddress = _loginModel.UserName;
                        EmailAddressService = _loginModel.UserName;
                        EmailAddressTuneup = _loginModel.UserName;
                    }
                    else
                    {
                        EmailAddress = _loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress;
                        EmailAddressService = _loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress;
                        EmailAddressTuneup = _loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress;
                    }
                    // Work orders arrive last. If LoadEquipment runs before this finishes, it
                    // finds workOrders still null.
                    workOrders = await GetScheduledWorkOrders(_loginModel.CustBillingQuickLookupList[_loginModel.Index].PIDCustBilling);
                }
            }
            catch (Exception ex)
            {
                // On failure the busy state is hidden, the exception is logged by email and to App
                // Center Crashes with the customer number, and the user sees an alert.
                IsBusy = false;
                phoneApp.Services.EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                var properties = new Dictionary<string, string> {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum}
                };
                Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Fills the detail fields from the model's own status list at the given position. Negative
        /// indexes are ignored, and an index past the end throws and lands in the catch. The
        /// contract button is made visible unconditionally.
        /// </summary>
        public void ReceiveMessage(int index)
        {
            try
            {
                if (index >= 0)
                {
                    Location = _model.ServiceStatusesList[index].CustomerLocation;
                    LastService = _model.ServiceStatusesList[index].LastServiceDate;
                    LastTuneUp = _model.ServiceStatusesList[index].LastTuneUpDate;
                    SystemName = _model.ServiceStatusesList[index].equipname;
                    RequestServiceContractButtonVisible = true;
                }
            }
            catch (Exception ex)
            {
                phoneApp.Services.EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                var properties = new Dictionary<string, string> {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum}
                };
                Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// For a known action name, slides to that screen and passes the login model to its view
        /// model through a targeted send. Any other string does nothing.
        /// </summary>
        public void ReceiveMessage(string action)
        {
            if (action == "BillingView")
            {
                SlideFromTop("BillingView");
                Messenger.Default.Send<LoginModel, BillingViewModel>(_loginModel);
            }
            else if (action == "SettingsView")
            {
                SlideFromBottom("SettingsView");
                Messenger.Default.Send<LoginModel, SettingsViewModel>(_loginModel);
            }
            else if (action == "DeliveryStatusView")
            {
                SlideFromLeft("DeliveryStatusView");
                Messenger.Default.Send<LoginModel, DeliveryStatusViewModel>(_loginModel);
            }
        }

        /// <summary>
        /// Command entry point. DelegateCommand takes a plain method, so this starts the async
        /// submit without awaiting it; the submit's own try/catch handles failures.
        /// SubmitRequestService and SubmitRequestTuneup work the same way.
        /// </summary>
        public void SubmitRequestServiceContract()
        {
            SubmitRequestServiceContractAsync();
        }

        /// <summary>
        /// Sends a contract request (request type 2) for the selected equipment, with the chosen
        /// contract's name and id and no date. The reply string picks the alert: "email" means
        /// submitted without a confirmation mail, "error" means failure, and anything else means
        /// success. A selected status and contract are needed; a null one throws and lands in the
        /// catch.
        /// </summary>
        public async Task SubmitRequestServiceContractAsync()
        {
            try
            {
                // The email is checked only when confirmation is wanted and the field is not
                // empty. An empty address passes this check and is sent as it is.
                if (ConfirmEmail == true && EmailAddress != "" && CheckValidEmail(EmailAddress) == false)
                {
                    Application.Current.MainPage.DisplayAlert("Email Error!", "You did not enter a valid email.", "OK");
                    return;
                }

                IsBusy = true;

                ActivityColor = Color.Red;
                string returned = await _model.SubmitRequest(null, _selectedServiceStatus.custEquipmentID, _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum, _loginModel.CustBillingQuickLookupList[_loginModel.Index].PIDCustBilling, _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDLoginUser, _selectedServiceContract.Name, null, _selectedServiceContract.PIDServiceContract, EmailAddress, 2);

                IsBusy = false;

                ActivityColor = Color.LightGreen;
                if (returned == "email")
                {
                    Application.Current.MainPage.DisplayAlert("Error!", "We were able to submit the service contract request, but could not send the confirmation email.", "OK");
                    return;
                }
                else if (returned == "error")
                {
                    Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    return;
                }
                Application.Current.MainPage.DisplayAlert("Success!", "You successfully submitted your service contract request!", "OK");
            }
            catch (Exception ex)
            {
                IsBusy = false;

                ActivityColor = Color.LightGreen;
                phoneApp.Services.EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                var properties = new Dictionary<string, string> {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum}
                };
                Crashes.TrackError(ex, properties);
            }
        }

        public void RequestServiceContract()
        {
            RequestServiceContractButtonVisible = false;
            RequestServiceContractVisible = true;
        }

        public void SubmitRequestService()
        {
            SubmitRequestServiceAsync();
        }

        /// <summary>
        /// Sends a service request (type 9) with the description and a schedule string made of the
        /// picked date as MM/dd/yyyy, a space and the picked time item.
        /// </summary>
        public async Task SubmitRequestServiceAsync()
        {
            try
            {
                if (ConfirmEmailService == true && EmailAddressService != "" && CheckValidEmail(EmailAddressService) == false)
                {
                    Application.Current.MainPage.DisplayAlert("Email Error!", "You did not enter a valid email.", "OK");
                    return;
                }
                IsBusy = true;

                ActivityColor = Color.Red;
                // The chosen date is checked against the disabled weekdays from setting 95 before
                // anything is sent.
                string disabledDays = _model.GetSystemSettingsValue(_loginModel.SystemSettings, 95);
                if (CheckValidDate(DateSelected, disabledDays) == false)
                {
                    Application.Current.MainPage.DisplayAlert("Error! Invalid Date!", "We do not support service on this day. Please select another day.", "OK");
                    IsBusy = false;
                    return;
                }
                string returned = await _model.SubmitRequest(null, _selectedServiceStatus.custEquipmentID, _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum, _loginModel.CustBillingQuickLookupList[_loginModel.Index].PIDCustBilling, _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDLoginUser, DescriptionText, DateSelected.ToString("MM/dd/yyyy") + " " + TimeItem, null, EmailAddressService, 9);

                IsBusy = false;

                ActivityColor = Color.LightGreen;
                if (returned == "email")
                {
                    Application.Current.MainPage.DisplayAlert("Error!", "We were able to submit the service request, but could not send the confirmation email.", "OK");
                    return;
                }
                else if (returned == "error")
                {
                    Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    return;
                }
                Application.Current.MainPage.DisplayAlert("Success!", "You successfully submitted your service request!", "OK");
            }
            catch (Exception ex)
            {
                IsBusy = false;

                ActivityColor = Color.LightGreen;
                phoneApp.Services.EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                var properties = new Dictionary<string, string> {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum}
                };
                Crashes.TrackError(ex, properties);
            }
        }

        public void RequestService()
        {
            RequestServiceButtonVisible = false;
            RequestServiceVisible = true;
        }

        public void SubmitRequestTuneup()
        {
            SubmitRequestTuneupAsync();
        }

        /// <summary>
        /// Follows the same flow as the service request, but uses the tune-up fields and request
        /// type 10.
        /// </summary>
        public async Task SubmitRequestTuneupAsync()
        {
            try
            {
                if (ConfirmEmailTuneup == true && EmailAddressTuneup != "" && CheckValidEmail(EmailAddressTuneup) == false)
                {
                    Application.Current.MainPage.DisplayAlert("Email Error!", "You did not enter a valid email.", "OK");
                    return;
                }
                IsBusy = true;

                ActivityColor = Color.Red;

                string disabledDays = _model.GetSystemSettingsValue(_loginModel.SystemSettings, 95);
                if (CheckValidDate(DateSelectedTuneup, disabledDays) == false)
                {
                    Application.Current.MainPage.DisplayAlert("Error! Invalid Date!", "We do not support service on this day. Please select another day.", "OK");
                    IsBusy = false;
                    return;
                }
                string returned = await _model.SubmitRequest(null, _selectedServiceStatus.custEquipmentID, _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum, _loginModel.CustBillingQuickLookupList[_loginModel.Index].PIDCustBilling, _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDLoginUser, DescriptionTextTuneup, DateSelectedTuneup.ToString("MM/dd/yyyy") + " " + TimeItemTuneup, null, EmailAddressTuneup, 10);

                IsBusy = false;

                ActivityColor = Color.LightGreen;
                if (returned == "email")
                {
                    Application.Current.MainPage.DisplayAlert("Error!", "We were able to submit the tune up request, but could not send the confirmation email.", "OK");
                    return;
                }
                else if (returned == "error")
                {
                    Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                    return;
                }
                Application.Current.MainPage.DisplayAlert("Success!", "You successfully submitted your tune up request!", "OK");
            }
            catch (Exception ex)
            {
                IsBusy = false;

                ActivityColor = Color.LightGreen;
                phoneApp.Services.EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                var properties = new Dictionary<string, string> {
                    { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum}
                };
                Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Returns false when the date's weekday is listed in days. It uses Monday = 1 through
        /// Sunday = 7, not the DayOfWeek numbering, where Sunday is 0. The test is a substring
        /// search, so any separator works: "6,7" and "67" both block Saturday and Sunday. days must
        /// not be null.
        /// </summary>
        public bool CheckValidDate(DateTime date, string days)
        {
            switch (date.DayOfWeek)
            {
                case System.DayOfWeek.Monday:
                    //check if monday is in list
                    if (days.Contains("1"))
                    {
                        return false;
                    }
                    break;
                case System.DayOfWeek.Tuesday:
                    //check if tuesday is in list
                    if (days.Contains("2"))
                    {
                        return false;
                    }
                    break;
                case System.DayOfWeek.Wednesday:
                    //check if wednesday is in list
                    if (days.Contains("3"))
                    {
                        return false;
                    }
                    break;
                case System.DayOfWeek.Thursday:
                    //check if thursday is in list
                    if (days.Contains("4"))
                    {
                        return false;
                    }
                    break;
                case System.DayOfWeek.Friday:
                    //check if friday is in list
                    if (days.Contains("5"))
                    {
                        return false;
                    }
                    break;
                case System.DayOfWeek.Saturday:
                    //check if saturday is in list
                    if (days.Contains("6"))
                    {
                        return false;
                    }
                    break;
                case System.DayOfWeek.Sunday:
                    //check if sunday is in list
                    if (days.Contains("7"))
                    {
                        return false;
                    }
                    break;
                // Not reached for the seven defined DayOfWeek values; it falls through to
                // returning true.
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Swaps the tune-up button for the tune-up form. RequestService and RequestServiceContract
        /// do the same for their own forms.
        /// </summary>
        public void RequestTuneup()
        {
            RequestTuneupButtonVisible = false;
            RequestTuneupVisible = true;
        }

        //Exits the view
        public void XService()
        {
            // Only registered ServiceStatusView instances receive this string. The values
            // "service", "servicecontract" and "tuneup" tell apart the three X commands.
            Messenger.Default.Send<string, ServiceStatusView>("service");
        }

        public void XServiceContract()
        {
            Messenger.Default.Send<string, ServiceStatusView>("servicecontract");
        }

        public void XTuneup()
        {
            Messenger.Default.Send<string, ServiceStatusView>("tuneup");
        }

        //Returns viewExWorkOrder
        public async Task<List<ViewExWorkOrderEntity>> GetScheduledWorkOrders(int PIDCustBilling)
        {
            // Passes straight through to the model; the load awaits it.
            return await _model.GetScheduledWorkOrders(PIDCustBilling);
        }

        /// <summary>
        /// Shows the next appointment for the selected status's location. Work orders are scanned
        /// in list order, and the first whose LocationNumber equals the status's locationnumber as
        /// text wins; the method returns right after it. Each non-matching entry hides the text, so
        /// no match ends hidden, while an empty list leaves visibility unchanged.
        /// </summary>
        public void LoadEquipment()
        {
            foreach (ViewExWorkOrderEntity wo in workOrders)
            {
                if (wo.LocationNumber == SelectedServiceStatus.locationnumber.ToString())
                {

                    //get setting here
                    string setting = _model.GetSystemSettingsValue(_loginModel.SystemSettings, 153);
                    // Setting 153 picks the format: "1" shows the date only, "2" the date and
                    // time, and "3" the date with Morning or Afternoon. Null or any other value
                    // hides the text.
                    if (setting == null)
                    {
                        WorkOrderVisible = false;
                    }
                    else
                    {
                        switch (setting)
                        {
                            case "1":
                                {
                                    //date
                                    WorkOrderText = "Next Upcoming Appointment:\n" + wo.ScheduleStartDateTime.ToString("MM/dd/yyyy");
                                    WorkOrderVisible = true;
                                    break;
                                }
                            case "2":
                                {
                                    //date time
                                    WorkOrderText = "Next Upcoming Appointment:\n" + wo.ScheduleStartDateTime.ToString("MM/dd/yyyy") + " at " + wo.ScheduleStartDateTime.ToString("hh:mm tt");
                                    // hh:mm tt is a 12-hour clock, so 14:30 shows as 02:30 PM.
                                    WorkOrderVisible = true;
                                    break;
                                }
                            case "3":
                                {
                                    //date morning/afternoon
                                    string date = wo.ScheduleStartDateTime.ToString("MM/dd/yyyy");
                                    string partOfDay = "";
                                    // Hours 0 to 11 count as Morning, so anything from noon
                                    // onwards is Afternoon; 14:30, for example, reads Afternoon.
                                    if (wo.ScheduleStartDateTime.Hour < 12)
                                    {
                                        partOfDay = "Morning";
                                    }
                                    else
                                    {
                                        partOfDay = "Afternoon";
                                    }
                                    WorkOrderText = "Next Upcoming Appointment:\n" + date + " " + partOfDay;
                                    WorkOrderVisible = true;
                                    break;
                                }
                            default:
                                {
                                    WorkOrderVisible = false;
                                    break;
                                }
                        }
                    }
                    return;
                }
                else
                {
                    WorkOrderVisible = false;
                }
            }
        }

        /// <summary>
        /// Opens the first detail entry of the selected contract. An uploaded file is fetched
        /// through the model, written under LocalApplicationData with its upload name and shown as
        /// a PDF. Otherwise a non-empty Message is shown in the same viewer with false as its
        /// second argument, and with neither the description link is hidden. Any exception,
        /// including no selected contract or an empty detail list, gives one alert, and finally
        /// always clears IsBusy.
        /// </summary>
        public async Task LoadServiceContractDescription()
        {
            try
            {
                IsBusy = true;
                if (SelectedServiceContract.serviceContractDetails[0].UploadFileName != null && SelectedServiceContract.serviceContractDetails[0].UploadFileName != "")
                {
                    // The same path is both the write target and the viewer's source, so the file
                    // must be fully written before the page is pushed.
                    string fileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SelectedServiceContract.serviceContractDetails[0].UploadFileName);
                    string fileLocation = fileName;
                    byte[] bytes = await _model.GetPDFBytes(SelectedServiceContract.serviceContractDetails[0].UploadFileName);
                    await FileManager.DownloadDocumentsAsync(fileLocation, bytes);
                    PDFViewerView pdfView = new PDFViewerView(fileName, true);
                    await Application.Current.MainPage.Navigation.PushAsync(pdfView);
                }
                else
                {
                    if (SelectedServiceContract.serviceContractDetails[0].Message != null && SelectedServiceContract.serviceContractDetails[0].Message != "")
                    {
                        PDFViewerView pdfView = new PDFViewerView(SelectedServiceContract.serviceContractDetails[0].Message, false);
                        await Application.Current.MainPage.Navigation.PushAsync(pdfView);
                    }
                    else
                    {
                        ServiceContractDescriptionVisible = false;
                    }
                }
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Error!", "Error loading serice contract details.", "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Decides whether the description link appears for the chosen contract, checking the file
        /// first and then the message, as LoadServiceContractDescription does. With null or empty
        /// details the visibility is left as it was. Nothing is awaited, so the method completes
        /// synchronously, and a null SelectedServiceContract throws to the caller.
        /// </summary>
        public async Task ServiceContractSelected()
        {
            if (SelectedServiceContract.serviceContractDetails != null && SelectedServiceContract.serviceContractDetails.Count() > 0)
            {
                if (SelectedServiceContract.serviceContractDetails[0].UploadFileName != null && SelectedServiceContract.serviceContractDetails[0].UploadFileName != "")
                {
                    ServiceContractDescriptionVisible = true;
                }
                else
                {
                    if (SelectedServiceContract.serviceContractDetails[0].Message != null && SelectedServiceContract.serviceContractDetails[0].Message != "")
                    {
                        ServiceContractDescriptionVisible = true;
                    }
                    else
                    {
                        ServiceContractDescriptionVisible = false;
                    }
                }
            }
        }
    }
}
