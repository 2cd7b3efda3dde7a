/*
 * Holds one line of a fuel order with its linked ids, quantity and money values; it computes no
 * totals itself.
 */
using System;
namespace phoneApp.Business_Entities
{
	public class FuelOrderDetailEntity
	{
		public int PIDFuelOrderDetail { get; set; }

		public int FIDFuelOrder { get; set; }

		public int FIDCustomerFuel { get; set; }

		public int FIDInventoryItem { get; set; }

		public int FIDInventoryLocation { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// Quantity is an int, so fractional amounts cannot be stored here, unlike the double
		/// Quantity in TransactionHistoryEntity.
		/// </summary>
		public int Quantity { get; set; }

		public decimal OurCost { get; set; }

		public decimal Price { get; set; }

		public decimal SubTotal { get; set; }

		public decimal TaxTotal { get; set; }

		public DateTime DateAdded { get; set; }

		public bool Deleted { get; set; }

	}
}
