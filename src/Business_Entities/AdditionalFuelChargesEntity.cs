/*
 * Carries one additional fuel charge item with its price, cost and totals; the class only stores
 * values and computes nothing.
 */
namespace phoneApp.Business_Entities
{
	public class AdditionalFuelChargesEntity
	{
		public int PIDInventoryItem { get; set; }

		public string Name { get; set; }

		public decimal Price { get; set; }

		public decimal LastCost { get; set; }

		public bool Taxable { get; set; }

		public int PerUnit { get; set; }

		public int BaseTaxOnCustomerFuelRecord { get; set; }

		/// <summary>
		/// SubTotal, TaxTotal and LineTotal are double while Price and LastCost are decimal, so
		/// mixing them needs an explicit conversion.
		/// </summary>
		public double SubTotal { get; set; }

		public int FIDInventoryItem { get; set; }

		public double TaxTotal { get; set; }

		public double LineTotal { get; set; }

	}
}
