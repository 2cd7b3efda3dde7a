/*
 * Sends account-setting changes for the settings view model to the server. Each method forwards
 * the caller's parameter dictionary in one Put or Post and returns the reply read as a bool or a
 * string, with no status check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using phoneApp.Services;
using phoneApp.ViewModels;
using System.Net.Http;
using static phoneApp.Services.DatabaseService;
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
    public class SettingsModel : BaseModel
    {
        #region Fields
        SettingsViewModel _ds;
        #endregion

        #region Constructor
        public SettingsModel(SettingsViewModel ds)
        {
            _ds = ds;
        }
        #endregion

        #region PostMethods
        /// <summary>
        /// Puts to the base PhoneAppTools path, while SaveEmail and SaveInvState go to their own
        /// ChangeEmail and ChangeInvState sub-paths.
        /// </summary>
        public async Task<bool> SavePassword(Dictionary<string, string> parameters)
        {
            HttpResponseMessage response = await DatabaseService.Put("PhoneAppTools", parameters);
            return await ReadSingleAsync<bool>(response);
        }
        
        /// <summary>
        /// Returns the reply read as a string rather than a bool, unlike SavePassword.
        /// </summary>
        public async Task<string> SaveEmail(Dictionary<string, string> parameters)
        {
            HttpResponseMessage response = await DatabaseService.Put("PhoneAppTools/ChangeEmail", parameters);
            return await ReadSingleAsync<string>(response);
        }

        public async Task<string> SaveInvState(Dictionary<string, string> parameters)
        {
            HttpResponseMessage response = await DatabaseService.Put("PhoneAppTools/ChangeInvState", parameters);
            return await ReadSingleAsync<string>(response);
        }

        /// <summary>
        /// LinkAccounts, SavePhoneChanges and SaveBillingEmailChanges all post to the same
        /// PhoneAppTools path, so only the keys the caller puts in the dictionary separate these
        /// requests. In this class they differ only in reading a string or a bool from the reply.
        /// </summary>
        public async Task<string> LinkAccounts(Dictionary<string, string> parameters)
        {
            HttpResponseMessage response = await DatabaseService.Post("PhoneAppTools", parameters);
            return await ReadSingleAsync<string>(response);
        }

        public async Task<bool> SavePhoneChanges(Dictionary<string, string> parameters)
        {
            HttpResponseMessage response = await DatabaseService.Post("PhoneAppTools", parameters);
            return await ReadSingleAsync<bool>(response);
        }

        public async Task<bool> SaveBillingEmailChanges(Dictionary<string, string> parameters)
        {
            HttpResponseMessage response = await DatabaseService.Post("PhoneAppTools", parameters);
            return await ReadSingleAsync<bool>(response);
        }
        #endregion
    }
}
