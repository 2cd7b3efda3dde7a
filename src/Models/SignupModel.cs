/*
 * Fetches a system message by a fixed id and registers a new user. Each call sends string
 * key-value pairs through DatabaseService and reads one result back with ReadSingleAsync.
 */
using phoneApp.Business_Entities;
using phoneApp.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace phoneApp.Models
{
    public class SignupModel : BaseModel
    {
        public SignupModel() { }

        public async Task<SystemMessageEntity> GetNewUserPolicy()
        {
            // The id is fixed and sent as the string "61"; no argument can change which message is
            // fetched.
            var values = new Dictionary<string, string>
            {
                {"id", "61"}
            };

            var response = await DatabaseService.Get("SystemMessage", values);
            return await ReadSingleAsync<SystemMessageEntity>(response);
        }

        public async Task<string> SignupNewUser(string firstName, string lastName, string phoneNumber, string accountNumber, string emailAddress, string password, string lastDeliveryDate, bool SendNewCustEmail)
        {
            // All eight fields are sent as strings. SendNewCustEmail goes as "True" or "False",
            // taken from bool.ToString().
            var values = new Dictionary<string, string>
            {
                {"firstName", firstName},
                {"lastName", lastName},
                {"phoneNumber", phoneNumber},
                {"accountNumber", accountNumber},
                {"emailAddress", emailAddress},
                {"password", password},
                {"lastDeliveryDate", lastDeliveryDate },
                {"SendNewCustEmail", SendNewCustEmail.ToString()}
            };

            // The posted response is read as a single string and returned to the caller unchanged.
            var response = await DatabaseService.Post("PhoneAppTools", values);
            return await ReadSingleAsync<string>(response);
        }
    }
}
