/*
 * Exercises the profile page. Each test logs in, opens My Profile from Home and waits for Save
 * E-mail as the sign that the page is ready. Changes are made by typing and tapping, and Answer
 * awaits each alert and closes it with OK. Effects are confirmed by logging out and in again, by
 * reopening the page, or in the server log or app output. One test edits the seed data before
 * starting.
 */
using Xunit;

namespace phoneApp.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Open is kept separate so that a test needing edited seed data can pass it to Phone.Open
        /// alongside its own change.
        /// </summary>
        static Phone Profile() => Phone.Open(phone => Open(phone));

        static void Open(Phone phone)
        {
            phone.WaitFor("==== Home ====");
            phone.Tap("Button: My Profile");
            phone.WaitFor("Button: Save E-mail");
        }

        static void LogInAgain(Phone phone, string username, string password)
        {
            // Logging out and waiting for the login button puts the next login on the page whose
            // fields the helper types into.
            phone.Tap("Toolbar: Logout");
            phone.WaitFor("Button: Login");
            phone.Login(username, password);
        }

        static void Answer(Phone phone, string alert)
        {
            // Waiting for the alert text first keeps the OK from reaching a screen that has no
            // alert.
            phone.WaitFor(alert);
            phone.Do("answer OK");
        }

        [Fact]
        public void Login_email_change_needs_matching_fields_and_the_next_login_uses_it()
        {
            using var phone = Profile();
            phone.Type("New e-mail", "jane.doe@example.com");
            // The two entries differ, so the save is refused. Once the confirm field is retyped
            // the save succeeds, and the new address becomes the username for the next login, with
            // the old password.
            phone.Type("Confirm new e-mail", "jane.d@example.com");
            phone.Tap("Button: Save E-mail");
            Answer(phone, "ALERT Invalid Email/Account Fields: Both email/account fields need to match.");
            phone.Type("Confirm new e-mail", "jane.doe@example.com");
            phone.Tap("Button: Save E-mail");
            Answer(phone, "Your login e-mail address was changed.");
            LogInAgain(phone, "jane.doe@example.com", "Heating#Oil2026");
            phone.WaitFor("==== Home ====");
        }

        [Fact]
        public void Password_change_follows_the_rules_and_the_next_login_uses_it()
        {
            using var phone = Profile();
            phone.Type("New password", "janedoe2026");
            phone.Type("Confirm new password", "janedoe2026");
            phone.Tap("Button: Save Password");
            // The two fields match but are refused for three consecutive characters, so a rule
            // beyond matching is checked. The accepted password then works at the next login.
            Answer(phone, "Password contained three consecutive characters");
            phone.Type("New password", "Harbor#Light2027");
            phone.Type("Confirm new password", "Harbor#Light2027");
            phone.Tap("Button: Save Password");
            Answer(phone, "ALERT Success!: Your new password was saved!");
            LogInAgain(phone, "jane@example.com", "Harbor#Light2027");
            phone.WaitFor("==== Home ====");
        }

        [Fact]
        public void Invoice_and_statement_formats_are_saved_and_shown_next_time()
        {
            using var phone = Profile();
            // The two pickers are both lists, told apart by nth: the first gets row 1 and the
            // second row 2. After leaving and reopening the page, 1: Email and 2: Both must show
            // as selected.
            phone.Do("select " + phone.Number("List:") + " 1");
            phone.Do("select " + phone.Number("List:", 2) + " 2");
            phone.Tap("Button: Save Formats");
            Answer(phone, "ALERT Invoice/Statement Saved!");
            phone.Do("back");
            phone.Tap("Button: My Profile");
            phone.WaitFor("1: Email  <selected>");
            phone.WaitFor("2: Both  <selected>");
        }

        [Fact]
        public void Linking_an_account_checks_its_last_name_and_adds_it_to_the_login()
        {
            using var phone = Profile();
            phone.Type("Account number", "1004");
            phone.Type("Last name", "Smith");
            phone.Tap("Button: Link Account");
            // Account 1004 is refused with a wrong last name and linked with the right one. After
            // a new login, 1004 appears alongside 1001.
            Answer(phone, "The last name does not match our records for that account.");
            phone.Type("Last name", "Rivera");
            phone.Tap("Button: Link Account");
            Answer(phone, "The account was linked to your login.");
            LogInAgain(phone, "jane@example.com", "Heating#Oil2026");
            var screen = phone.WaitFor("Account #1004");
            Assert.Contains("Account #1001", screen);
        }

        [Fact]
        public void Phone_number_and_billing_email_change_requests_are_recorded()
        {
            // The first customer's Phone3 is cleared so the Phone 3 entry starts empty.
            using var phone = Phone.Open(phone => Open(phone), data => data["customers"][0]["Phone3"] = null);
            phone.Type("Phone 3", "78155501112");
            // Eleven digits typed into Phone 3 must leave the entry empty, so a number of that
            // length is not taken.
            Assert.Contains("Entry (Phone 3): \n", phone.WaitFor("Entry (Phone 3)"));
            phone.Type("Phone 2 type", "Cell");
            phone.Type("Phone 2", "7815550111");
            phone.Tap("Button: Request Phone Change");
            Answer(phone, "ALERT Success!: Your request was submitted.");
            // The log must hold the type and the ten typed digits in formatted form.
            Assert.Contains("\"Phone2Type\":\"Cell\",\"Phone2\":\"(781) 555-0111\"", phone.ServerLog);
            phone.Tap("Button: Request Billing E-mail Change");
            // Requesting a billing change with nothing edited gives No Changes instead of a
            // request.
            Answer(phone, "ALERT No Changes!");
            phone.Type("Billing e-mail", "billing@example.com");
            // The third switch shown as off is turned on together with the new address before the
            // request is made again.
            phone.Do("toggle " + phone.Number("Switch: off", 3));
            phone.Tap("Button: Request Billing E-mail Change");
            Answer(phone, "ALERT Success!: Your request was submitted.");
            Assert.Contains("\"email\":\"billing@example.com\"", phone.ServerLog);
        }

        [Fact]
        public void Notifications_off_and_on_deregister_and_register_the_device()
        {
            using var phone = Profile();
            phone.Tap("Button: Turn Notifications Off");
            phone.WaitFor("Button: Turn Notifications On");
            // Push messages are printed by the app itself, so they are checked in its output.
            // Registering again must report login 1 and tags that include the username in upper
            // case.
            Assert.Contains("[push] deregistered", phone.Output);
            phone.Tap("Button: Turn Notifications On");
            phone.WaitFor("ALERT Notification Success");
            Assert.Contains("[push] registered login 1 with tags 1,JANE@EXAMPLE.COM", phone.Output);
        }
    }
}
