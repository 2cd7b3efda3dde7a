/*
 * Supports fuel ordering: loads the selected customer's delivery statuses and a single fuel's
 * details. It also asks the server for volume discounts, coupons, price calculations and
 * promo-code details. For the status calls, the customer number comes from the view model's login
 * model at its Index. For the price and promo calls, the caller passes it in.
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
	public class OrderFuelModel : BaseModel
	{
		private List<CustomerDeliveryStatusEntity> _deliveryStatusesList;

		private OrderFuelViewModel _of;
		private Dictionary<int, double> _priceDictionary = new Dictionary<int, double>();

		public OrderFuelModel(OrderFuelViewModel of)
		{
			_of = of;
		}

		/// <summary>
		/// Returns the volume-discount lines from the FuelOrder endpoint as plain strings.
		/// </summary>
		public async Task<List<string>> GetVolumeDiscounts(int pidCustFuel, int FIDInvItem)
		{
			var parameters = new Dictionary<string, string>
			{
				{"pidCustfuel", pidCustFuel.ToString()},
				{"fidInvItem", FIDInvItem.ToString()}
			};
			HttpResponseMessage response = await DatabaseService.Get("FuelOrder", parameters);
			return (await ReadListAsync<string>(response)).ToList();
		}

		/// <summary>
		/// Same request and picker labelling as DeliveryStatusModel.GetDeliveryStatuses. The list
		/// is also kept in _deliveryStatusesList.
		/// </summary>
		public async Task<List<CustomerDeliveryStatusEntity>> GetDeliveryStatuses()
		{
			var parameters = new Dictionary<string, string>
			{
				{"custNum", _of._loginModel.CustBillingQuickLookupList[_of._loginModel.Index].CustNum}
			};
			var response = await DatabaseService.Get("CustomerDeliveryStatus", parameters);
			var value = await ReadListAsync<CustomerDeliveryStatusEntity>(response);
			_deliveryStatusesList = value.ToList();
        
			foreach (var del in _deliveryStatusesList)
			{
				del.PickerDisplay = del.fuelName + " - " + del.CustomerLocation + " - Location #" + del.locationnumber;
			}
			return _deliveryStatusesList;
		}

		public async Task<CustomerDeliveryStatusEntity> GetDeliveryStatusDetails(int custFuelID)
		{
			var parameters = new Dictionary<string, string>
			{
				{"custFuelID", custFuelID.ToString()},
				{"custNum", _of._loginModel.CustBillingQuickLookupList[_of._loginModel.Index].CustNum}
			};
			var response = await DatabaseService.Get("CustomerDeliveryStatus", parameters);
			var value = await ReadSingleAsync<CustomerDeliveryStatusEntity>(response);
			// Marks the returned entity as loaded before handing it back.
			value.isLoaded = true;
			return value;
		}

		/// <summary>
		/// Coupons are looked up by the billing record id, which is sent as custbillingid.
		/// </summary>
		public async Task<List<CustomerCouponEntity>> GetCustomerCoupons(int pidCustBilling)
		{
			var parameters = new Dictionary<string, string>
			{
				{"custbillingid", pidCustBilling.ToString()}
			};
			HttpResponseMessage response = await DatabaseService.Get("CustomerCoupon", parameters);
			return (await ReadListAsync<CustomerCouponEntity>(response)).ToList();
		}

		/// <summary>
		/// Also calls FuelOrder, but is told apart from GetVolumeDiscounts by its parameter set. A
		/// nullable amount with no value is sent as an empty string, because
		/// Nullable&lt;decimal&gt;.ToString returns "" in that case. For example, a null promo
		/// discount sends thePromoDiscountPerGal as "".
		/// </summary>
		public async Task<FuelOrderPriceCalcEntity> UpdateFuelInfo(int custFuelID, decimal quantity, string custNum, decimal? thePromoDiscountPerGal, decimal theOptionAmt, decimal? theCouponTotal, decimal? thePromoTotal)
		{
			var parameters = new Dictionary<string, string>
			{
				{"custFuelID", custFuelID.ToString()},
				{"quantity", quantity.ToString()},
				{"custNum", custNum},
				{"thePromoDiscountPerGal", thePromoDiscountPerGal.ToString()},
				{"theOptionAmt", theOptionAmt.ToString()},
				{"theCouponTotal", theCouponTotal.ToString()},
				{"thePromoTotal", thePromoTotal.ToString()}
			};
			HttpResponseMessage response = await DatabaseService.Get("FuelOrder", parameters);
			return await ReadSingleAsync<FuelOrderPriceCalcEntity>(response);
		}


		/// <summary>
		/// Calls PhoneAppTools, the same endpoint as login, with a promo code, inventory item,
		/// quantity and customer number. The reply is read as a list of promo details.
		/// </summary>
		public async Task<List<CustomerPromoCodeDetailsEntity>> GetPromoDetails(string promoCode, int FIDInventoryItem , int qte,string custNum)
		{
			var parameters = new Dictionary<string, string>
			{
				{"promoCode", promoCode},
				{"FIDInventoryItem", FIDInventoryItem.ToString()},
				{"qte", qte.ToString()},
				{"custNum", custNum}
			};
			HttpResponseMessage response = await DatabaseService.Get("PhoneAppTools", parameters);
			return (await ReadListAsync<CustomerPromoCodeDetailsEntity>(response)).ToList();
		}
	}
}
