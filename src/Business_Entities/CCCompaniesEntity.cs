/*
 * Plain holder for one payment method row and its linked ids; every property is a non-nullable int
 * except Name.
 */
namespace phoneApp.Business_Entities
{
	public class CCCompaniesEntity
	{
		public int PIDzPaymentMethod { get; set; }

		public int FIDInventoryItem { get; set; }

		public int FIDzCCSetting { get; set; }

		public int FIDccType { get; set; }

		public string Name { get; set; }

		public int ccCheckDigit { get; set; }

	}
}
