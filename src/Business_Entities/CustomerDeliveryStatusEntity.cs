/*
 * Gathers what a screen shows for one customer fuel record, identified by custfuelID: delivery
 * dates, pricing and charges. It nests related detail objects, namely inventory item settings, a
 * zone, two charge lists and an optional tank monitor reading, whose type CustomerTankMonitor is
 * also defined here.
 */
using System;
using System.Collections.Generic;

namespace phoneApp.Business_Entities
{
    public class CustomerDeliveryStatusEntity
    {
        public int? locationnumber { get; set; }
        public int custfuelID { get; set; }
        public string CustomerName { get; set; }
        public string CustomerLocation { get; set; }
        public string fuelName { get; set; }
        public string ForecastType { get; set; }
        /// <summary>
        /// Dates, quantities and price are strings here, while PricingEndDate below is a nullable
        /// DateTime.
        /// </summary>
        public string lastdeliverydate { get; set; }
        public string lastdeliveryquantity { get; set; }
        public string nextdeliverydate { get; set; }
        public string specialpricingplan { get; set; }
        public string price { get; set; }
        public bool AllowautoInv { get; set; }
        public bool AllowautoCollectioncode { get; set; }
        public decimal? AmtRemaining { get; set; }
        public int? defaultQTY { get; set; }

        public DateTime? PricingEndDate { get; set; }
        public int? fidzpricingplan { get; set; }
        public decimal? planprice { get; set; }
        /// <summary>
        /// Neither list has an initializer, so both stay null until assigned and readers must check
        /// for null.
        /// </summary>
        public List<AdditionalFuelChargesEntity> AdditionalCharges { get; set; }
        public List<AdditionalFuelChargesEntity> FixedCharges { get; set; }
        public DeliveryInventoryItemDetailsEntity InvItemDetails { get; set; }

        public string ParseLocationString { get; set; }

        public ZoneEntity Zone { get; set; }

        public string PickerDisplay { get; set; }
        public bool isLoaded { get; set; }

        public string ExternalTankID { get; set; }

        public CustomerTankMonitor customerTankMonitor { get; set; }
    }

    public class CustomerTankMonitor
    {
        /// <summary>
        /// Non-nullable, unlike the three string readings below it, which may be null.
        /// </summary>
        public DateTime LastReadingDate { get; set; }
        public string TotalCapacity { get; set; }
        public string FillLevel { get; set; }
        public string FillPercentageFull { get; set; }
    }
}
