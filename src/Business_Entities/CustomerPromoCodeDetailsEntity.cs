/*
 * Holds one promo code's details; every value-type property is nullable, so any of them may be
 * absent and starts as null.
 */
using System;
namespace phoneApp.Business_Entities
{
	public class CustomerPromoCodeDetailsEntity
	{
		public int? ProductType { get; set; }

		public int? promoID { get; set; }

		public string promoCode { get; set; }

		public string promoName { get; set; }

		public int? promoType { get; set; }

		public int? promoInvId { get; set; }

		public decimal? promoAmt { get; set; }

		public DateTime? promoStartDate { get; set; }

		public DateTime? promoEndDate { get; set; }

		/// <summary>
		/// promoMinQte is double? while promoAmt is decimal?, so comparing or combining them needs
		/// an explicit conversion.
		/// </summary>
		public double? promoMinQte { get; set; }

		public string whereClause { get; set; }

		public int? orderToShow { get; set; }

		public bool? Active { get; set; }

		public bool? promoCriteriaDeleted { get; set; }

		public string promoInventoryType { get; set; }

	}
}
