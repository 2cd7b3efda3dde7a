/*
 * Pairs a message with an upload file name for a service contract.
 */
namespace phoneApp.Business_Entities
{
    public class ServiceContractDetails
    {
        public string Message { get; set; }
        public string UploadFileName { get; set; }
    }
}
