/*
 * Holds one message for a page with a StartDate to EndDate window, a Visible flag and an
 * OrderToShow number.
 */
using System;
namespace phoneApp.Business_Entities
{
	public class SystemMessageEntity
	{
		public int PIDSystemMessage { get; set; }

		public string Page { get; set; }

		public string Message { get; set; }

		public DateTime StartDate { get; set; }

		public DateTime EndDate { get; set; }

		public DateTime LastModified { get; set; }

		public bool Visible { get; set; }

		public int OrderToShow { get; set; }

	}
}
