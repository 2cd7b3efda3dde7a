/*
 * Checks the saved payment methods screen reached from account information. It covers listing
 * cards and bank accounts, adding a card or bank account with their validation messages, editing a
 * card's expiry, moving the primary mark, and deleting. SavedMethods opens each session with the
 * account's balances zeroed and stops on the saved list. Save turns on the two confirmation
 * switches, taps Save and waits for the given result text.
 */
using System;
using System.Text.Json.Nodes;
using Xunit;

namespace phoneApp.Tests
{
    public class BillingInformationTests
    {
        /// <summary>Jane's saved payment methods, listed; her account owes nothing.</summary>
        static Phone SavedMethods(Action<JsonObject> change = null) => Phone.Open(phone =>
        {
            phone.WaitFor("==== Home ====");
            phone.Tap("Button: Account Information");
            phone.WaitFor("Button: Manage Payment Methods");
            phone.Tap("Button: Manage Payment Methods");
            phone.WaitFor("Button: New Bank Account");
            phone.Tap("Button: Saved Methods");
            phone.WaitFor("Bank account ending in 6789");
        }, data =>
        {
            // The caller's change runs after the zeroing, so a test can still override those
            // fields.
            foreach (var key in new[] { "Balance", "Balance0", "Balance30", "Balance60" }) data["customers"][0][key] = 0;
            change?.Invoke(data);
        });

        /// <summary>Accepts the policy, confirms and saves.</summary>
        static void Save(Phone phone, string alert)
        {
            phone.Toggle("I have read and accept the payment policy");
            phone.Toggle("I confirm these changes");
            phone.Tap("Button: Save\n");
            phone.WaitFor(alert);
        }

        [Fact]
        public void Saved_cards_and_bank_accounts_are_listed_without_expired_cards_and_with_the_primary_marked()
        {
            using var phone = SavedMethods();
            var screen = phone.Screen;
            // The asterisk after the digits and the "*Primary Payment Method" column mark the
            // primary card; a card ending 5100 is expected to be left out as expired.
            Assert.Contains("0: Visa ending in 4242* | Expires On 08/31/2028 | *Primary Payment Method", screen);
            Assert.Contains("0: Bank account ending in 6789 | First Bank", screen);
            Assert.DoesNotContain("5100", screen);
        }

        [Fact]
        public void A_new_card_must_match_its_company_and_is_saved_as_primary()
        {
            using var phone = SavedMethods();
            // NewCard takes the card company's position in its picker and then the card number;
            // here, company 1 with a number the app is expected to reject as not matching that
            // company.
            phone.NewCard(1, "5105105105105100");
            phone.Type("Expiration month (MM)", "1.");
            // "1." is refused as it is typed, with an inline label, before any save.
            phone.WaitFor("Label: Invalid month");
            phone.Type("Expiration month (MM)", "09");
            phone.Type("Expiration year (YY)", "30");
            phone.Toggle("Make this my primary payment method");
            // The company mismatch is expected as a label rather than an alert, so no ALERT text
            // may be on screen.
            Save(phone, "Label: The card number does not match the card company");
            Assert.DoesNotContain("ALERT", phone.Screen);
            phone.Type("Card number", "4111111111111111");
            // Month 01 of the current year is in the past only from February on; in January this
            // check is skipped because that date would still be valid.
            if (DateTime.Now.Month > 1)
            {
                phone.Type("Expiration month (MM)", "01");
                phone.Type("Expiration year (YY)", DateTime.Now.ToString("yy"));
                phone.WaitFor("Label: Invalid expiration date");
                phone.Type("Expiration month (MM)", "09");
                phone.Type("Expiration year (YY)", "30");
            }
            Save(phone, "ALERT Success: Your info was saved successfully.");
            phone.Do("answer OK");
            phone.Tap("Button: Saved Methods");
            var screen = phone.WaitFor("Visa ending in 1111*");
            // After the new card is saved as primary, the old card is expected to be listed
            // without its asterisk.
            Assert.Contains("Visa ending in 4242 | Expires On 08/31/2028", screen);
        }

