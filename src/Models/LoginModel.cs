/*
 * Signs a user in and holds session data that other models read afterwards: the customer list and
 * its selected Index, system settings, settings from Ignite, system messages and version info.
 * TryLogin fills most of this from one PhoneAppTools request. The other Get methods refresh single
 * pieces from their own endpoints. HasSystemSetting, GetSystemMessage and CheckForPush only scan
 * what is already loaded, so they depend on an earlier login or refresh. GetAppStoreVersion reads
 * a version string from the store lookup response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using phoneApp.Business_Entities;
using phoneApp.Services;
using phoneApp.ViewModels;
using Newtonsoft.Json;

namespace phoneApp.Models
{
    public class LoginModel : BaseModel
    {

        private string _userName = "";
        public LoginViewModel _li;
        private List<LoginUserEntity> _loginUserList;
        private List<CustBillingQuickLookupEntity> _custBillingQuickLookupList;
        /// <summary>
        /// Index selects the active entry in CustBillingQuickLookupList. OrderFuelModel and
        /// DeliveryStatusModel read CustNum from that entry.
        /// </summary>
        private int _index;
        public List<SystemSettingFromIgniteEntity> SystemSettingFromIgnite { get; set; }
        public List<SystemSettingEntity> SystemSettings { get; set; }
        public SystemMessageEntity PaymentPolicy { get; set; }
        public List<SystemMessageEntity> SystemMessages { get; set; }
        public DateTime LoginTime { get; set; }

        public PhoneAppVersionInfoEntity PhoneAppVersionInfo { get; set; }

        public LoginModel(LoginViewModel li)
        {
            _li = li;
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public List<CustBillingQuickLookupEntity> CustBillingQuickLookupList
        {
            get { return _custBillingQuickLookupList; }
            set { _custBillingQuickLookupList = value; }
        }

        public List<LoginUserEntity> LoginUserList
        {
            get { return _loginUserList; }
            set { _loginUserList = value; }
        }


        /// <summary>
        /// A single request returns the whole login bundle. A null reply returns false, and no
        /// state is changed in that case.
        /// </summary>
        public async Task<bool> TryLogin(string userName, string password)
        {
            var parameters = new Dictionary<string, string>
            {
                {"username", userName},
                {"password", password},
            };
            var response = await DatabaseService.Get("PhoneAppTools", parameters);
            var loginInfo = await ReadSingleAsync<LoginInformationEntity>(response);

            if (loginInfo == null)
            {
                return false;
            }

            // UserName and all five lists are overwritten before the customer list is checked. So
            // a reply without a customer list still replaces the stored settings and messages,
            // even though it returns false.
            UserName = userName;
            
            CustBillingQuickLookupList = loginInfo.CustBillingQuickLookupResult;
            SystemMessages = loginInfo.SystemMessageResult;
            SystemSettings = loginInfo.SystemSettingResult;
            SystemSettingFromIgnite = loginInfo.SystemSettingFromIgniteResult;
            LoginUserList = loginInfo.LoginUserResult;

            if (CustBillingQuickLookupList == null)
            {
                return false;
            }

            return true;

        }



        /// <summary>
        /// The loginID sent in the request is taken from the view model's UsernameText.
        /// </summary>
        private async Task<List<LoginUserEntity>> GetLoginUserList(string userName)
        {
            var parameters = new Dictionary<string, string> 
            { 
                { "loginID", _li.UsernameText}
            };
            HttpResponseMessage response = await DatabaseService.Get("LoginUser", parameters);
            var loginList = await ReadListAsync<LoginUserEntity>(response);
            return loginList.ToList();
        }

        /// <summary>
        /// Posts the login user's id to LoginUser and returns the server's boolean answer.
        /// </summary>
        public async Task<bool> InsertIntoLoginTable(int FIDLoginUser)
        {
            var parameters = new Dictionary<string, string> { { "FIDLoginUser", FIDLoginUser.ToString() } };
            HttpResponseMessage response = await DatabaseService.Post("LoginUser", parameters);
            bool isValid = await ReadSingleAsync<bool>(response);
            return isValid;
        }

        public async Task GetPhoneAppVersionInfo(int id)
        {
            var parameters = new Dictionary<string, string> { { "ID", id.ToString() } };
            HttpResponseMessage response = await DatabaseService.Get("PhoneAppVersionInfo", parameters);
            PhoneAppVersionInfo = await ReadSingleAsync<PhoneAppVersionInfoEntity>(response);
        }

        /// <summary>
        /// Joins the users' customer numbers with commas. For example, numbers 100 and 200 give
        /// "100,200", and an empty user list sends "".
        /// </summary>
        private async Task<List<CustBillingQuickLookupEntity>> GetCustBillingQuickLookupList(
            List<LoginUserEntity> loginUserList)
        {
            var custNum = "";
            var count = 0;
            foreach (var user in loginUserList)
            {
                // count only marks the first item, so no leading comma is written.
                if (count > 0)
                    custNum += "," + user.CustomerNumber;
                else
                    custNum += user.CustomerNumber;

                count++;
            }

            var parameters = new Dictionary<string, string> { { "custNum", custNum } };
            HttpResponseMessage response = await DatabaseService.Get("CustBilling/CustBillingQuickLookup", parameters);
            var custList = (await ReadListAsync<CustBillingQuickLookupEntity>(response)).ToList();
            // Each returned entry gets the PIDLoginUser of the user whose CustomerNumber matches
            // it. If two users share a number, the later one in loginUserList wins.
            foreach (var user in loginUserList)
            {
                foreach (var c in custList)
                {
                    if (c.CustNum == user.CustomerNumber)
                    {
                        c.FIDLoginUser = user.PIDLoginUser;
                    }
                }
            }

            return custList;
        }

        /// <summary>
        /// Replaces SystemSettingFromIgnite with a fresh list, sending an empty parameter set.
        /// </summary>
        public async Task GetSystemSettingFromIgnite()
        {
            var parameters = new Dictionary<string, string> { };
            HttpResponseMessage response = await DatabaseService.Get("SystemSettingFromIgnite", parameters);
            SystemSettingFromIgnite = (await ReadListAsync<SystemSettingFromIgniteEntity>(response)).ToList();
        }

        public async Task GetSystemSettings()
        {
            var parameters = new Dictionary<string, string> { };
            HttpResponseMessage response = await DatabaseService.Get("SystemSetting", parameters);
            SystemSettings = (await ReadListAsync<SystemSettingEntity>(response)).ToList();
        }

        /// <summary>
        /// Scans for a matching PIDSystemSettings. SystemSettings must be loaded first, because
        /// foreach over a null list throws NullReferenceException.
        /// </summary>
        public bool HasSystemSetting(int PIDSystemSettings)
        {
            foreach (var s in SystemSettings)
            {
                if (s.PIDSystemSettings == PIDSystemSettings)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fetches one message by a fixed id and returns it without storing it in PaymentPolicy.
        /// </summary>
        public async Task<SystemMessageEntity> GetPaymentPolicy()
        {
            var parameters = new Dictionary<string, string> { { "id", "14"} };
            HttpResponseMessage response = await DatabaseService.Get("SystemMessage", parameters);
            return await ReadSingleAsync<SystemMessageEntity>(response);
        }

        public async Task GetSystemMessages()
        {
            var parameters = new Dictionary<string, string> { };
            HttpResponseMessage response = await DatabaseService.Get("SystemMessage", parameters);
            SystemMessages = (await ReadListAsync<SystemMessageEntity>(response)).ToList();
        }

        /// <summary>
        /// Returns the first message with the given id, or null if none matches. Like
        /// HasSystemSetting, it needs SystemMessages loaded first.
        /// </summary>
        public SystemMessageEntity GetSystemMessage(int PIDSystemMessage)
        {
            foreach (var s in SystemMessages)
            {
                if (s.PIDSystemMessage == PIDSystemMessage)
                {
                    return s;
                }
            }

            return null;
        }

        static HttpClient client = client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
        /// <summary>
        /// Reads the store lookup JSON. When resultCount parses above zero, the first entry of
        /// results is parsed and its "version" value is returned. Any other shape returns an empty
        /// string.
        /// </summary>
        public async Task<string> GetAppStoreVersion()
        {
            string appStoreAppVersion = "";            
            HttpResponseMessage response;
            response = await DatabaseService.GetAppleVersion();
            var rawResult = await response.Content.ReadAsStringAsync();
            var vals = (JsonConvert.DeserializeObject<Dictionary<string, object>>(rawResult));
            if (vals != null)
            {
                if ((vals.Count >= 1) && (vals["resultCount"] != null) &&
                    (Convert.ToInt32(vals["resultCount"].ToString()) > 0))
                {
                    var results = JsonConvert.DeserializeObject<List<object>>(vals["results"].ToString());
                    if (results != null && results.Count > 0)
                    {
                        var appStoreVals =
                            JsonConvert.DeserializeObject<Dictionary<string, object>>(results[0].ToString());
                        appStoreAppVersion = appStoreVals.ContainsKey("version")
                            ? appStoreVals["version"].ToString()
                            : String.Empty;
                    }
                }
            }
            return appStoreAppVersion;
        }

        /// <summary>
        /// Returns false right away when the settings from Ignite are not loaded. Otherwise it
        /// returns true only when the value found for 796 converts to the string "1".
        /// </summary>
        public bool CheckForPush()
        {
            if (SystemSettingFromIgnite == null)
            {
                return false;
            }

            if (GetSystemSettingFromIgniteValue(SystemSettingFromIgnite, 796).ToString() == "1")
            {
                return true;
            }

                
            return false;
        }

    }
}
