/*
 * Holds one piece of customer equipment's service status; the service dates and boilerefficiency
 * are strings, so nothing here parses them.
 */
namespace phoneApp.Business_Entities
{
	public class CustomerServiceStatusEntity
	{
		/// <summary>
		/// locationnumber is nullable while custEquipmentID is not, so only the location can be
		/// missing.
		/// </summary>
		public int? locationnumber { get; set; }
		public int custEquipmentID { get; set; }

		public string CustomerName { get; set; }

		public string CustomerLocation { get; set; }

		public string LastServiceDate { get; set; }

		public string LastTuneUpDate { get; set; }

		public string boilerefficiency { get; set; }

		public string ServiceContractName { get; set; }

		/// <summary>
		/// ServiceContractSaveAmount is nullable and reads as null when no amount was set.
		/// </summary>
		public decimal? ServiceContractSaveAmount { get; set; }

		public string equipname { get; set; }

		public int fidzcustomerequipmenttype { get; set; }

		public string ServiceHeader { get; set; }

	}
}
