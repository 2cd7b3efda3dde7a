/*
 * Stores the BillingViewModel given at construction in a private field and does nothing else.
 */
using phoneApp.Services;
using phoneApp.ViewModels;

namespace phoneApp.Models
{
    public class BillingModel : BaseModel
    {
        BillingViewModel _bvm;

        public BillingModel(BillingViewModel bvm)
        {
            _bvm = bvm;
        }
    }
}
