/*
 * Holds one scheduled slot of a work order, linking the order, customer billing account, location
 * and employee by id. It also carries start and end times, status codes, and the employee and
 * location as text.
 */
using System;

namespace phoneApp.Business_Entities
{
    public class ViewExWorkOrderEntity
    {
        public int PIDWorkOrderSchedule { get; set; }
        public int FIDWorkOrder { get; set; }
        public int OrderNumber { get; set; }
        public int FIDCustomerBilling { get; set; }
        public int FIDCustomerLocation { get; set; }
        public int FIDEmployee { get; set; }
        /// <summary>
        /// Every DateTime field is non-nullable, so an unset one reads as DateTime.MinValue, and
        /// nothing checks that the end follows the start.
        /// </summary>
        public System.DateTime ScheduleStartDateTime { get; set; }
        public System.DateTime ScheduleEndDateTime { get; set; }
        public string TimeNote { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int FIDzWorkOrderPriority { get; set; }
        public int FIDzWorkOrderStatus { get; set; }
        public int FIDzWorkOrderNotificationStatus { get; set; }
        public System.DateTime NotificationDate { get; set; }
        public System.DateTime DateAdded { get; set; }
        public System.DateTime LastModified { get; set; }      
        public string Employee { get; set; }
        public string LocationNumber { get; set; }

    }
}
