/*
 * Describes one item line with description, product code, quantity, unit cost, tax and line total,
 * each number nullable so it may be absent.
 */
namespace phoneApp.Business_Entities
{
    public class LineItemDetail
    {
        public string ItemDescription { get; set; }
        public string ProductCode { get; set; }
        public int? Quantity { get; set; }
        public decimal? UnitCost { get; set; }
        public decimal? TaxAmount { get; set; }
        public decimal? LineItemTotal { get; set; }

    }
}
