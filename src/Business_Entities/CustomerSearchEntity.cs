/*
 * Holds one customer search result row as settable properties.
 */
namespace phoneApp.Business_Entities
{
	public class CustomerSearchEntity
	{
		/// <summary>
		/// CustomerNumber is a string, so leading zeros or letters pass through unchanged, which
		/// the int LocationNumber could not hold.
		/// </summary>
		public string CustomerNumber { get; set; }

		public int LocationNumber { get; set; }

		public string LastName { get; set; }

		public string FirstName { get; set; }

		public string Address { get; set; }

		public string City { get; set; }

		public string ZipCode { get; set; }

		public string Phone { get; set; }

		public int PIDCustLocation { get; set; }

		public int PIDCustBilling { get; set; }
	}
}
