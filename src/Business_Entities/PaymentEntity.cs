/*
 * Holds a payment attempt's outcome as strings, including status, error details, and a fee amount
 * and fee flag that are both kept as text.
 */
namespace phoneApp.Business_Entities
{
    public class PaymentEntity
    {
        public string TransactionNum { get; set; }
        public string Status { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorReason { get; set; }
        public string feeAmount { get; set; }
        public string feeRequired { get; set; }

    }
}
