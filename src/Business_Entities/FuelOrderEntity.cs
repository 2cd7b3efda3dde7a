/*
 * Carries one fuel order for a customer fuel record, FIDCustFuel, with its quantity, price, notes,
 * dates and total. FromMobileApp marks where the order came from.
 */
using System;

namespace phoneApp.Business_Entities
{
    public class FuelOrderEntity
    {
        public int FIDUser { get; set; }
        public int FIDCustFuel { get; set; }
        public string CustomerNumber { get; set; }
        /// <summary>
        /// Gallons is a string while FuelPrice and TheTotal are decimals, so this class does not
        /// compute TheTotal from them.
        /// </summary>
        public string Gallons { get; set; }
        public string FuelName { get; set; }
        public decimal FuelPrice { get; set; }
        public string OrderNote { get; set; }
        public string CustomerPhoneNumber { get; set; }
        public DateTime DateAdded { get; set; }
        public string HowFullIsTank { get; set; }
        public string AdditionalChargeDesc { get; set; }
        public bool FromMobileApp { get; set; }
        public DateTime DateScheduled { get; set; }
        public decimal TheTotal { get; set; }
        public int? FIDzFuelOrderPromotionalCode { get; set; }


    }
}
