/*
 * Checks the login page and the session. It covers the banner and version, the saved-username
 * switch across restarts, a maintenance lock, a refused password, reading the required build under
 * a German culture, the account chooser, logout, and the inactivity timeout. Each test builds its
 * own Phone, some with edited seed data or a culture.
 */
using System;
using phoneApp.Services;
using Xunit;

namespace phoneApp.Tests
{
    public class LoginTests
    {
        [Fact]
        public void Login_page_shows_banner_and_version_and_restores_the_saved_login_choice()
        {
            using var phone = new Phone();
            var screen = phone.Screen;
            Assert.Contains("Label: Welcome to the customer app.", screen);
            Assert.Contains("Label: Version 1.0.1", screen);
            // A new session is expected to show the save-login switch on.
            Assert.Contains("Switch: on", screen);
            phone.Login("jane@example.com", "Heating#Oil2026");
            phone.WaitFor("==== Home ====");
            // After Start, the login page is expected to show the saved username while the switch
            // is on. Turning the switch off and logging in again leaves the username empty after
            // the next Start.
            phone.Start();
            Assert.Contains("Entry (Username): jane@example.com", phone.Screen);
            phone.Toggle("Save login information?");
            phone.Login("jane@example.com", "Heating#Oil2026");
            phone.WaitFor("==== Home ====");
            phone.Start();
            Assert.Contains("Switch: off", phone.Screen);
            Assert.Contains("Entry (Username): \n", phone.Screen);
        }

        [Fact]
        public void Maintenance_shows_its_alert_and_disables_the_login()
        {
            // AllowLogin set to false in the first version-info record is expected to raise an
            // alert and disable the Login button.
            using var phone = new Phone(data => data["PhoneAppVersionInfo"][0]["AllowLogin"] = false);
            var screen = phone.WaitFor("ALERT ");
            Assert.Contains("Button: Login (disabled)", screen);
        }

        [Fact]
        public void One_account_login_reaches_home_and_a_wrong_password_is_refused()
        {
            using var phone = new Phone();
            phone.Login("jane@example.com", "Wrong#Password1");
            phone.WaitFor("Invalid username or password");
            // The refusal is an alert, which must be answered before the password can be retyped.
            phone.Do("answer OK");
            phone.Type("Password", "Heating#Oil2026");
            phone.Tap("Button: Login");
            var home = phone.WaitFor("==== Home ====");
            Assert.Contains("Button: Account Information", home);
            Assert.Contains("Button: Order Fuel", home);
        }

        [Fact]
        public void A_phone_set_to_German_reads_the_required_build_with_a_decimal_point()
        {
            // de-DE uses a comma as its decimal separator, yet "0.5" is expected to be read with a
            // point so that login still reaches Home.
            using var phone = new Phone(data => data["PhoneAppVersionInfo"][0]["RequiredAndroidVersion"] = "0.5", culture: "de-DE");
            phone.Login("jane@example.com", "Heating#Oil2026");
            phone.WaitFor("==== Home ====");
        }

        [Fact]
        public void Two_account_login_chooses_the_account_before_home()
        {
            using var phone = new Phone();
            phone.Login("sam@example.com", "Propane#Tank2026");
            var list = phone.WaitFor("Account #1003");
            Assert.Contains("Account #1002", list);
            // Selecting row 1 and submitting chooses the second listed account.
            phone.Do("select " + phone.Number("List:") + " 1");
            phone.Tap("Button: Submit");
            phone.WaitFor("==== Home ====");
        }

        [Fact]
        public void Logout_returns_to_the_login_page_and_logging_in_again_works()
        {
            using var phone = new Phone();
            phone.Login("jane@example.com", "Heating#Oil2026");
            phone.WaitFor("==== Home ====");
            phone.Tap("Toolbar: Logout");
            phone.WaitFor("Button: Login");
            phone.Login("jane@example.com", "Heating#Oil2026");
            phone.WaitFor("==== Home ====");
        }

        [Fact]
        public void Half_an_hour_without_activity_returns_to_the_login_page_with_the_alert()
        {
            using var phone = new Phone(start: false);
            phone.StartHere();
            phone.Login("jane@example.com", "Heating#Oil2026");
            phone.WaitFor("==== Home ====");
            // Moving the static start time back 1801 seconds puts the session one second past 30
            // minutes idle. That is expected to return to the login page with an alert.
            InactivityHandler.startTime = DateTime.Now.AddSeconds(-1801);
            var screen = phone.WaitFor("ALERT ");
            Assert.Contains("==== Login ====", screen);
            Assert.Contains("Button: Login", screen);
        }
    }
}
