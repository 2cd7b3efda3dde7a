/*
 * Sends a PUT to the shared tools route for a login ID and reads a JSON boolean back. The two
 * methods use the same route and differ only in whether a newPassword value is included.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using phoneApp.Services;

namespace phoneApp.Models
{
    public class ChangePasswordModel: BaseModel
    {
        public LoginModel loginModel { get; set; }

        public string OldPassword { get; set; }

        public string LoginID { get; set; }

        public async Task<bool> SavePassword(string newPassword, string loginID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("newPassword", newPassword);
            parameters.Add("loginID", loginID);
            HttpResponseMessage response = await DatabaseService.Put("PhoneAppTools", parameters);
            return await ReadSingleAsync<bool>(response);
        }

        public async Task<bool> UpdateChangePasswordField(string loginID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("loginID", loginID);
            HttpResponseMessage response = await DatabaseService.Put("PhoneAppTools", parameters);
            return await ReadSingleAsync<bool>(response);

        }
    }
}
