/*
 * Loads a billing account's stored credit cards and the list of card companies into fields, and
 * sends save and delete requests for card data. GetCreditCardCompanies also passes the company
 * names to the view model given at construction, so that view model must be non-null before the
 * method runs. Each loader replaces its list only on a success status. On failure the previous
 * list, which starts as null, stays in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using phoneApp.Business_Entities;
using phoneApp.Services;
using phoneApp.ViewModels;

namespace phoneApp.Models
{
    public class BillingInformationModel : BaseModel
    {
        private BillingInformationViewModel _bvm;
        private List<CustCreditCardVaultEntity> _custCreditCardVault;
        private List<CCCompaniesEntity> _creditCardCompanies;

        public BillingInformationModel(BillingInformationViewModel bvm)
        {
            _bvm = bvm;
        }

        public List<CustCreditCardVaultEntity> CustCreditCardVault
        {
            get { return _custCreditCardVault; }
            set { _custCreditCardVault = value; }
        }

        public List<CCCompaniesEntity> CreditCardCompanies
        {
            get { return _creditCardCompanies; }
            set { _creditCardCompanies = value; }
        }

        public async Task GetCustCreditCards(int custBillingID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("custbillingid", custBillingID.ToString());
            HttpResponseMessage response = await DatabaseService.Get("CustCreditCardVault", parameters);
            if (response.IsSuccessStatusCode)
            {
                _custCreditCardVault = (await ReadListAsync<CustCreditCardVaultEntity>(response)).ToList();
            }
        }

        public async Task GetCreditCardCompanies()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            HttpResponseMessage response = await DatabaseService.Get("CustCreditCardVault/CreditCardCompanies", parameters);
            if (response.IsSuccessStatusCode)
            {
                _creditCardCompanies = (await ReadListAsync<CCCompaniesEntity>(response)).ToList();
                List<string> CCCompanies = new List<string>();
                foreach (CCCompaniesEntity cc in _creditCardCompanies)
                {
                    // Names are added in the order the companies arrived, so index i in
                    // CCCompanies lines up with index i in CreditCardCompanies.
                    CCCompanies.Add(cc.Name);
                }
                _bvm.CCCompanies = CCCompanies;
            }
        }

        public async Task<string> Save(Dictionary<string, string> parameters)
        {
            HttpResponseMessage response;

            // The parameter count picks the verb. With 21 or more entries the request goes as a
            // POST, and with 20 or fewer as a PUT. Both go to the same route with the values in
            // the query string.
            if (parameters.Count > 20)
            {
                response = await DatabaseService.Post("PhoneAppTools", parameters);
            }
            else
            {
                 response = await DatabaseService.Put("PhoneAppTools", parameters);

            }
            // The JSON reply is read back as a string whichever verb was used.
            return await ReadSingleAsync<string>(response);
        }

        public async Task<string> Delete(Dictionary<string, string> parameters)
        {
            // Sends the caller's parameters as a PUT query string to the same route that Save
            // uses.
            HttpResponseMessage response = await DatabaseService.Put("PhoneAppTools", parameters);
            return await ReadSingleAsync<string>(response);
        }
    }
}
