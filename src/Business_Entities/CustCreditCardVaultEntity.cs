/*
 * Describes one saved payment method of a customer billing account, linked by FIDCustomerBilling.
 * Card fields such as LastFour sit beside bank fields such as RoutingNumber and BankName in the
 * same shape.
 */
using System;

namespace phoneApp.Business_Entities
{
    public class CustCreditCardVaultEntity
    {
        public int PIDCustomerCreditCard { get; set; }
        public int FIDCustomerBilling { get; set; }
        public int FIDInventoryItem { get; set; }
        public string InventoryItemName { get; set; }
        public string LastFour { get; set; }
        /// <summary>
        /// Non-nullable, so an unset ExpirationDate or VaultLastUpdated reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string StreetNumber { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string RoutingNumber { get; set; }
        public string BankName { get; set; }
        public int FIDzBankAccountType { get; set; }
        public string VaultID { get; set; }
        public DateTime VaultLastUpdated { get; set; }    
        public int OrderToShow { get; set; }
        public bool IsDebit { get; set; }
        public bool Deleted { get; set; }
    }
}
