/*
 * Holds the delivery ordering settings of one inventory item: quantity limits, default order type,
 * fees for orders below a minimum, and tank size figures. CustomerDeliveryStatusEntity carries one
 * of these in InvItemDetails.
 */
using System;

namespace phoneApp.Business_Entities
{
    public class DeliveryInventoryItemDetailsEntity
    {
        public int PIDInvItemDetail { get; set; }
        public int? FIDInventoryItem { get; set; }
        public bool? AllowToOrderOnline { get; set; }
        /// <summary>
        /// MinQuantity, MaxQuantity and DefaultQuantity are nullable, and nothing here checks that
        /// the default lies between the other two.
        /// </summary>
        public int? MinQuantity { get; set; }
        public int? MaxQuantity { get; set; }
        public int? DefaultQuantity { get; set; }
        public string UnitOfMeasure { get; set; }
        public DateTime? LastModified { get; set; }
        public DateTime? DateAdded { get; set; }
        public bool Deleted { get; set; }
        public int? DefaultOrderType { get; set; }
        public int? FuelOrdersAllowed { get; set; }
        /// <summary>
        /// This nullable property and the non-nullable AllowUserToRequestAutomaticDelivery further
        /// down differ only in the case of one letter and are separate values.
        /// </summary>
        public bool? AllowUsertoRequestAutomaticDelivery { get; set; }
        public bool? NewCustomerScreenToOrderOnline { get; set; }
        public int? FIDzCashDiscountTypeWhenAddingNewCustomer { get; set; }
        public bool? DisplayTankSizeAsPercentage { get; set; }
        public int PIDInventoryItem { get; set; }
        public bool AllowUserToRequestAutomaticDelivery { get; set; }
        public int UsableSize { get; set; }
        public int BelowMinQty { get; set; }
        public int BelowMinFeeToChargeID { get; set; }
        public decimal BelowMinFeeToCharge { get; set; }
        public decimal TheDeliveryFee { get; set; }
        public int TankMonitorImage { get; set; }
        public int TankSize { get; set; }
        public string BelowMinFeeDescription { get; set; }
    }
}
