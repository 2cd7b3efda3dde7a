/*
 * Requests a password-reset link for an email address. A token is fetched first, then the
 * ResetPassword endpoint is called with the address, and its boolean reply is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using phoneApp.Services;

namespace phoneApp.Models
{
    public class ForgotPasswordModel: BaseModel
    {
       
        public ForgotPasswordModel() {
        }
        public async Task<bool> SendLink(string email) {

            await DatabaseService.GetToken();
            var parameters = new Dictionary<string, string> { { "useremail", email } };
            HttpResponseMessage response = await DatabaseService.Get("ResetPassword", parameters);
            bool isValid = await ReadSingleAsync<bool>(response);

            return isValid;
        }

    }
}
