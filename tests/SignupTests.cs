/*
 * UI tests for the sign-up, new-customer, forgotten-password and forced password-change flows,
 * each run against a fresh Phone that is disposed at the end. Every test drives the screen by
 * tapping, typing and sending commands, and uses WaitFor to check that the expected screen or
 * alert appears before taking the next step. FillSignUp holds the shared form-filling sequence and
 * must start from the login page. Failure cases dismiss the alert and then try to log in, which
 * shows whether an account was created.
 */
using Xunit;

namespace phoneApp.Tests
{
    public class SignupTests
    {
        /// <summary>
        /// Enters fixed name, account number and email, so only the phone number and the two
        /// password fields vary between calls. It ends after tapping Sign Up without waiting, so
        /// callers check the result themselves.
        /// </summary>
        static void FillSignUp(Phone phone, string phoneNumber, string password, string confirmation)
        {
            phone.Tap("Button: Sign Up Instead?");
            phone.WaitFor("Entry (Account Number)");
            phone.Type("First Name", "Alex");
            phone.Type("Phone Number", phoneNumber);
            phone.Type("Account Number", "1004");
            phone.Type("Email", "alex@example.com");
            phone.Type("Password", password);
            phone.Type("Confirm Password", confirmation);
            // Builds the toggle command from the value Number returns for the element labelled
            // "Switch: off".
            phone.Do("toggle " + phone.Number("Switch: off"));
            phone.Tap("Button: Sign Up");
        }

        [Fact]
        public void Sign_up_shows_the_policy_creates_the_login_and_the_new_login_works()
        {
            using var phone = new Phone();
            phone.Tap("Button: Sign Up Instead?");
            phone.WaitFor("Entry (Account Number)");
            phone.Tap("Label: View the new user policy");
            phone.WaitFor("By creating a login you agree");
            phone.Tap("Button: Back to Sign Up");
            phone.WaitFor("Entry (Account Number)");
            // FillSignUp begins by tapping "Sign Up Instead?", so the test must be back on the
            // login page first.
            phone.Do("back");
            phone.WaitFor("Button: Login");
            FillSignUp(phone, "781-555-0144", "Winter#Fuel2026", "Winter#Fuel2026");
            phone.WaitFor("ALERT Success!: Your login was created.");
            phone.Do("answer OK");
            phone.WaitFor("Button: Login");
            phone.Login("alex@example.com", "Winter#Fuel2026");
            phone.WaitFor("==== Home ====");
        }

        /// <summary>
        /// The first row keeps account 1004 but changes the phone number. The third row's password
        /// is 10 characters, under the 12 the alert names. The last row matches only part of the
        /// alert text.
        /// </summary>
        [Theory]
        [InlineData("7815550199", "Winter#Fuel2026", "Winter#Fuel2026", "ALERT Error: The phone number does not match")]
        [InlineData("7815550144", "Winter#Fuel2026", "Winter#Fuel2027", "ALERT Invalid Password Fields: Both password fields need to match.")]
        [InlineData("7815550144", "winterfuel", "winterfuel", "ALERT Password Error: Your password did not meet the following criteria:\nPassword was not 12 characters long.\nPassword did not meet three")]
        [InlineData("7815550144", "Alexandria#2026", "Alexandria#2026", "Password contained three consecutive characters")]
        public void Sign_up_refuses_wrong_details_and_passwords_that_break_the_rules(string phoneNumber, string password, string confirmation, string alert)
        {
            using var phone = new Phone();
            FillSignUp(phone, phoneNumber, password, confirmation);
            phone.WaitFor(alert);
            phone.Do("answer OK");
            // Logging in with the refused password must fail, which shows that no login was saved.
            phone.Do("back");
            phone.Login("alex@example.com", password);
            phone.WaitFor("Invalid username or password");
        }

        [Fact]
        public void New_customer_pages_lead_back_to_the_login_page()
        {
            using var phone = new Phone();
            phone.Tap("Button: Sign Up Instead?");
            phone.WaitFor("Button: New Customer?");
            phone.Tap("Button: New Customer?");
            phone.WaitFor("Label: New Customer");
            phone.Tap("Button: Create Account");
            phone.WaitFor("Label: Create new Account");
            phone.Tap("Button: Create Account");
            phone.WaitFor("Button: Sign Up Instead?");
        }

        [Fact]
        public void Forgotten_password_sends_the_link_to_a_known_address_only()
        {
            using var phone = new Phone();
            phone.Tap("Button: Forgot Password?");
            phone.WaitFor("Button: Send Link");
            phone.Type("Enter your email address", "nobody@example.com");
            phone.Tap("Button: Send Link");
            phone.WaitFor("ALERT Error");
            phone.Do("answer OK");
            phone.Type("Enter your email address", "jane@example.com");
            phone.Tap("Button: Send Link");
            phone.WaitFor("ALERT Email Sent!");
            phone.Do("answer OK");
            phone.WaitFor("Button: Login");
            // Besides the alert, the server log must record the reset link going to the known
            // address.
            Assert.Contains("to jane@example.com: password reset link", phone.ServerLog);
        }

        [Fact]
        public void Forced_password_change_refuses_a_mismatch_or_a_rule_failure_and_saves_a_good_password()
        {
            using var phone = new Phone();
            phone.Login("pat@example.com", "Temporary#2026");
            phone.WaitFor("ALERT Change Password");
            phone.Do("answer OK");
            phone.WaitFor("Button: Save Password");
            // The next argument is the element expected after the alert is dismissed. On failure
            // that is the Save Password button, so the form stays open for another attempt. On
            // success it is the login page.
            void Change(string password, string confirmation, string alert, string next)
            {
                phone.Type("New Password", password);
                phone.Type("Confirm Password", confirmation);
                phone.Tap("Button: Save Password");
                phone.WaitFor(alert);
                phone.Do("answer OK");
                phone.WaitFor(next);
            }
            Change("Harbor#Light2026", "Harbor#Light2027", "ALERT Different Passwords", "Button: Save Password");
            // "harborlight" has 11 characters, one short of the length rule, so it is refused even
            // though both fields match.
            Change("harborlight", "harborlight", "Password was not 12 characters long.", "Button: Save Password");
            Change("Harbor#Light2026", "Harbor#Light2026", "ALERT Success: Password changed.", "Button: Sign Up Instead?");
            phone.Login("pat@example.com", "Harbor#Light2026");
            phone.WaitFor("==== Home ====");
        }
    }
}
