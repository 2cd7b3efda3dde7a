/*
 * Fetches service data for a customer from the server: service statuses, contracts, scheduled work
 * orders, contract details and PDF files as bytes. GetServiceStatuses takes the customer number
 * from the view model's login model at its current Index. The work-order and contract-detail calls
 * use the same CustomerServiceStatus path, told apart only by the parameter key and the type the
 * reply is read as. None of the methods checks the status code before reading the reply.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using phoneApp.Services;
using phoneApp.ViewModels;
using System.Net.Http;
using phoneApp.Business_Entities;
using System.Linq;
using static phoneApp.Services.DatabaseService;
namespace phoneApp.Models
{
    public class ServiceStatusModel : BaseModel
    {
        #region Fields
        // References
        ServiceStatusViewModel _ds;
        List<CustomerServiceStatusEntity> _ServiceStatusesList;
        List<ServiceContractEntity> _ServiceContractsList;
        /// <summary>
        /// Created empty and not filled by any method here; only the property setter can replace
        /// it.
        /// </summary>
        Dictionary<int, double> _priceDictionary = new Dictionary<int, double>();
        #endregion

        #region Constructor
        public ServiceStatusModel(ServiceStatusViewModel ds)
        {
            _ds = ds;
        }
        #endregion

        #region Properties
        public List<CustomerServiceStatusEntity> ServiceStatusesList
        {
            get
            {
                return _ServiceStatusesList;
            }
            set
            {
                _ServiceStatusesList = value;
            }
        }
        public List<ServiceContractEntity> ServiceContractsList
        {
            get
            {
                return _ServiceContractsList;
            }
            set
            {
                _ServiceContractsList = value;
            }
        }
        public Dictionary<int, double> PriceDictionary
        {
            get
            {
                return _priceDictionary;
            }
            set
            {
                _priceDictionary = value;
            }
        }
        #endregion

        #region GetMethod
        public async Task<List<CustomerServiceStatusEntity>> GetServiceStatuses()
        {
            // CustBillingQuickLookupList and Index must be set on the login model. An Index
            // outside the list throws ArgumentOutOfRangeException before any request is made.
            var parameters = new Dictionary<string, string>() { { "custNum", _ds._loginModel.CustBillingQuickLookupList[_ds._loginModel.Index].CustNum} };
            var response = await DatabaseService.Get("CustomerServiceStatus", parameters);
            var result = (await ReadListAsync<CustomerServiceStatusEntity>(response)).ToList();

            foreach (var ws in result)
            {
                // Builds a display header for each status. For example, equipname "Boiler",
                // CustomerLocation "Plant A" and locationnumber 3 give "System Name: Boiler -
                // Plant A - Location #3".
                ws.ServiceHeader = "System Name: " + ws.equipname + " - " + ws.CustomerLocation + " - Location #" + ws.locationnumber;
            }
            return result;
        }

        public async Task<List<ServiceContractEntity>> GetServiceContracts()
        {
            // Sends an empty parameter set to the ServiceContract path.
            var parameters = new Dictionary<string, string>() { };
            var response = await DatabaseService.Get("ServiceContract", parameters);
            return (await ReadListAsync<ServiceContractEntity>(response)).ToList();
        }

        public async Task<List<ViewExWorkOrderEntity>> GetScheduledWorkOrders(int PIDCustBilling)
        {
            var parameters = new Dictionary<string, string>() { { "PIDCustBilling", PIDCustBilling.ToString() } };
            var response = await DatabaseService.Get("CustomerServiceStatus", parameters);
            return (await ReadListAsync<ViewExWorkOrderEntity>(response)).ToList();
        }

        /// <summary>
        /// Overload of GetServiceContracts keyed by contract id. It reads ServiceContractDetails
        /// from CustomerServiceStatus rather than contract entities from ServiceContract.
        /// </summary>
        public async Task<List<ServiceContractDetails>> GetServiceContracts(int FIDServiceContract)
        {
            var parameters = new Dictionary<string, string>() { { "FIDServiceContract", FIDServiceContract.ToString() } };
            var response = await DatabaseService.Get("CustomerServiceStatus", parameters);
            return (await ReadListAsync<ServiceContractDetails>(response)).ToList();
        }

        // Gets the PDF from the server as a byte array
        public async Task<byte[]> GetPDFBytes(string pdfFile)
        {
            // The file name goes under the pdf key to PhoneAppTools, and the reply is read as raw
            // bytes by ReadByteArray.
            var parameters = new Dictionary<string, string>() { { "pdf", pdfFile } };
            var response = await DatabaseService.Get("PhoneAppTools", parameters);
            return await ReadByteArray(response);
        }
        #endregion
    }
}
