/*
 * Loads a customer's saved cards and the card-company list and posts payments. It is bound to
 * either a payment or a billing-information view model through its two constructors, and each
 * constructor stores only its own view model, leaving the other null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using phoneApp.Services;
using phoneApp.ViewModels;
using System.Net.Http;
using phoneApp.Business_Entities;
using System.Linq;
using static phoneApp.Services.DatabaseService;
namespace phoneApp.Models
{
    public class PaymentModel : BaseModel
    {
        #region Fields
        PaymentViewModel _pvm;
        BillingInformationViewModel _bvm;
        /// <summary>
        /// Both lists stay null until the matching get method succeeds or the setter is used.
        /// </summary>
        List<CustCreditCardVaultEntity> _custCreditCardVault;
        List<CCCompaniesEntity> _creditCardCompanies;
        #endregion

        public PaymentModel(PaymentViewModel pvm)
        {
            _pvm = pvm;
        }

        public PaymentModel(BillingInformationViewModel bvm)
        {
            _bvm = bvm;
        }

        #region Properties
        public List<CustCreditCardVaultEntity> CustCreditCardVault
        {
            get
            {
                return _custCreditCardVault;
            }
            set
            {
                _custCreditCardVault = value;
            }
        }

        public List<CCCompaniesEntity> CreditCardCompanies
        {
            get
            {
                return _creditCardCompanies;
            }
            set
            {
                _creditCardCompanies = value;
            }
        }
        #endregion

        #region GetMethods
        /// <summary>
        /// Sends the billing id under the custbillingid key to CustCreditCardVault and, on success,
        /// replaces the stored card list with the reply.
        /// </summary>
        public async Task GetCustCreditCards(int custBillingID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // On a non-success status the stored list is left unchanged.
            parameters.Add("custbillingid", custBillingID.ToString());
            HttpResponseMessage response = await DatabaseService.Get("CustCreditCardVault", parameters);
            if (response.IsSuccessStatusCode)
            {
                _custCreditCardVault = (await ReadListAsync<CustCreditCardVaultEntity>(response)).ToList();
            }
        }

        /// <summary>
        /// On success, replaces the stored companies and gives _pvm their names in server order.
        /// Only the PaymentViewModel constructor sets _pvm, so after the billing constructor this
        /// write throws a NullReferenceException once a success reply arrives.
        /// </summary>
        public async Task GetCreditCardCompanies()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            HttpResponseMessage response = await DatabaseService.Get("CustCreditCardVault/CreditCardCompanies", parameters);
            if (response.IsSuccessStatusCode)
            {
                _creditCardCompanies = (await ReadListAsync<CCCompaniesEntity>(response)).ToList();
                List<string> ccCompaniesStringList = new List<string>();
                foreach(var cc in _creditCardCompanies)
                {
                    ccCompaniesStringList.Add(cc.Name);
                }
                _pvm.CCCompanies = ccCompaniesStringList;
            }
        }
        #endregion

        #region PostMethods
        /// <summary>
        /// Posts only the parameters, with no line items, to PhoneAppTools, and reads the reply as
        /// one PaymentEntity without a status check.
        /// </summary>
        public async Task<PaymentEntity> SendPayment(Dictionary<string, string> parameters)
        {
            HttpResponseMessage response = await DatabaseService.Post("PhoneAppTools", parameters);
            return await ReadSingleAsync<PaymentEntity>(response);
        }
        #endregion
    }
}
