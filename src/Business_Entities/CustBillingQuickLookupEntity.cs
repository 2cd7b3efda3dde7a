/*
 * Holds one customer billing account's summary as plain auto-properties with no logic, so every
 * value is whatever its producer assigned. LoginInformationEntity carries a list of these in
 * CustBillingQuickLookupResult. Unset value-type fields read as 0 or false, and the nullable
 * DateTime and int fields read as null.
 */
using System;

namespace phoneApp.Business_Entities
{
    public class CustBillingQuickLookupEntity
    {


        
        public int PIDCustBilling { get; set; }
        public string CustNum { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string StreetNumber { get; set; }
        public string Street { get; set; }
        public string StreetLine2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Phone1 { get; set; }
        public string Phone1Type { get; set; }
        public string Phone1Ext { get; set; }
        public string Phone2 { get; set; }
        public string Phone2Type { get; set; }
        public string Phone2Ext { get; set; }
        public string Phone3 { get; set; }
        public string Phone3Type { get; set; }
        public string Phone3Ext { get; set; }
        /// <summary>
        /// Balance and the five Balance-suffixed amounts are independent decimals. Nothing here
        /// keeps Balance equal to their sum, so a producer must set each one.
        /// </summary>
        public decimal Balance { get; set; }
        public decimal Balance0 { get; set; }
        public decimal Balance30 { get; set; }
        public decimal Balance60 { get; set; }
        public decimal Balance90 { get; set; }
        public decimal Balance120 { get; set; }
        public decimal CreditLimit { get; set; }
        /// <summary>
        /// Nullable, so an account with no recorded payment can hold null here while
        /// LastPaymentAmount still reads 0.
        /// </summary>
        public DateTime? LastPaymentDate { get; set; }
        public decimal LastPaymentAmount { get; set; }
        public string EmailAddress { get; set; }
        public DateTime? CustomerSince { get; set; }
        public string CollectionCode { get; set; }
        public decimal BudgetAmtDue { get; set; }
        public int FIDCompany { get; set; }
        public int FIDzStatementFormat { get; set; }
        public int FIDzInvoiceFormat { get; set; }
        /// <summary>
        /// A string kept beside the nullable CustomerSince date. The two are set separately and
        /// nothing keeps them in step.
        /// </summary>
        public string CustSince { get; set; }
        public string CustYear { get; set; }
        /// <summary>
        /// These counts and LastTuneUpdate are strings, so arithmetic on them needs parsing first,
        /// and an unset one is null rather than 0.
        /// </summary>
        public string LoyaltyPoints { get; set; }
        public string NumOfFuelRec { get; set; }
        public string NumofFuelAutos { get; set; }
        public string NumOfFuelPlans { get; set; }
        public string NumOfServiceRecord { get; set; }
        public string NumOfContracts { get; set; }
        public string LastTuneUpdate { get; set; }
        public int FIDLoginUser { get; set; }
        public bool IsBudget { get; set; }
        /// <summary>
        /// TotalDue, BudgetDue and NonBudgetBalanceDue are each stored, not computed from one
        /// another.
        /// </summary>
        public decimal TotalDue { get; set; }
        public decimal BudgetDue { get; set; }
        public decimal NonBudgetBalanceDue { get; set; }
        /// <summary>
        /// These four FIDz fields are nullable, unlike FIDzStatementFormat and FIDzInvoiceFormat
        /// above, so null can mark them unset.
        /// </summary>
        public int? FIDzAuthorizationRequired_Fuel { get; set; }
        public int? FIDzAuthorizationRequired_Service { get; set; }
        public int? FIDzAcceptedPaymentMethod { get; set; }
        public int? FIDzCreditRule { get; set; }
        public bool AllowUserToRequestAutomaticDelivery { get; set; }
        public bool AllowUserToSignUpForPlans { get; set; }
        public decimal DiscountedTotal { get; set; }
        public decimal Discount { get; set; }
        public bool IsCreditHoldFuel { get; set; }
    }
}
