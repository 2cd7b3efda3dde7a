/*
 * Fetches one combined delivery-history object from the CustomerDeliveryStatus endpoint. The
 * caller's parameter dictionary is passed through unchanged, so the caller decides which keys the
 * request carries.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using phoneApp.Business_Entities.WebEntities;
using phoneApp.Services;

namespace phoneApp.Models
{
    public class DeliveryHistoryModel : BaseModel
    {
        public async Task<DeliveryHistoryViewCombined> GetDeliveryHistory(Dictionary<string, string> parameters)
        {
            var response = await DatabaseService.Get("CustomerDeliveryStatus", parameters);
			return await ReadSingleAsync<DeliveryHistoryViewCombined>(response);
            

        }



    }

}
