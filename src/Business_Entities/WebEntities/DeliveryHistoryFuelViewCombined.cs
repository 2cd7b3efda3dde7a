/*
 * Defines the shapes of a fuel delivery history view. FuelDeliveryTransaction holds single
 * deliveries, FuelDeliveryHistory holds per-fuel yearly totals, and DeliveryHistoryViewCombined
 * carries a list of each together.
 */
using System;
using System.Collections.Generic;

namespace phoneApp.Business_Entities.WebEntities
{
    public class FuelDeliveryTransaction
    {
        /// <summary>
        /// The date appears twice, as the DateTime TransDate and as the string TransactionDate,
        /// which are separate properties set independently.
        /// </summary>
        public DateTime TransDate { get; set; }
        public string TransactionDate { get; set; }
        public int TransactionNumber { get; set; }
        public decimal Quantity { get; set; }
        public string Description { get; set; }
        public decimal ActualKFactor { get; set; }
        /// <summary>
        /// ElapsedDDays and ElapsedDays are two separate integer fields.
        /// </summary>
        public int ElapsedDDays { get; set; }
        public int ElapsedDays { get; set; }
        public decimal GalsPerDay { get; set; }
        public decimal PercentFull { get; set; }
        public bool RunOut { get; set; }
        public decimal Price { get; set; }
        public decimal YTDGal { get; set; }
        public decimal LYYTDGal { get; set; }
        public decimal LY2YTDGal { get; set; }
        public decimal LY3YTDGal { get; set; }
        public decimal LY4YTDGal { get; set; }

    }

    public class FuelDeliveryHistory
    {
        public int FIDCustomerFuel { get; set; }
        public int PIDCustomerBilling { get; set; }
        public string FuelName { get; set; }
        /// <summary>
        /// Five gallon totals and five dollar totals, one per year-prefixed field. Nothing here
        /// derives them from the transaction list.
        /// </summary>
        public decimal YTDGal { get; set; }
        public decimal LYYTDGal { get; set; }
        public decimal LY2YTDGal { get; set; }
        public decimal LY3YTDGal { get; set; }
        public decimal LY4YTDGal { get; set; }
        public decimal YTDFuelDollars { get; set; }
        public decimal LYYTDFuelDollars { get; set; }
        public decimal LY2YTDFuelDollars { get; set; }
        public decimal LY3YTDFuelDollars { get; set; }
        public decimal LY4YTDFuelDollars { get; set; }
    }

    public class DeliveryHistoryViewCombined
    {
        /// <summary>
        /// Transactions carry no fuel id, so this class does not link a transaction to an entry in
        /// fuelHistory, and both lists are null until assigned.
        /// </summary>
        public List<FuelDeliveryTransaction> fuelTransactions { get; set; }
        public List<FuelDeliveryHistory> fuelHistory { get; set; }
    }
}
