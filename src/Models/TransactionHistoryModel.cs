/*
 * Loads a customer's transaction history by custNum from the PhoneAppTools endpoint into the
 * TransactionHistory list.
 */
using phoneApp.Business_Entities;
using phoneApp.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace phoneApp.Models
{
    public class TransactionHistoryModel : BaseModel
    {
        /// <summary>
        /// This is null until GetTransactionHistory has completed. Each call replaces the whole
        /// list rather than appending to it.
        /// </summary>
        public List<TransactionHistoryEntity> TransactionHistory { get; set; }

        public TransactionHistoryModel() { }

        public async Task GetTransactionHistory(string custNum)
        {
            var values = new Dictionary<string, string>
            {
                {"custNum", custNum}
            };

            var response = await DatabaseService.Get("PhoneAppTools", values);
            var transactionHistory = await ReadListAsync<TransactionHistoryEntity>(response);
            // ToList copies the read sequence into a new List.
            TransactionHistory = transactionHistory.ToList();
        }
    }
}
