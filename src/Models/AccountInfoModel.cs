/*
 * Fetches customer delivery statuses, scheduled work orders and one delivery's details from the
 * REST service, and sends a fuel quantity change that returns a price calculation. Each method
 * packs its arguments into a query dictionary, calls DatabaseService.Get on a named route, and
 * deserializes the JSON body with BaseModel's readers. None of them catches errors, so network,
 * token or deserialization exceptions reach the caller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using phoneApp.Business_Entities;
using phoneApp.Services;
using phoneApp.ViewModels;

namespace phoneApp.Models
{
    public class AccountInfoModel : BaseModel
    {
        private AccountInfoViewModel _ai;

        public AccountInfoModel(AccountInfoViewModel ai)
        {
            _ai = ai;
        }

        public async Task<List<CustomerDeliveryStatusEntity>> GetDeliveryStatuses(string custNum)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("custNum", custNum);
            HttpResponseMessage response = await DatabaseService.Get("CustomerDeliveryStatus", parameters);
            // ToList copies the deserialized sequence into a list that keeps the order of the JSON
            // array.
            return (await ReadListAsync<CustomerDeliveryStatusEntity>(response)).ToList();
        }

        public async Task<List<ViewExWorkOrderEntity>> GetScheduledWorkOrders(int PIDCustBilling)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("PIDCustBilling", PIDCustBilling.ToString());
            HttpResponseMessage response = await DatabaseService.Get("CustomerServiceStatus", parameters);
            return (await ReadListAsync<ViewExWorkOrderEntity>(response)).ToList();
        }

        public async Task<CustomerDeliveryStatusEntity> GetDeliveryStatusDetails(int custFuelID, string custNum)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("custFuelID", custFuelID.ToString());
            parameters.Add("custNum", custNum);
            // Uses the same route as GetDeliveryStatuses. It differs only by the extra custFuelID
            // key and by reading the body as one object instead of an array.
            HttpResponseMessage response = await DatabaseService.Get("CustomerDeliveryStatus", parameters);
            return await ReadSingleAsync<CustomerDeliveryStatusEntity>(response) as CustomerDeliveryStatusEntity;
        }

        public async Task<FuelOrderPriceCalcEntity> UpdateFuelInfo(int custFuelID, decimal quantity, string custNum, decimal thePromoDiscountPerGal, decimal theOptionAmt, decimal theCouponCode, decimal thePromoTotal)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("custFuelID", custFuelID.ToString());
            parameters.Add("quantity", quantity.ToString());
            parameters.Add("custNum", custNum);
            parameters.Add("thePromoDiscountPerGal", thePromoDiscountPerGal.ToString());
            parameters.Add("theOptionAmt", theOptionAmt.ToString());
            // The theCouponCode argument is sent under the key theCouponTotal.
            parameters.Add("theCouponTotal", theCouponCode.ToString());
            parameters.Add("thePromoTotal", thePromoTotal.ToString());
            // All seven values go in the query string of a GET request, and the response body is
            // read back as the price calculation object.
            HttpResponseMessage response = await DatabaseService.Get("FuelOrder", parameters);
            return await ReadSingleAsync<FuelOrderPriceCalcEntity>(response) as FuelOrderPriceCalcEntity;
        }
    }
}
