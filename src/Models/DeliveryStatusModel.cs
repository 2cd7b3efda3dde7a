/*
 * Loads the delivery statuses for the customer selected in the view model's login model, and
 * fetches the details for a single fuel. GetDeliveryStatuses keeps its result in
 * DeliveryStatusesList and gives each entry a picker label. GetDeliveryStatusDetails fills
 * PriceDictionary, keyed by custfuelID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using phoneApp.Business_Entities;
using phoneApp.Services;
using phoneApp.ViewModels;

namespace phoneApp.Models
{
    public class DeliveryStatusModel:BaseModel
    {
        private DeliveryStatusViewModel _ds;
        private List<CustomerDeliveryStatusEntity> _deliveryStatusesList;

        /// <summary>
        /// Maps a custfuelID to the first price parsed for it. Entries are added here but never
        /// replaced.
        /// </summary>
        private Dictionary<int, double> _priceDictionary = new Dictionary<int, double>();

        public DeliveryStatusModel(DeliveryStatusViewModel ds)
        {
            _ds = ds;
        }

        

        public List<CustomerDeliveryStatusEntity> DeliveryStatusesList
        {
            get { return _deliveryStatusesList; }
            set { _deliveryStatusesList = value; }
        }

        public CustomerDeliveryStatusEntity SelectedDelivery { get; set; }

        public Dictionary<int, double> PriceDictionary
        {
            get { return _priceDictionary; }
            set { _priceDictionary = value; }
        }

        /// <summary>
        /// The customer number comes from CustBillingQuickLookupList at the login model's Index.
        /// That list must be loaded, and Index must be in range, before this is called.
        /// </summary>
        public async Task<List<CustomerDeliveryStatusEntity>> GetDeliveryStatuses()
        {
            var parameters = new Dictionary<string, string>
            {
                {"custNum", _ds._loginModel.CustBillingQuickLookupList[_ds._loginModel.Index].CustNum}
            };
            var response = await DatabaseService.Get("CustomerDeliveryStatus", parameters);
            var value = await ReadListAsync<CustomerDeliveryStatusEntity>(response);
            _deliveryStatusesList = value.ToList();
            foreach (var del in _deliveryStatusesList)
            {
                // Example label: fuelName "Propane", CustomerLocation "Main St" and locationnumber
                // 2 give "Propane - Main St - Location #2".
                del.PickerDisplay = del.fuelName + " - " + del.CustomerLocation + " - Location #" + del.locationnumber;
            }
            return _deliveryStatusesList;
        }

        public async Task<CustomerDeliveryStatusEntity> GetDeliveryStatusDetails(int custFuelID, string custNum)
        {
            var parameters = new Dictionary<string, string>
            {
                {"custFuelID",custFuelID.ToString()},
                {"custNum",custNum}
            };
            var response = await DatabaseService.Get("CustomerDeliveryStatus", parameters);
            var value = await ReadSingleAsync<CustomerDeliveryStatusEntity>(response);
             // Only the first lookup for a fuel id records a price. If 3.49 is stored and a later
             // reply carries "3.59", the dictionary keeps 3.49. A price that fails Double.TryParse
             // adds nothing.
             if (!PriceDictionary.ContainsKey(value.custfuelID))
            {
                double price = 0;
                if (Double.TryParse(value.price,out price))
                {PriceDictionary.Add(value.custfuelID, price);}
            } 
            return value;
        }
    }
}
