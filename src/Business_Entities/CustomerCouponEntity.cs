/*
 * Stores one customer coupon; its nullable members can be left unset, so readers must check
 * HasValue before using them.
 */
using System;
namespace phoneApp.Business_Entities
{
	public class CustomerCouponEntity
	{
		public int PIDCustomerCoupon { get; set; }

		public int FIDCustomerBilling { get; set; }

		public int FIDzCouponType { get; set; }

		public int FIDzCouponStatus { get; set; }

		public int? CouponNumber { get; set; }

		public DateTime? ExpirationDate { get; set; }

		public DateTime? RedemptionDate { get; set; }

		public int? FIDCustomerTransaction_RedemptionID { get; set; }

		public string Description { get; set; }

		public string Message { get; set; }

		public decimal Amount { get; set; }

		/// <summary>
		/// applyFlag is a nullable bool, so it has three states: true, false, or null when never
		/// set.
		/// </summary>
		public bool? applyFlag { get; set; }

	}
}
