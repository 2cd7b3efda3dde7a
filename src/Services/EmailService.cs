/*
 * Reports error text by sending a sender, recipient, subject, message, HTML flag and mail server
 * as query parameters of a GET to the tools route. It returns true once the request completes,
 * whatever the status code, and false if anything throws. Callers never see an exception from it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace phoneApp.Services
{
    public static class EmailService
    {
        public static async Task<bool> SendErrorLog(string errorLogMessage, bool isHTML = false)
        {
            try
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("emailFrom", "app-errors@example.com");
                parameters.Add("emailTo", "app-logs@example.com");
                parameters.Add("subject", "Ignite Phone App Error");
                parameters.Add("message", errorLogMessage);
                parameters.Add("isHTML", isHTML.ToString());
                parameters.Add("smtp", "smtp.gmail.com");

                await DatabaseService.Get("PhoneAppTools", parameters);
                return true;

            }
            catch
            {
                return false;
            }
        }
    }
}
