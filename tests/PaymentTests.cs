/*
 * Drives the app's payment page through the Phone helper, which starts the server on seed data and
 * then starts the app and logs in. MakePayment opens the page from Home, first editing the seed
 * JSON or setting a culture if asked. Each test then types, taps and toggles by printed label,
 * reading element numbers from the current screen. Confirm and SavedCard hold the steps that
 * repeat. Results are checked on the printed screen, in the server's log, or on another page
 * reached afterwards.
 */
using System;
using System.Text.Json.Nodes;
using Xunit;

namespace phoneApp.Tests
{
    public class PaymentTests
    {
        /// <summary>Jane's payment page, opened from Home.</summary>
        static Phone MakePayment(Action<JsonObject> change = null, string culture = null) => Phone.Open(phone =>
        {
            // Waiting for Home before tapping matters because the helper reads element numbers
            // from the last screen printed. The page counts as open only once the no-method label
            // shows, so every test starts with no payment method chosen.
            phone.WaitFor("==== Home ====");
            phone.Tap("Button: Make A Payment");
            phone.WaitFor("Label: No payment method selected");
        }, change, culture: culture);

        static void Confirm(Phone phone)
        {
            // The button must still be disabled here, before ConfirmPayment turns on the policy
            // and confirmation switches and taps it.
            Assert.Contains("Button: Confirm Payment (disabled)", phone.Screen);
            phone.ConfirmPayment();
        }

        static void SavedCard(Phone phone, string card)
        {
            phone.Tap("Button: Saved Methods");
            // Waiting for the card's text makes sure the saved list has loaded. The selection
            // always takes row 0, so callers pass the text of the row they expect first.
            phone.WaitFor(card);
            phone.Do("select " + phone.Number("List:") + " 0");
        }

        [Fact]
        public void The_page_shows_balance_aging_and_discount_and_the_discounted_balance_as_the_amount()
        {
            using var phone = MakePayment(data =>
            {
                // Only the first customer's seed record is changed. The page must show the 10 as
                // $10.00 and lock the amount at 235.50 instead of the 245.50 balance.
                data["customers"][0]["Discount"] = 10;
                data["customers"][0]["DiscountedTotal"] = 235.50;
            });
            var screen = phone.Screen;
            Assert.Contains("Label: Account #1001", screen);
            // The newline and bracket that follow make the match end at the label's line, so
            // 245.50 must be the label's whole text.
            Assert.Contains("Label: 245.50\n[", screen);
            Assert.Contains("Label: 85.50", screen);
            // The value label must follow its caption directly: with the caption at [7], the next
            // line must read [8] Label: $10.00.
            Assert.Contains("Label: Discount:\n[" + (phone.Number("Label: Discount:") + 1) + "] Label: $10.00", screen);
            Assert.Contains("Entry (): 235.50 (disabled)", screen);
            Assert.Contains("Label: Payment Amount: $235.50", screen);
        }

        [Fact]
        public void Part_of_the_balance_paid_with_a_saved_card_lowers_the_balance()
        {
            using var phone = MakePayment();
            // The amount entry starts disabled, holding the full amount. This tap unlocks it so
            // that a custom 100.00 can be typed.
            phone.Tap("Button: Pay Full Amount");
            phone.Do("type " + phone.Number("Entry ()") + " 100.00");
            // The new-card form is filled before switching to a saved card. The label awaited next
            // shows that the card ending in 4242 is the one that pays.
            phone.NewCard(1, "5105105105105100");
            SavedCard(phone, "Visa ending in 4242*");
            phone.WaitFor("Label: Card Ending in 4242");
            Confirm(phone);
            phone.WaitFor("ALERT Payment Successful");
            phone.Do("answer OK");
            phone.WaitFor("==== Home ====");
            phone.Tap("Button: Account Information");
            // A balance of 245.50 less the 100.00 paid gives the 145.50 awaited on the account
            // page.
            var screen = phone.WaitFor("Label: Your Account Balance is: $145.50");
            Assert.Contains("Label: $25.50", screen);
        }

