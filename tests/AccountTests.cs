/*
 * Drives the app through a Phone to check the account screens: balance and aging, a zero or credit
 * balance, a budget account, transaction history under two cultures, swipe navigation between the
 * status pages, and the billing page. Each test opens its session through Home, which can edit the
 * seeded data or set a culture first. AccountInformation then moves from Home to the account page
 * and returns the screen text at that moment.
 */
using System;
using System.Text.Json.Nodes;
using Xunit;

namespace phoneApp.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// For a username starting with "sam", login is expected to stop on the account chooser
        /// listing "Account #1003" rather than on Home, so the text waited for depends on the user.
        /// The change action and culture are handed to Phone.Open unchanged.
        /// </summary>
        static Phone Home(string username = "jane@example.com", string password = "Heating#Oil2026", Action<JsonObject> change = null, string culture = null) =>
            Phone.Open(phone => phone.WaitFor(username.StartsWith("sam") ? "Account #1003" : "==== Home ===="), change, username, password, culture);

        /// <summary>
        /// The returned text is the screen as it stood when the heading appeared, so text that
        /// loads later has to be waited for separately.
        /// </summary>
        static string AccountInformation(Phone phone)
        {
            phone.Tap("Button: Account Information");
            return phone.WaitFor("Label: Your Account");
        }

        [Fact]
        public void Account_information_shows_the_account_and_opens_its_pages()
        {
            using var phone = Home();
            var screen = AccountInformation(phone);
            Assert.Contains("Label: Account #1001", screen);
            Assert.Contains("Label: Jane Doe", screen);
            Assert.Contains("Label: You have earned 120 loyalty points.", screen);
            // The appointment label and its value come out on consecutive lines, so this check
            // waits for the label and matches both lines in a fresh screen rather than in the
            // earlier snapshot.
            Assert.Contains("Next Upcoming Appointment:\n01/14/2027 at 09:00 AM", phone.WaitFor("Next Upcoming Appointment"));
            Assert.Contains("Label: Your Account Balance is: $245.50", screen);
            Assert.Contains("Label: Past Due", screen);
            Assert.Contains("Label: $85.50", screen);
            // Each linked page is opened and then left with "back" before the next button is
            // tapped, so all three buttons are checked from the account page.
            phone.Tap("Button: Make a Payment");
            phone.WaitFor("==== Make a Payment ====");
            phone.Do("back");
            phone.Tap("Button: Manage Payment Methods");
            phone.WaitFor("==== Billing Information ====");
            phone.Do("back");
            phone.Tap("Button: Transaction History");
            phone.WaitFor("==== Transaction History ====");
        }

        [Theory]
        [InlineData(0, "Label: Your Account has a Balance of $0.00")]
        [InlineData(-25, "Label: Your Account has a CREDIT Balance of $25.00")]
        public void A_paid_up_or_credit_account_shows_no_past_due_balance(decimal balance, string message)
        {
            using var phone = Home(change: data =>
            {
                // The three aging buckets are zeroed so that no past-due amount exists; only the
                // total balance varies, 0 or -25.
                foreach (var key in new[] { "Balance0", "Balance30", "Balance60" }) data["customers"][0][key] = 0;
                // A balance of -25 is expected to appear as a CREDIT of $25.00 with the sign
                // dropped, while 0 appears as a plain $0.00 balance.
                data["customers"][0]["Balance"] = balance;
            });
            var screen = AccountInformation(phone);
            Assert.Contains(message, screen);
            Assert.DoesNotContain("Past Due", screen);
        }

        [Fact]
        public void A_budget_account_shows_its_budget_amounts_and_the_printed_ticket_notice()
        {
            using var phone = Home("sam@example.com", "Propane#Tank2026");
            // This user reaches the chooser with two accounts; selecting row 0 and submitting is
            // expected to open Home for account 1002.
            phone.Do("select " + phone.Number("List:") + " 0");
            phone.Tap("Button: Submit");
            phone.WaitFor("==== Home ====");
            var screen = AccountInformation(phone);
            Assert.Contains("Label: Account #1002", screen);
            Assert.Contains("Budget", screen);
            // A budget account is expected to show budget amounts instead of the "30 Days:" aging
            // line.
            Assert.DoesNotContain("30 Days:", screen);
            phone.WaitFor("ticket");
        }

        [Theory]
        [InlineData("en-US")]
        [InlineData("fr-FR")]
        public void Transaction_history_lists_sales_and_payments_and_shows_a_row_in_detail(string culture)
        {
            using var phone = Home(culture: culture);
            AccountInformation(phone);
            phone.Tap("Button: Transaction History");
            var screen = phone.WaitFor("Payment - thank you");
            // The same row text is expected under both en-US and fr-FR, so the date and amount
            // formats must not follow the phone's culture.
            Assert.Contains("0: 10/15/26 | 8801 | Heating Oil delivery | 554.83", screen);
            // Row 1 is selected and its detail page is recognised by its number, 8802; that row is
            // expected to have no Subtotal label.
            phone.Do("select " + phone.Number("List:") + " 1");
            screen = phone.WaitFor("Label: 8802");
            Assert.Contains("Label: 150.00", screen);
            Assert.DoesNotContain("Label: Subtotal:", screen);
        }

        [Fact]
        public void Swipes_move_between_account_billing_delivery_service_and_profile_pages()
        {
            using var phone = Home();
            AccountInformation(phone);
            // Each swipe names the page to load, and each hop is expected to land on that page
            // whatever page it starts from. The final service page is recognised by its system
            // name, and "back" from there returns to Home.
            phone.Do("swipe LoadBillingPage");
            phone.WaitFor("==== Billing Informatiom ====");
            phone.Do("swipe LoadAccountInfoPage");
            phone.WaitFor("==== Account Information ====");
            phone.Do("swipe LoadDeliveryPage");
            phone.WaitFor("==== Delivery Status ====");
            phone.Do("swipe LoadServicePage");
            phone.WaitFor("==== Service Status ====");
            phone.Do("swipe LoadBillingPage");
            phone.WaitFor("==== Billing Informatiom ====");
            phone.Do("swipe LoadServicePage");
            phone.WaitFor("==== Service Status ====");
            phone.Do("swipe LoadSettingsPage");
            phone.WaitFor("==== My Profile ====");
            phone.Do("swipe LoadServicePage");
            phone.WaitFor("System Name: Boiler");
            phone.Do("back");
            phone.WaitFor("==== Home ====");
        }

        [Fact]
        public void Billing_status_shows_balance_and_aging_and_opens_the_payment_page()
        {
            using var phone = Home();
            AccountInformation(phone);
            phone.Do("swipe LoadBillingPage");
            // Waiting for the balance line makes sure the billing page has loaded before the aging
            // amount is checked.
            var screen = phone.WaitFor("Label: Your Account Balance is: $245.50");
            Assert.Contains("Label: $40.00", screen);
            phone.Tap("Button: Make Payment");
            phone.WaitFor("==== Make a Payment ====");
        }
    }
}
