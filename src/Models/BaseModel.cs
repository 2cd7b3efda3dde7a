/*
 * Shared base for the app's models: it reads JSON response bodies into typed objects, looks up
 * system settings and messages in lists already loaded, and sends generic requests.
 * GetCustBillingQuickLookupList is the multi-step flow: it loads the login user rows for a login
 * ID and joins their customer numbers into a comma list. It then fetches billing lookups for that
 * list and stamps each lookup with its login user key. Both network flows catch every exception,
 * send the error text through EmailService, show a generic alert and return null, so callers must
 * handle a null list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using phoneApp.Business_Entities;
using phoneApp.Services;
using Xamarin.Forms;

namespace phoneApp.Models
{
    public class BaseModel
    {
        /// <summary>
        /// Private step of GetCustBillingQuickLookupList. A null result means the request or
        /// deserialization threw and the user was already alerted.
        /// </summary>
        private async Task<List<LoginUserEntity>> GetLoginUserList(string userName)
        {
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("loginID", userName);
                HttpResponseMessage response = await DatabaseService.Get("LoginUser", parameters);
                return (await ReadListAsync<LoginUserEntity>(response)).ToList();
            }
            catch (Exception ex)
            {
                EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");

                return null;
            }
        }

        public async Task<List<CustBillingQuickLookupEntity>> GetCustBillingQuickLookupList(string userName)
        {
            try
            {
                List<LoginUserEntity> loginUserList = await GetLoginUserList(userName);
                // Returns without a second alert, because the inner method already reported the
                // failure.
                if (loginUserList == null)
                {
                    return null;
                }
                // Builds the list without a trailing comma, so users with customer numbers 100 and
                // 205 give "100,205". An empty user list leaves the string empty, and the request
                // is still sent with custNum blank.
                string custNum = String.Empty;
                int counter = 0;
                foreach (LoginUserEntity user in loginUserList)
                {
                    if (counter > 0)
                    {
                        custNum += "," + user.CustomerNumber;
                    }
                    else
                    {
                        custNum += user.CustomerNumber;
                    }
                    counter++;
                }

                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("custNum", custNum);
                HttpResponseMessage response = await DatabaseService.Get("CustBilling/CustBillingQuickLookup", parameters);
                List<CustBillingQuickLookupEntity> custBillingQuickLookup = (await ReadListAsync<CustBillingQuickLookupEntity>(response)).ToList();

                // Copies each login user's key onto every lookup row with the same customer
                // number. If two users share a number, the later one in loginUserList wins. Rows
                // with no matching user keep whatever FIDLoginUser the JSON gave them.
                foreach (LoginUserEntity user in loginUserList)
                {
                    foreach (CustBillingQuickLookupEntity cust in custBillingQuickLookup)
                    {
                        if (cust.CustNum == user.CustomerNumber)
                        {
                            cust.FIDLoginUser = user.PIDLoginUser;
                        }
                    }
                }
                return custBillingQuickLookup;
            }
            catch (Exception ex)
            {
                EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");

                return null;
            }
        }

        /// <summary>
        /// Returns the value of the first entry with the id, or an empty string when none matches.
        /// A null value is passed through, except for id 105, which falls back to the white hex
        /// code.
        /// </summary>
        public String GetSystemSettingsValue(List<SystemSettingEntity> systemSettings, int settingId)
        {
            foreach (SystemSettingEntity ss in systemSettings)
            {
                if (ss.PIDSystemSettings == settingId)
                {
                    if(settingId == 105 && ss.SettingValue == null)
                    {
                        return "#FFFFFF";
                    } 
                    return ss.SettingValue;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the first match cast to int, so 0 comes back both for a stored zero and for an
        /// id that is absent.
        /// </summary>
        public int GetSystemSettingFromIgniteValue(List<SystemSettingFromIgniteEntity> systemSettingFromIgnite, int settingId)
        {
            foreach (SystemSettingFromIgniteEntity ss in systemSettingFromIgnite)
            {
                if (ss.PIDzSystemSetting == settingId)
                {
                    return (int)ss.TheValue;
                }
            }

            return 0;
        }

        /// <summary>
        /// Searches the login model's loaded messages in order and returns null when no message has
        /// the id.
        /// </summary>
        public SystemMessageEntity GetSystemMessage(LoginModel lm, int id)
        {
            foreach (SystemMessageEntity sm in lm.SystemMessages)
            {
                if (sm.PIDSystemMessage == id)
                { 
                    return sm;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the whole body as a string and lets Json.NET build the sequence. The status code
        /// is not consulted, so whatever body arrives is parsed.
        /// </summary>
        public async Task<IEnumerable<T>> ReadListAsync<T>(HttpResponseMessage response)
        {
                string responseContent = await response.Content.ReadAsStringAsync();
                return (JsonConvert.DeserializeObject<IEnumerable<T>>(responseContent));

        }
        
        public async Task<byte[]> ReadByteArray(HttpResponseMessage response)
        {
            return await response.Content.ReadAsByteArrayAsync();
        }

        /// <summary>
        /// Works like ReadListAsync for one value. When T is string the body must be a JSON string
        /// literal, and when T is bool it must be JSON true or false.
        /// </summary>
        public async Task<T> ReadSingleAsync<T>(HttpResponseMessage response)
        {
            string responseContent = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<T>(responseContent);
        }

        /// <summary>
        /// A null int? formats as an empty string, so a null FIDCustomerFuel is sent as
        /// "FIDCustomerFuel=". Every value goes in the query string of a POST with no body, and the
        /// JSON reply is read back as a string.
        /// </summary>
        public async Task<String> SubmitRequest(int? FIDCustomerFuel, int? FIDCustEquipment, string custNum, int PIDCustBilling, int PIDLoginUser, string description, string description2, int? FIDServiceContract, string email, int requestType)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("FIDCustomerFuel", FIDCustomerFuel.ToString());
            parameters.Add("FIDCustEquipment", FIDCustEquipment.ToString());
            parameters.Add("custNum", custNum);
            parameters.Add("PIDCustBilling", PIDCustBilling.ToString());
            parameters.Add("PIDLoginUser", PIDLoginUser.ToString());
            parameters.Add("description", description);
            parameters.Add("description2", description2);
            parameters.Add("FIDServiceContract", FIDServiceContract.ToString());
            parameters.Add("email", email);
            parameters.Add("requestType", requestType.ToString());
            HttpResponseMessage response = await DatabaseService.Post("PhoneAppTools", parameters);
            return await ReadSingleAsync<string>(response);
        }

        /// <summary>
        /// Unlike the getter, this updates every entry with the id, not just the first, and does
        /// nothing when none matches.
        /// </summary>
        public void SetSystemSettingsValue(List<SystemSettingEntity> systemSettings, int settingId, String valueToSet)
        {
            for (int i = 0; i < systemSettings.Count(); i++)
            {
                if (systemSettings[i].PIDSystemSettings == settingId)
                {
                    systemSettings[i].SettingValue = valueToSet;
                }
            }
        }
    }
}