        [Fact]
        public void A_fifteen_digit_American_Express_card_is_saved()
        {
            using var phone = SavedMethods();
            // A fifteen-digit number under company 0 is expected to save, so card length is not
            // fixed at sixteen digits.
            phone.NewCard(0, "378282246310005");
            phone.Type("Expiration month (MM)", "09");
            phone.Type("Expiration year (YY)", "30");
            Save(phone, "ALERT Success: Your info was saved successfully.");
        }

        [Fact]
        public void A_new_bank_account_is_verified_and_a_duplicate_is_caught()
        {
            using var phone = SavedMethods();
            phone.Tap("Button: New Bank Account");
            phone.WaitFor("Entry (Routing number)");
            phone.Do("pick " + phone.Number("Picker (Account type)") + " 0");
            phone.Type("Routing number", "011000015");
            // Account number 0006789 ends in the same four digits as the saved account, which is
            // expected to raise the duplicate alert; after answering No, the test fills the form
            // again.
            phone.Type("Account number", "0006789");
            phone.WaitFor("ALERT Duplicate Checking");
            phone.Do("answer No");
            phone.Do("pick " + phone.Number("Picker (Account type)") + " 0");
            phone.Type("Routing number", "021000021");
            phone.Type("Account number", "55512345");
            phone.Type("Bank name", "Harbor Bank");
            // With this routing number the save is expected to stop at a verification alert. After
            // OK, only the account type and routing number are set again before the save succeeds.
            Save(phone, "ALERT Account Verification");
            phone.Do("answer OK");
            phone.Do("pick " + phone.Number("Picker (Account type)") + " 0");
            phone.Type("Routing number", "011000138");
            Save(phone, "ALERT Success: Your info was saved successfully.");
            phone.Do("answer OK");
            phone.Tap("Button: Saved Methods");
            // The new account is expected second in the list, named by the last four digits of
            // 55512345.
            phone.WaitFor("1: Bank account ending in 2345 | Harbor Bank");
        }

        [Fact]
        public void A_saved_card_expiry_is_edited_and_a_bank_account_made_primary()
        {
            using var phone = SavedMethods();
            phone.Do("select " + phone.Number("List:") + " 0");
            phone.WaitFor("Label: Card Ending in: 4242");
            phone.Type("Expiration month (MM)", "10");
            phone.Type("Expiration year (YY)", "31");
            Save(phone, "ALERT Success: Your info was saved successfully.");
            phone.Do("answer OK");
            phone.WaitFor("Visa ending in 4242* | Expires On 10/31/2031");
            // Number("List:", 2) targets the second list on the page, the bank accounts; the first
            // list holds the cards.
            phone.Do("select " + phone.Number("List:", 2) + " 0");
            phone.WaitFor("Label: Bank Account # Ending in: 6789");
            phone.Toggle("Primary payment method");
            Save(phone, "ALERT Success: Your info was saved successfully.");
            phone.Do("answer OK");
            // Making the bank account primary is expected to move the asterisk off the card.
            var screen = phone.WaitFor("Bank account ending in 6789*");
            Assert.Contains("Visa ending in 4242 |", screen);
        }

        [Fact]
        public void A_saved_method_is_deleted_unless_setting_134_makes_the_list_read_only()
        {
            using (var phone = SavedMethods())
            {
                phone.Do("select " + phone.Number("List:", 2) + " 0");
                phone.Tap("Button: Delete");
                phone.WaitFor("ALERT Delete Payment Method");
                phone.Do("answer Yes");
                phone.WaitFor("ALERT Success!: Card Deleted Successfully!");
                phone.Do("answer OK");
                Assert.DoesNotContain("Bank account ending in 6789", phone.WaitFor("Visa ending in 4242"));
            }
            using (var phone = SavedMethods(data =>
            {
                // With setting 134 at "0", the cards are expected under an "Existing Credit
                // Cards:" label, and a selected method is expected to offer no Delete button.
                foreach (var setting in data["SystemSetting"].AsArray())
                    if ((int)setting["PIDSystemSettings"] == 134) setting["SettingValue"] = "0";
            }))
            {
                Assert.Contains("Label: Existing Credit Cards:", phone.Screen);
                phone.Do("select " + phone.Number("List:", 2) + " 0");
                // The "<selected>" marker confirms that the row was selected before the test
                // checks that Delete is absent.
                Assert.DoesNotContain("Button: Delete", phone.WaitFor("Bank account ending in 6789 | First Bank  <selected>"));
            }
        }
    }
}
