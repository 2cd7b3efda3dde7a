/*
 * Plain data for one additional-charge row in a list view: name, amount, tax and total as text,
 * the charge entity, a CanMove flag and a row color.
 */
using phoneApp.Business_Entities;
using Xamarin.Forms;

namespace phoneApp.ListviewTemplates
{
    public class AdditionalChargeItemTemplate
    {
        public string Name { get; set; }
        public string Amount { get; set; }
        public string Tax { get; set; }
        public string Total { get; set; }
        public AdditionalFuelChargesEntity charges { get; set; }
        public bool CanMove { get; set; }

        public Color BackgroundColor { get; set; }
    }
}
