/*
 * Holds the customer search form: the search fields, a pair of toggles that pick a location or
 * billing search, and the result list. The constructor registers for LoginModel messages but keeps
 * only the first one it receives. ShowCustomers passes every field and the location toggle to
 * CustomerSearchModel, publishes the results, gives the result area a height and notifies
 * CustomerSearchView. Clear resets the fields and toggles and hides the results.
 */
using phoneApp.Business_Entities;
using phoneApp.Models;
using phoneApp.Views;
using GalaSoft.MvvmLight.Messaging;
using Prism.Commands;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace phoneApp.ViewModels
{
    public class CustomerSearchViewModel : BaseViewModel
    {
        #region Private Members

        /// <summary>
        /// Starts as a location search; _billingToggled starts false, so the pair begins in a
        /// consistent state.
        /// </summary>
        private bool _locationToggled =true;
        private bool _billingToggled;
        private string _lastName = "";
        private string _firstName = "";
        private string _street = "";
        private string _city = "";
        private string _phoneNumber = "";
        private string _zipCode = "";
        private string _customerNumber = "";
        private double _heightRequest = 0;
        private bool _viewCustButtonVisible = false;
        private CustomerSearchEntity _searchItemSelected;
        /// <summary>
        /// A plain List, so the view only sees new results when the whole list is replaced through
        /// SearchList.
        /// </summary>
        private List<CustomerSearchEntity> _searchList = new List<CustomerSearchEntity>();

        #endregion

        #region Public Properties

        public DelegateCommand ShowCustomersCommand => new DelegateCommand(ShowCustomers);
        public DelegateCommand ViewCustInfoCommand => new DelegateCommand(ViewCustomerInfo);
        public DelegateCommand ClearCommand => new DelegateCommand(Clear);

        public bool ViewCustButtonVisible
        {
            get => _viewCustButtonVisible;

            set
            {
                _viewCustButtonVisible = value;
                InvokePropertyChanged("ViewCustButtonVisible");
            }
        }

        public double HeightRequest
        {
            get => _heightRequest;

            set
            {
                _heightRequest = value;
                InvokePropertyChanged("HeightRequest");
            }
        }

        public CustomerSearchEntity SearchItemSelected
        {
            get => _searchItemSelected;

            set
            {
                _searchItemSelected = value;
                InvokePropertyChanged("SearchItemSelected");
            }
        }

        public List<CustomerSearchEntity> SearchList
        {
            get => _searchList;

            set
            {
                _searchList = value;
                InvokePropertyChanged("SearchList");
            }
        }

        public string LastName
        {
            get => _lastName;
            set
            {
                _lastName = value;
                InvokePropertyChanged("LastName");
            }
        }

        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                InvokePropertyChanged("FirstName");
            }
        }

        public string Street
        {
            get => _street;
            set
            {
                _street = value;
                InvokePropertyChanged("Street");
            }
        }

        public string City
        {
            get => _city;
            set
            {
                _city = value;
                InvokePropertyChanged("City");
            }
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                _phoneNumber = value;
                InvokePropertyChanged("PhoneNumber");
            }
        }

        public string ZipCode
        {
            get => _zipCode;
            set
            {
                _zipCode = value;
                InvokePropertyChanged("ZipCode");
            }
        }

        public string CustomerNumber
        {
            get => _customerNumber;
            set
            {
                _customerNumber = value;
                InvokePropertyChanged("CustomerNumber");
            }
        }

        /// <summary>
        /// The two toggle setters call each other, and the equality guard stops the recursion.
        /// Example: setting LocationToggled from true to false sets the field, then sets
        /// BillingToggled to true, which tries to set LocationToggled back to false, hits the guard
        /// and returns. BillingToggled raises its change, and then LocationToggled raises its own.
        /// </summary>
        public bool LocationToggled
        {
            get => _locationToggled;

            set
            {
                if (value == _locationToggled)
                {
                    return;
                }
                _locationToggled = value;
                BillingToggled = !value;

                InvokePropertyChanged("LocationToggled");
            }
        }

        public bool BillingToggled
        {
            get => _billingToggled;

            set
            {
                if (value == _billingToggled)
                {
                    return;
                }
                _billingToggled = value;
                LocationToggled = !value;

                InvokePropertyChanged("BillingToggled");
            }
        }
        #endregion

        private CustomerSearchModel _model;
        /// <summary>
        /// Public field, set once from the first LoginModel message.
        /// </summary>
        public LoginModel _loginModel;
        /// <summary>
        /// Once true, later LoginModel messages are ignored by this instance.
        /// </summary>
        private bool loaded;
        public CustomerSearchViewModel()
        {
            _model = new CustomerSearchModel(this);
            Messenger.Default.Register<LoginModel>(this, (action) =>
            {
                ReceiveMessage(action);
            });
        }

        #region Public Methods

        public async void ReceiveMessage(LoginModel model)
        {
            try
            {
                if (loaded == false)
                {
                    _loginModel = model;
                    loaded = true;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resets the form to its start state.
        /// </summary>
        public void Clear()
        {
            //Clear search parameters
            LastName = "";
            FirstName = "";
            Street = "";
            City = "";
            PhoneNumber = "";
            ZipCode = "";
            CustomerNumber = "";
            // Going through the setter also sets BillingToggled to false.
            LocationToggled = true;
            //Hide handled customer search results
            SearchList = new List<CustomerSearchEntity>();
            HeightRequest = 0;
            ViewCustButtonVisible = false;


        }

        /// <summary>
        /// Runs one search with the current field values.
        /// </summary>
        public async void ShowCustomers()
        {
            IsBusy = true;
            ActivityColor = Color.Red;
            // The location toggle alone is passed; BillingToggled is always its opposite.
            SearchList = await _model.GetCustomerSearch(CustomerNumber, LastName, FirstName, Street, City, ZipCode, PhoneNumber, LocationToggled);

            // The height is set to 200 whatever the number of results, including none.
            HeightRequest = 200;

            // Delivered only to CustomerSearchView recipients, with the value true.
            Messenger.Default.Send<bool, CustomerSearchView>(true);
            IsBusy = false;
        }

        public async void ViewCustomerInfo()
        {
        }

        #endregion

    }
}
