/*
 * Holds one transaction history line; the money members are strings rather than numbers, so any
 * arithmetic on them needs parsing first.
 */
using System;
namespace phoneApp.Business_Entities
{
	public class TransactionHistoryEntity
	{
		public int PIDCustTransactionDetail { get; set; }

		public int FIDCustTransaction { get; set; }

		public int FIDzTransactionType { get; set; }

		/// <summary>
		/// TransactionDate is nullable, so a line may carry no date, while Quantity is always a
		/// double value.
		/// </summary>
		public DateTime? TransactionDate { get; set; }

		public int TransactionNumber { get; set; }

		public string Location { get; set; }

		public double Quantity { get; set; }

		public string Description { get; set; }

		public string ReferenceNumber { get; set; }

		public string Price { get; set; }

		public string SubTotal { get; set; }

		public string TaxTotal { get; set; }

		public string SaleTotal { get; set; }

		public string PaymentAmt { get; set; }
		public string BalanceAdjustement { get; set; }
		/// <summary>
		/// RunningBalance is also a string, so the balance is not summed or checked here.
		/// </summary>
		public string RunningBalance { get; set; }
		public int LocationNumber { get; set; }
	}
}
