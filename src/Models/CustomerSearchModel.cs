/*
 * Sends a customer search with up to eight filters to the CustomerSearch endpoint and returns the
 * matching rows as a list. The view model passed to the constructor is kept on the instance.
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
	public class CustomerSearchModel : BaseModel
	{
		private CustomerSearchViewModel _cs;

		public CustomerSearchModel(CustomerSearchViewModel cs)
		{
			_cs = cs;
		}

		public async Task<List<CustomerSearchEntity>> GetCustomerSearch(string custNum, string lastName,
			string firstName,
			string address,
			string city,
			string zip, string phone, bool isLoc)
		{
			// Every filter is sent under its own key, filled in or not. isLoc is sent as
			// bool.ToString(), which is "True" or "False".
			var parameters = new Dictionary<string, string>
			{
				{ "lastName", lastName },
				{ "firstName", firstName },
				{ "street", address },
				{ "city", city },
				{ "phoneNumber", phone },
				{ "zipCode", zip },
				{ "custNum", custNum },
				{"isLocSearch", isLoc.ToString()}
			};
			var response = await DatabaseService.Get("CustomerSearch", parameters);
			var customerSearchList = await ReadListAsync<CustomerSearchEntity>(response);
			// ToList materializes the results, so callers get a concrete List.
			return customerSearchList.ToList();
		}
	}
}