        [Fact]
        public void A_new_card_is_checked_and_saved_as_the_default_method()
        {
            using var phone = MakePayment();
            phone.NewCard(1, "4111111111111111");
            // Each field is checked as it is typed: 1. is refused as a month and 3x as a year.
            phone.Type("Expiration month (MM)", "1.");
            phone.WaitFor("Label: Invalid month");
            phone.Type("Expiration month (MM)", "12");
            phone.Type("Expiration year (YY)", "3x");
            phone.WaitFor("Label: Invalid year");
            phone.Type("Expiration year (YY)", "20");
            phone.Toggle("Save this card as my default");
            Confirm(phone);
            // Year 20 is well formed, yet after Confirm it still shows Invalid year and no alert
            // appears, so no payment is made. Year 30 is then accepted.
            phone.WaitFor("Label: Invalid year");
            Assert.DoesNotContain("ALERT", phone.Screen);
            phone.Type("Expiration year (YY)", "30");
            Confirm(phone);
            phone.WaitFor("ALERT Payment Successful");
            phone.Do("answer OK");
            phone.Tap("Button: Make A Payment");
            // Opening the page again and listing saved methods must show the new card's last four
            // digits, which the default switch saved.
            phone.WaitFor("Button: New Bank Account");
            phone.Tap("Button: Saved Methods");
            phone.WaitFor("Visa ending in 1111*");
        }

        [Fact]
        public void A_fifteen_digit_American_Express_card_pays()
        {
            using var phone = MakePayment();
            // The test takes company row 0 with a 15-digit number, and requires only a payment
            // alert and no Invalid label.
            phone.NewCard(0, "378282246310005");
            phone.Type("Expiration month (MM)", "12");
            phone.Type("Expiration year (YY)", "30");
            Confirm(phone);
            phone.WaitFor("ALERT Payment");
            Assert.DoesNotContain("Label: Invalid", phone.Screen);
        }

        [Fact]
        public void A_phone_set_to_French_pays_the_amount_shown()
        {
            using var phone = MakePayment(culture: "fr-FR");
            SavedCard(phone, "Visa ending in 4242*");
            phone.WaitFor("Label: Card Ending in 4242");
            Confirm(phone);
            phone.WaitFor("ALERT Payment Successful");
            // French culture writes decimals with a comma, yet the server log must record 245.50
            // with a point, so the culture must not change the amount sent.
            Assert.Contains("[payment] P1 1001 245.50 fee 0", phone.ServerLog);
        }

        [Fact]
        public void A_budget_account_goes_back_to_its_total_due_after_a_custom_amount()
        {
            using var phone = Phone.Open(phone =>
            {
                phone.WaitFor("Account #1003");
                phone.Do("select " + phone.Number("List:") + " 0");
                phone.Tap("Button: Submit");
                phone.WaitFor("==== Home ====");
                phone.Tap("Button: Make A Payment");
                phone.WaitFor("Entry (): 155.00 (disabled)");
            }, data => data["customers"][1]["TotalDue"] = 155, "sam@example.com", "Propane#Tank2026");
            phone.Tap("Button: Pay Full Amount");
            // The second tap switches back from the custom amount, so the entry must show the
            // 155.00 total due and be locked again.
            phone.Tap("Button: Pay Full Amount");
            phone.WaitFor("Entry (): 155.00 (disabled)");
        }

        [Fact]
        public void A_bank_account_that_fails_verification_leads_to_the_information_page()
        {
            using var phone = MakePayment();
            phone.Tap("Button: New Bank Account");
            phone.WaitFor("Entry (Routing number)");
            // Account type row 0 is picked before typing. With these values the test expects a
            // verification alert instead of success.
            phone.Do("pick " + phone.Number("Picker (Account type)") + " 0");
            phone.Type("Routing number", "021000021");
            phone.Type("Account number", "55512345");
            phone.Type("Bank name", "Harbor Bank");
            Confirm(phone);
            phone.WaitFor("ALERT Account Verification");
            phone.Do("answer More Information");
            // Answering More Information must open a page that contains the awaited text.
            phone.WaitFor("GIACT");
        }

        [Fact]
        public void A_card_with_a_fee_shows_the_fee_and_pays_once_it_is_accepted()
        {
            // Renaming the first vault entry gives that saved method a fee. The $7.37 fee alert
            // must be accepted before the success alert, and the log then records the same fee
            // beside 245.50.
            using var phone = MakePayment(data => data["vault"][0]["InventoryItemName"] = "American Express");
            SavedCard(phone, "American Express ending in 4242*");
            Confirm(phone);
            phone.WaitFor("ALERT Payment Fee: The selected payment method is subject to a fee of $7.37.");
            phone.Do("answer OK");
            phone.WaitFor("ALERT Payment Successful");
            Assert.Contains("[payment] P1 1001 245.50 fee 7.37", phone.ServerLog);
        }

        [Fact]
        public void The_policy_link_shows_the_payment_policy()
        {
            using var phone = MakePayment();
            // The policy opens by tapping its label, which the helper numbers like any other
            // element.
            phone.Tap("Label: Payment Policy");
            phone.WaitFor("Payments are applied to your account on the day they are made.");
        }
    }
}
