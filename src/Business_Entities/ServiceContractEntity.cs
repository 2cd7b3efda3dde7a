/*
 * Describes one service contract with its name, price amounts, labor coverage and sort order. It
 * also holds a list of ServiceContractDetails entries, which stays null until assigned.
 */
using System.Collections.Generic;

namespace phoneApp.Business_Entities
{
    public class ServiceContractEntity
    {
        public int PIDServiceContract { get; set; }
        public string Name { get; set; }
        public bool Deleted { get; set; }
        public bool? ShowToCustomersInIgniteWeb { get; set; }
        public string Description { get; set; }
        public int? FIDInventoryItem { get; set; }
        public int? FIDzCustomerEquipmentType { get; set; }
        public decimal? Amount { get; set; }
        public decimal? TaxableAmount { get; set; }
        public bool? IsLaborCovered { get; set; }
        /// <summary>
        /// Labor coverage is held three ways: percent and free hours as double, and amount as
        /// decimal, each nullable. Nothing here says which applies when several are set.
        /// </summary>
        public double? LaborPercentCovered { get; set; }
        public decimal? LaborAmountCovered { get; set; }
        public double? FreeLaborHours { get; set; }
        public bool? AreFreeHoursPerVisit { get; set; }
        public int? SortOrder { get; set; }
        public string Message { get; set; }


        public List<ServiceContractDetails> serviceContractDetails { get; set; }

    }
}
