/*
 * Holds one zone row with its code, color, delivery days and delivery limits; most numeric and
 * date members are nullable.
 */
using System;
namespace phoneApp.Business_Entities
{
	public class ZoneEntity
	{
		public int PIDZone { get; set; }

		public int? ZoneNumber { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public string Code { get; set; }

		public int? FIDzDdayArea { get; set; }

		public DateTime? DateAdded { get; set; }

		public DateTime? LastModified { get; set; }

		public bool Deleted { get; set; }

		/// <summary>
		/// TheTimestamp is a byte array that stays null until it is assigned.
		/// </summary>
		public byte[] TheTimestamp { get; set; }

		public string ZoneColor { get; set; }

		public int? ZoneType { get; set; }

		/// <summary>
		/// DeliveryDays is a single string, so any list of days it holds is not split here.
		/// </summary>
		public string DeliveryDays { get; set; }

		public int? MinimumDelivery { get; set; }

		public int? BusinessDaysToAdd { get; set; }
	}
}
