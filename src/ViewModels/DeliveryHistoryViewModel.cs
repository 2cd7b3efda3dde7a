/*
 * Loads the fuel delivery history for one customer fuel record and shows it as a striped list.
 * LoadData calls DeliveryHistoryModel with the fuel id, turns each fuel transaction into a
 * DeliveryHistoryGrid row and publishes the rows. It sets whether the five-year option is shown
 * from a system setting, and returns the first fuel history summary. When there is no summary, it
 * leaves the page, shows an alert and returns null; it also returns null after any error.
 * DeliveryHistoryGrid is the bindable row type used by the list.
 */
using phoneApp.Business_Entities.WebEntities;
using phoneApp.Models;
using phoneApp.Services;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;

namespace phoneApp.ViewModels
{
    public class DeliveryHistoryViewModel : BaseViewModel
    {
        #region members

		private List<DeliveryHistoryGrid> _customerDeliveryHistory = new List<DeliveryHistoryGrid>();
		private DeliveryHistoryGrid _selectedDeliveryHistory;
        private bool _showFiveYearVisible;
        #endregion

        #region public properties

        public List<DeliveryHistoryGrid> CustomerDeliveryHistory
        {
            get => _customerDeliveryHistory;
            set
            {
                _customerDeliveryHistory = value;
                InvokePropertyChanged("CustomerDeliveryHistory");
            }
        }

        public DeliveryHistoryGrid SelectedDeliveryHistory
        {
            get => _selectedDeliveryHistory;
            set
            {
                _selectedDeliveryHistory = value;
                InvokePropertyChanged("SelectedDeliveryHistory");
            }
        }

        public bool ShowFiveYearVisible
        {
            get => _showFiveYearVisible;
            set
            {
                _showFiveYearVisible = value;
                InvokePropertyChanged("ShowFiveYearVisible");
            }
        }
        #endregion

        #region public functions

        public DeliveryHistoryViewModel()
        {
            
        }

        /// <summary>
        /// Callers must handle a null result, which comes back both when no history exists and
        /// after an exception.
        /// </summary>
        public async Task<FuelDeliveryHistory> LoadData(int PIDCustomerFuel, LoginModel _loginModel)
        {
            try
            {
                IsBusy = true;
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                // The fuel id is sent as a string under the key "custFuelId".
                dictionary.Add("custFuelId", PIDCustomerFuel.ToString());
                DeliveryHistoryModel _model = new DeliveryHistoryModel();

                DeliveryHistoryViewCombined DeliveryHistoryWebService = await _model.GetDeliveryHistory(dictionary);

                List<DeliveryHistoryGrid> DeliveryList = new List<DeliveryHistoryGrid>();
                int j = 0;
                // j counts rows to alternate colours: rows 0, 2 and 4 are silver and rows 1, 3 and
                // 5 are white.
                foreach (var entry in DeliveryHistoryWebService.fuelTransactions)
                {
                    DeliveryList.Add(new DeliveryHistoryGrid()
                    {
                        Date = entry.TransactionDate,
                        Qty = entry.Quantity.ToString(),
                        Description = entry.Description,
                        Price = entry.Price.ToString("C3"),
						BackgroundColor = j % 2 == 0 ? Color.Silver : Color.White
                    });
                    j++;
                }

                // The list is replaced as a whole so the binding gets one change notification.
                CustomerDeliveryHistory = DeliveryList;
                IsBusy = false;
                // Only the exact value "0" hides the five-year option; any other value shows it.
                if (_loginModel.GetSystemSettingsValue(_loginModel.SystemSettings, 149) == "0")
                {
                    ShowFiveYearVisible = false;
                }
                else
                {
                    ShowFiveYearVisible = true;
                }
                // The rows are already published at this point, but the page is popped first and
                // the alert is then shown on the main page.
                if (DeliveryHistoryWebService.fuelHistory == null || DeliveryHistoryWebService.fuelHistory.Count() == 0)
                {
                    await Application.Current.MainPage.Navigation.PopAsync();
                    await Application.Current.MainPage.DisplayAlert("No History", "No history for selected fuel.", "OK");
                    return null;
                }
                else
                {
                    // Only the first summary entry is returned, even if the service sends several.
                    return DeliveryHistoryWebService.fuelHistory[0];
                }
            }
            catch (Exception e)
            {
                EmailService.SendErrorLog(e.ToString(), false);
                // Cleared here as well, because an exception before the busy flag is reset would
                // skip that line.
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> propcust = new Dictionary<string, string>
                    {
                        {"CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                    };
                Crashes.TrackError(e, propcust);
                return null;
            }
        }

        #endregion
    }

    #region Grid Class

    /// <summary>
    /// One row of the delivery history list; it extends BaseViewModel to get change notification
    /// for its bound fields.
    /// </summary>
    public class DeliveryHistoryGrid : BaseViewModel
    {
        private string _date;
        private string _qty;
        private string _description;
        private string _price;

		/// <summary>
		/// Transparent by default, but LoadData gives every row it builds either silver or white.
		/// </summary>
		private Color _backgroundColor = Color.Transparent;

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        public string Date
        {
            get => _date;
            set
            {
                _date = value;
                InvokePropertyChanged("Date");
            }
        }
        public string Qty
        {
            get => _qty;
            set
            {
                _qty = value;
                InvokePropertyChanged("Qty");
            }
        }
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                InvokePropertyChanged("Description");
            }
        }
        public string Price
        {
            get => _price;
            set
            {
                _price = value;
                InvokePropertyChanged("Price");
            }
        }
    }

    #endregion

}
