/*
 * Holds the state of a fuel delivery order during payment and sends the related requests to the
 * server. Summary figures are stored twice: as display strings, with the money ones starting at
 * "$0.00", and as decimals such as RealTotal, RealTaxes and the promo totals. Nothing here keeps
 * the two in step. The get methods replace the stored card and card-company lists only on a
 * success status. GetCreditCardCompanies also pushes the company names into the view model in
 * _ovm, which must be assigned first. The remaining methods each make one DatabaseService call and
 * return the reply read as a single value.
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
using phoneApp.ListviewTemplates;
/// <summary>
/// How to return back the results.
/// 
/// Entity objects
/// -----------------------------
/// List<[[ENTITY OBJECT NAME]]> result = await ReadListAsync<[[ENTITY OBJECT NAME]]>(response);
///
/// A single result or object
/// -----------------------------
/// [[ENTITY OBJECT NAME]] singleResult = await ReadSingleAsync<[[ENTITY OBJECT NAME]]>(response);
/// 
/// </summary>
namespace phoneApp.Models
{
    public class OrderFuelPaymentModel : BaseModel
    {
        public string PromoName { get; set; }
        public int PromoType { get; set; }
        // Summary of delivery order
        private string _fuelType = "";
        /// <summary>
        /// These summary fields start as empty strings, so a getter returns "" rather than null
        /// until a value is set.
        /// </summary>
        private string _pricePerGallon = "";
        private string _gallonsToDeliver = "";
        private string _amountOfSale = "";
        /// <summary>
        /// The charge and total fields start as the text "$0.00" instead of empty, so a formatted
        /// zero shows until a real amount is assigned. They hold text only and take part in no
        /// arithmetic in this class.
        /// </summary>
        private string _deliveryCharge = "$0.00";
        private string _applicableTaxesAndFees = "$0.00";
        private string _additionalCharges = "$0.00";
        private string _total = "$0.00";
        /// <summary>
        /// Backed by a list created with the field, so it is never null unless null is assigned.
        /// SendPayment does not read it and takes its line items as a separate argument.
        /// </summary>
        public List<LineItemDetail> LineItemDetails { get {
                return _lineItemDetails;
            }
            set {
                _lineItemDetails = value;
            } }
        /// <summary>
        /// Decimal counterpart of the Total text. Setting one does not update the other, so callers
        /// must keep both in step.
        /// </summary>
        public decimal RealTotal
        {
            get
            {
                return _realTotal;
            }
            set
            {
                _realTotal = value;
            }
        }
        /// <summary>
        /// Decimal taxes kept beside the ApplicableTaxesAndFees text, with no link between them,
        /// just as with RealTotal.
        /// </summary>
        public decimal RealTaxes
        {
            get
            {
                return _realTaxes;
            }
            set
            {
                _realTaxes = value;
            }
        }

        // Location Information
        private string _nameLocation = "";
        private string _addressLocation = "";
        private string _locationLocation = "";
        /// <summary>
        /// _promosSend defaults to empty and _promosList to an empty list, so both read as non-null
        /// before any promo is set.
        /// </summary>
        private string _promosSend = "";
        private List<string> _promosList = new List<string>();
        /// <summary>
        /// Starts at 0 rather than null, so HasValue is true until null is assigned explicitly.
        /// </summary>
        private int? _promoInvId = 0;
        private List<LineItemDetail> _lineItemDetails = new List<LineItemDetail>();
        /// <summary>
        /// The promo, initial, full and coupon totals start at 0m. None is computed in this class;
        /// they only carry values set by callers.
        /// </summary>
        private decimal _totalPromo;
        private decimal _totalPromoPer;
        private decimal _totalInitial;
        private string _phoneNumber;
        private string _howFullIsTank;
        private string _note;
        private decimal _totalFull;
        private decimal _couponTotal;
        /// <summary>
        /// Left at DateTime.MinValue until assigned, since neither an initializer nor the
        /// constructor sets it.
        /// </summary>
        private DateTime _dateScheduled;
        /// <summary>
        /// No initializer, so AdditionalChargeList reads null until a list is assigned.
        /// </summary>
        private List<AdditionalChargeItemTemplate> _additionalChargeList;
        private int _fidCustFuel;
        private int _usableSize;
        private CustomerCouponEntity _coupon;
        /// <summary>
        /// Public and not set by the constructor. GetCreditCardCompanies writes into it, so it must
        /// be assigned before that call or the write throws a NullReferenceException.
        /// </summary>
        public OrderFuelPaymentViewModel _ovm;
        
        /// <summary>
        /// Null until GetCustCreditCards gets a success status or the property setter is used. The
        /// company list below behaves the same way through GetCreditCardCompanies.
        /// </summary>
        private List<CustCreditCardVaultEntity> _custCreditCardVault;
        private List<CCCompaniesEntity> _creditCardCompanies;
        private decimal _realTaxes;
        private decimal _realTotal;

        #region Properties
        /// <summary>
        /// Leaves every field at its initializer or default value, including a null _ovm.
        /// </summary>
        public OrderFuelPaymentModel()
        {
        }
        public CustomerCouponEntity Coupon
        {
            get
            {
                return _coupon;
            }
            set
            {
                _coupon = value;
            }
        }

        public List<string> PromosList
        {
            get
            {
                return _promosList;
            }
            set
            {
                _promosList = value;
            }
        }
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

        public string FuelType
        {
            get
            {
                return _fuelType;
            }
            set
            {
                _fuelType = value;
            }
        }

        public string PricePerGallon
        {
            get
            {
                return _pricePerGallon;
            }
            set
            {
                _pricePerGallon = value;
            }
        }

        public string GallonsToDeliver
        {
            get
            {
                return _gallonsToDeliver;
            }
            set
            {
                _gallonsToDeliver = value;
            }
        }

        public string AmountOfSale
        {
            get
            {
                return _amountOfSale;
            }
            set
            {
                _amountOfSale = value;
            }
        }

        public string DeliveryCharge
        {
            get
            {
                return _deliveryCharge;
            }
            set
            {
                _deliveryCharge = value;
            }
        }

        public string ApplicableTaxesAndFees
        {
            get
            {
                return _applicableTaxesAndFees;
            }
            set
            {
                _applicableTaxesAndFees = value;
            }
        }

        public string AdditionalCharges
        {
            get
            {
                return _additionalCharges;
            }
            set
            {
                _additionalCharges = value;
            }
        }

        public string Total
        {
            get
            {
                return _total;
            }
            set
            {
                _total = value;
            }
        }

        public string NameLocation
        {
            get
            {
                return _nameLocation;
            }
            set
            {
                _nameLocation = value;
            }
        }

        public string AddressLocation
        {
            get
            {
                return _addressLocation;
            }
            set
            {
                _addressLocation = value;
            }
        }

        public string LocationLocation
        {
            get
            {
                return _locationLocation;
            }
            set
            {
                _locationLocation = value;
            }
        }

        public int? PromoInvId
        {
            get
            {
                return _promoInvId;
            }
            set
            {
                _promoInvId = value;
            }
        }

        public DateTime DateScheduled
        {
            get
            {
                return _dateScheduled;
            }
            set
            {
                _dateScheduled = value;
            }
        }

        public string PromosSend
        {
            get
            {
                return _promosSend;
            }
            set
            {
                _promosSend = value;
            }
        }

        public decimal CouponTotal
        {
            get
            {
                return _couponTotal;
            }
            set
            {
                _couponTotal = value;
            }
        }
        public decimal TotalFull
        {
            get
            {
                return _totalFull;
            }
            set
            {
                _totalFull = value;
            }
        }
        public List<AdditionalChargeItemTemplate> AdditionalChargeList
        {
            get
            {
                return _additionalChargeList;
            }
            set
            {
                _additionalChargeList = value;
            }
        }

        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                _note = value;
            }
        }

        public string HowFullIsTank
        {
            get
            {
                return _howFullIsTank;
            }
            set
            {
                _howFullIsTank = value;
            }
        }

        public int FIDCustFuel
        {
            get
            {
                return _fidCustFuel;
            }
            set
            {
                _fidCustFuel = value;
            }
        }

        public string PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }
            set
            {
                _phoneNumber = value;
            }
        }

        public int UsableSize
        {
            get
            {
                return _usableSize;
            }
            set
            {
                _usableSize = value;
            }
        }

        public decimal TotalPromo
        {
            get
            {
                return _totalPromo;
            }
            set
            {
                _totalPromo = value;
            }
        }

        public decimal TotalPromoPer
        {
            get
            {
                return _totalPromoPer;
            }
            set
            {
                _totalPromoPer = value;
            }
        }

        public decimal TotalInitial
        {
            get
            {
                return _totalInitial;
            }
            set
            {
                _totalInitial = value;
            }
        }
        public string BelowMinFeeDescription { set; get; }
        public int BelowMinFeeID { set; get; }
        #endregion

        #region GetMethods
        /// <summary>
        /// Loads saved cards for the given billing account, sent under the custbillingid key. On a
        /// non-success status the stored list is left unchanged and no error is raised.
        /// </summary>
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

        /// <summary>
        /// Fetches card companies from the CreditCardCompanies path with an empty parameter set. On
        /// success only, it replaces the stored list and hands the view model just their Name
        /// values in server order. On any other status nothing changes.
        /// </summary>
        public async Task GetCreditCardCompanies()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            HttpResponseMessage response = await DatabaseService.Get("CustCreditCardVault/CreditCardCompanies", parameters);
            if (response.IsSuccessStatusCode)
            {
                _creditCardCompanies = (await ReadListAsync<CCCompaniesEntity>(response)).ToList();
                // A fresh list is built on each call, so the view model's CCCompanies is replaced
                // rather than appended to.
                List<string> ccCompaniesStringList = new List<string>();
                foreach (var cc in _creditCardCompanies)
                {
                    ccCompaniesStringList.Add(cc.Name);
                }
                _ovm.CCCompanies = ccCompaniesStringList;
            }
        }
        #endregion

        #region PostMethods
        /// <summary>
        /// Posts the caller's parameters together with the line items to PhoneAppTools and reads
        /// the reply as one PaymentEntity. No status check is made here, so an error reply goes
        /// straight to ReadSingleAsync.
        /// </summary>
        public async Task<PaymentEntity> SendPayment(Dictionary<string, string> parameters, List<LineItemDetail> lineItemDetails)
        {
            HttpResponseMessage response = await DatabaseService.Post("PhoneAppTools", parameters, lineItemDetails);
            return await ReadSingleAsync<PaymentEntity>(response);
        }

        /// <summary>
        /// Posts the order entity to FuelOrder and returns the reply body read as an int.
        /// </summary>
        public async Task<int> CreateFuelOrder(FuelOrderEntity fo)
        {
            HttpResponseMessage response = await DatabaseService.Post("FuelOrder", fo);
            return (await ReadSingleAsync<int>(response));
        }

        /// <summary>
        /// Same pattern as CreateFuelOrder, posting a detail entity to FuelOrderDetail instead.
        /// </summary>
        public async Task<int> CreateFuelOrderDetail(FuelOrderDetailEntity foD)
        {
            HttpResponseMessage response = await DatabaseService.Post("FuelOrderDetail", foD);
            return (await ReadSingleAsync<int>(response));
        }

        /// <summary>
        /// Issues a Get, not a Post, to PhoneAppTools with the caller's parameters and returns the
        /// reply read as a string.
        /// </summary>
        public async Task<string> SendFuelOrderEmail(Dictionary<string, string> parameters)
        {
            HttpResponseMessage response = await DatabaseService.Get("PhoneAppTools", parameters);

            return (await ReadSingleAsync<string>(response));
        }

        /// <summary>
        /// Puts the billing id and new balance to CustBilling and returns the reply read as a bool.
        /// For billingID 42 and newBalance 7m the pair sent is id "42" and newBalance "7". Decimal
        /// keeps its scale, so 7.00m gives "7.00".
        /// </summary>
        public async Task<bool> UpdateBilling(decimal newBalance, int billingID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("id", billingID.ToString());
            // Sent with a decimal point whatever the device's culture, so 12.50 is "12.50".
            parameters.Add("newBalance", newBalance.ToString(System.Globalization.CultureInfo.InvariantCulture));
            HttpResponseMessage response = await DatabaseService.Put("CustBilling", parameters);
            bool success = await ReadSingleAsync<bool>(response);

            return success;
        }
        /// <summary>
        /// Puts a single couponID to FuelOrder and returns the reply read as a bool.
        /// </summary>
        public async Task<bool> UpdateCoupon(int couponID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("couponID", couponID.ToString());
            HttpResponseMessage response = await DatabaseService.Put("FuelOrder", parameters);
            bool success = await ReadSingleAsync<bool>(response);

            return success;
        }

        /// <summary>
        /// Uses the same FuelOrder Put as UpdateCoupon, so the parameter key (promos instead of
        /// couponID) is the only thing that tells the two requests apart. The promos string is sent
        /// exactly as given.
        /// </summary>
        public async Task<bool> UpdatePromos(string promos)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("promos", promos);
            HttpResponseMessage response = await DatabaseService.Put("FuelOrder", parameters);
            bool success = await ReadSingleAsync<bool>(response);

            return success;
        }
        #endregion
    }
}
