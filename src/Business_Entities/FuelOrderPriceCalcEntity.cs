/*
 * Holds the result of a fuel order price calculation: subtotal, per-gallon prices, tax, delivery
 * fee, minimum-quantity figures and text lines for display.
 */
using System;

namespace phoneApp.Business_Entities
{
    public class FuelOrderPriceCalcEntity
    {
        public decimal SubTotal { get; set; }
        public decimal PricePerGallon { get; set; }
        public decimal TaxTotal { get; set; }
        /// <summary>
        /// Nine display strings, Line1 with its _a, _b and _c parts plus Line2 through Line6, each
        /// set on its own.
        /// </summary>
        public string lblOrderOilInfoLine1 { get; set; }
        public string lblOrderOilInfoLine1_a { get; set; }
        public string lblOrderOilInfoLine1_b { get; set; }
        public string lblOrderOilInfoLine1_c { get; set; }
        public string lblOrderOilInfoLine2 { get; set; }
        public string lblOrderOilInfoLine3 { get; set; }
        public string lblOrderOilInfoLine4 { get; set; }
        public string lblOrderOilInfoLine5 { get; set; }
        public string lblOrderOilInfoLine6 { get; set; }
        public int tmpTicketsOut { get; set; }
        public bool onHold { get; set; }
        public decimal FullPricePerGallon { get; set; }
        public DateTime DeliveryDate { get; set; }
        public decimal TheDeliveryFee { get; set; }
        /// <summary>
        /// Here BelowMinFeeToCharge is an int and BelowMinQty a decimal, the reverse of
        /// DeliveryInventoryItemDetailsEntity, so copying values between the two needs explicit
        /// conversion.
        /// </summary>
        public int BelowMinFeeToCharge { get; set; }
        public decimal BelowMinQty { get; set; }
        public decimal TheMinimumGallons { get; set; }
    }
}
