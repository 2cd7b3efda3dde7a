/*
 * Checks fuel ordering from pricing to payment. It covers price tiers, quantity limits, an added
 * item, promo codes and coupons, dollar and gallon entry with tax, and paying by saved card, new
 * card, new bank account or at the house for a fill. OpenOrder goes from Home to the order page
 * and picks the first tank and a tank level. Total waits for a given amount as the element right
 * after the Total label. Continue enters a phone number and opens the payment page, and
 * PayWithSavedCard completes an order with the primary saved card.
 */
using System;
using System.Text.Json.Nodes;
using Xunit;

namespace phoneApp.Tests
{
    public class OrderFuelTests
    {
        /// <summary>Jane's order page with the basement tank chosen at 30% full.</summary>
        static Phone OrderFuel(Action<JsonObject> change = null) => Phone.Open(phone => OpenOrder(phone, "Location #2"), change);

        /// <summary>From Home: the order page with the first tank chosen at 30% full.</summary>
        static string OpenOrder(Phone phone, string tanks)
        {
            phone.WaitFor("==== Home ====");
            phone.Tap("Button: Order Fuel");
            phone.WaitFor(tanks);
            phone.Do("pick " + phone.Number("Picker (Choose a tank)") + " 0");
            phone.WaitFor("Picker (Tank level)");
            phone.Do("pick " + phone.Number("Picker (Tank level)") + " 4");
            return phone.WaitFor("Label: Total:");
        }

        /// <summary>
        /// Number gives the Total label's position, and the expected text pairs that label with
        /// "[n] Label: amount" at position n+1, so the amount must be the very next element.
        /// </summary>
        static string Total(Phone phone, string total) => phone.WaitFor("Label: Total:\n[" + (phone.Number("Label: Total:") + 1) + "] Label: " + total);

        [Fact]
        public void Order_is_priced_by_the_server_and_quantity_limits_and_charges_apply()
        {
            using var phone = OrderFuel(data =>
            {
                // Setting 106 is zeroed and the tank's MaxQuantity is set to 220, the limit
                // checked below.
                foreach (var setting in data["SystemSetting"].AsArray())
                    if ((int)setting["PIDSystemSettings"] == 106) setting["SettingValue"] = "0";
                data["tanks"][0]["InvItemDetails"]["MaxQuantity"] = 220;
            });
            // The totals here fit gallons times price plus 4.50: 150 × 3.899 = 584.85 gives
            // 589.35. At 210 gallons the price drops to 3.799, so 797.79 + 4.50 = 802.29.
            Total(phone, "$589.35");
            phone.Do("type " + (phone.Number("Label: Gallons to deliver") + 1) + " 210");
            Assert.Contains("Label: $3.799", Total(phone, "$802.29"));
            // Above the 220 maximum, the app is expected to alert and put 220 back in the entry:
            // 220 × 3.799 + 4.50 = 840.28.
            phone.Do("type " + (phone.Number("Label: Gallons to deliver") + 1) + " 300");
            phone.WaitFor("ALERT Max Gallons: The max gallons is 220.");
            phone.Do("answer OK");
            Assert.Contains("Entry (): 220\n", Total(phone, "$840.28"));
            // Below the 100 minimum, it is expected to reset to 100 at 3.899 again: 389.90 + 4.50
            // = 394.40.
            phone.Do("type " + (phone.Number("Label: Gallons to deliver") + 1) + " 90");
            phone.WaitFor("ALERT Minimum Gallons: The minimum gallons is 100.");
            phone.Do("answer OK");
            Assert.Contains("Entry (): 100\n", Total(phone, "$394.40"));
            // Choosing the first item of the second list adds 25.00, and choosing item 1 of the
            // first list brings the total back to 394.40.
            phone.Do("select " + phone.Number("List:", 2) + " 0");
            Total(phone, "$419.40");
            phone.Do("select " + phone.Number("List:") + " 1");
            Total(phone, "$394.40");
            // Non-numeric gallons raise an error alert. The Continue line ending right after its
            // label shows that the button is not marked disabled.
            phone.Do("type " + (phone.Number("Label: Gallons to deliver") + 1) + " abc");
            phone.WaitFor("ALERT Error!");
            phone.Do("answer OK");
            Assert.Contains("Button: Continue\n", phone.WaitFor("Button: Continue"));
        }

        [Fact]
        public void A_valid_promo_code_lowers_the_price_and_an_invalid_one_is_refused()
        {
            using var phone = OrderFuel();
            phone.Type("Promo code", "BOGUS");
            phone.Tap("Button: Apply Promo Code");
            phone.WaitFor("ALERT Invalid Promo Code");
            phone.Do("answer OK");
            // The code is typed in lower case but shown in upper case. It lowers the price to
            // 3.799, so 150 × 3.799 + 4.50 = 574.35, which is 15.00 below the plain total.
            phone.Type("Promo code", "winter10");
            phone.Tap("Button: Apply Promo Code");
            var screen = Total(phone, "$574.35");
            Assert.Contains("Label: WINTER10(amount discounted per gallon):", screen);
            Assert.Contains("Label: $3.799", screen);
        }

        [Fact]
        public void The_offered_coupon_shows_its_discount_and_is_redeemed_with_the_order()
        {
            using var phone = OrderFuel();
            phone.Tap("Button: Apply Coupon");
            // The coupon takes off 25.00: 589.35 − 25.00 = 564.35.
            var screen = Total(phone, "$564.35");
            Assert.Contains("$25 off your next fuel order(Coupon)", screen);
            Assert.Contains("-$25.00", screen);
            PayWithSavedCard(phone, "$564.35");
            // Once the order is paid, the coupon is expected to be redeemed and no longer offered.
            Assert.DoesNotContain("Apply Coupon", OpenOrder(phone, "Location #2"));
        }

        [Fact]
        public void A_dollar_coupon_found_after_a_gallon_coupon_takes_off_dollars_only()
        {
            using var phone = OrderFuel(data =>
            {
                // A copy of the first coupon, with its own id, coupon type 2 and amount 10, is
                // placed first; the expected total still drops by exactly 25.00.
                var gallons = data["coupons"][0].DeepClone();
                gallons["PIDCustomerCoupon"] = 70;
                gallons["FIDzCouponType"] = 2;
                gallons["Amount"] = 10;
                data["coupons"].AsArray().Insert(0, gallons);
            });
            phone.Tap("Button: Apply Coupon");
            Total(phone, "$564.35");
        }

        [Fact]
        public void A_taxed_order_totals_sale_taxes_and_charges_by_dollars_or_gallons()
        {
            using var phone = Phone.Open(phone =>
            {
                // This user has two accounts; row 1 selects account 1003, whose order page is
                // reached when "Location #1" shows.
                phone.WaitFor("Account #1003");
                phone.Do("select " + phone.Number("List:") + " 1");
                phone.Tap("Button: Submit");
                OpenOrder(phone, "Location #1");
            }, username: "sam@example.com", password: "Propane#Tank2026");
            // In dollar mode the gallons entry is derived and disabled. A 500 sale is expected to
            // give 116 gallons, tax of 31.17 and a total of 534.35, and "$500.00" with a sign and
            // cents is expected to give the same.
            phone.Toggle("Dollars");
            phone.Do("type " + (phone.Number("Label: Amount of sale ($)") + 1) + " 500");
            var screen = Total(phone, "$534.35");
            Assert.Contains("Entry (): 116 (disabled)", screen);
            Assert.Contains("Label: $31.17", screen);
            phone.Do("type " + (phone.Number("Label: Amount of sale ($)") + 1) + " $500.00");
            Assert.Contains("Entry (): 116 (disabled)", Total(phone, "$534.35"));
            // Back in gallon mode, 120 gallons are expected to give tax of 32.24 and a total of
            // 552.62, which the payment page then shows as the payment amount.
            phone.Toggle("Gallons");
            phone.Do("type " + (phone.Number("Label: Gallons to deliver") + 1) + " 120");
            Assert.Contains("Label: $32.24", Total(phone, "$552.62"));
            Continue(phone);
            Assert.Contains("Label: Payment Amount: $552.62", phone.Screen);
        }

        static void PayWithSavedCard(Phone phone, string total)
        {
            Continue(phone);
            Assert.Contains("Label: Payment Amount: " + total, phone.Screen);
            phone.Tap("Button: Saved Methods");
            phone.WaitFor("Visa ending in 4242*");
            phone.Do("select " + phone.Number("List:") + " 0");
            phone.ConfirmPayment();
            // The alert text is expected to end with its OK button, which the next step answers.
            phone.WaitFor("ALERT Fuel Order Created: Your fuel order was created successfully. [OK]");
            phone.Do("answer OK");
            phone.WaitFor("==== Home ====");
        }

        [Fact]
        public void Paying_with_a_saved_card_writes_the_order_its_lines_and_the_receipt()
        {
            using var phone = OrderFuel();
            PayWithSavedCard(phone, "$589.35");
            // The log is expected to hold a payment for the full total, the order for tank 701
            // with 150 gallons, its detail lines and a receipt.
            var log = phone.ServerLog;
            Assert.Contains("[payment] P1 1001 589.35", log);
            Assert.Contains("\"FIDCustFuel\":701,\"CustomerNumber\":\"1001\",\"Gallons\":\"150\"", log);
            Assert.Contains("[fuelOrderDetails]", log);
            Assert.Contains("fuel order receipt for 1001", log);
            // No coupon was applied in this order, so the coupon is expected to be offered again
            // on the next order.
            Assert.Contains("Apply Coupon", OpenOrder(phone, "Location #2"));
        }
    
        static void Continue(Phone phone)
        {
            // The phone number is filled in before Continue; the payment page is expected to open
            // with no method chosen.
            phone.Type("Phone number", "7815550100");
            phone.Tap("Button: Continue");
            phone.WaitFor("==== Pay for Your Order ====");
            phone.WaitFor("Label: No payment method selected");
        }

        [Fact]
        public void After_the_policy_page_a_saved_card_can_still_be_chosen()
        {
            using var phone = OrderFuel();
            Continue(phone);
            // Opening the policy page and coming back is expected to keep the saved-method list
            // usable.
            phone.Tap("Label: Payment Policy");
            phone.WaitFor("Payments are applied to your account on the day they are made.");
            phone.Do("back");
            phone.Tap("Button: Saved Methods");
            phone.WaitFor("Visa ending in 4242*");
            phone.Do("select " + phone.Number("List:") + " 0");
            phone.WaitFor("Card Ending in 4242\n");
        }

        [Fact]
        public void A_new_card_with_a_bad_check_digit_or_month_is_refused_and_a_good_one_pays()
        {
            using var phone = OrderFuel();
            Continue(phone);
            // Company 1 with this number is expected to fail the company match. "1.", "3x" and
            // month "00" are each refused, and the confirm then lists the errors together.
            phone.NewCard(1, "5111111111111111");
            phone.Type("Expiration month (MM)", "1.");
            phone.WaitFor("Label: Invalid month");
            phone.Type("Expiration year (YY)", "3x");
            phone.WaitFor("Label: Invalid year");
            phone.Type("Expiration month (MM)", "00");
            phone.Type("Expiration year (YY)", "30");
            phone.ConfirmPayment();
            var screen = phone.WaitFor("Label: Please correct the information marked in red.");
            Assert.Contains("Label: The card number does not match the card company", screen);
            Assert.Contains("Label: Invalid expiration month", screen);
            // With a new number and month 11, the same confirm is expected to succeed and charge
            // the full total.
            phone.Type("Card number", "4111111111111111");
            phone.Type("Expiration month (MM)", "11");
            phone.ConfirmPayment();
            phone.WaitFor("ALERT Fuel Order Created");
            Assert.Contains("[payment] P1 1001 589.35", phone.ServerLog);
        }

        [Fact]
        public void A_new_bank_account_pays_for_the_order()
        {
            using var phone = OrderFuel();
            Continue(phone);
            phone.Tap("Button: New Bank Account");
            phone.WaitFor("Entry (Routing number)");
            phone.Do("pick " + phone.Number("Picker (Account type)") + " 0");
            // Account type 0, a routing number, an account number and a bank name are expected to
            // be enough to pay.
            phone.Type("Routing number", "011000138");
            phone.Type("Account number", "55512345");
            phone.Type("Bank name", "Harbor Bank");
            phone.ConfirmPayment();
            phone.WaitFor("ALERT Fuel Order Created");
            Assert.Contains("[payment] P1 1001 589.35", phone.ServerLog);
        }

        [Fact]
        public void A_fill_order_is_billed_to_an_account_that_allows_it()
        {
            using var phone = OrderFuel(data =>
            {
                // The balances are zeroed so that the account qualifies to be billed for a fill.
                foreach (var key in new[] { "Balance", "Balance0", "Balance30", "Balance60" }) data["customers"][0][key] = 0;
            });
            // Fill replaces the total with TBD, yet the payment page is expected to show 954.25.
            phone.Toggle("Fill");
            phone.WaitFor("Label: TBD");
            Continue(phone);
            Assert.Contains("Label: Payment Amount: $954.25", phone.Screen);
            // Switching to pay-now and back to leave-at-house keeps the amount. Ordering with
            // payment left at the house is expected to log no payment, FILL as the gallons, and a
            // receipt.
            phone.Toggle("Leave Payment At House");
            phone.Toggle("Pay now by card or bank account");
            Assert.Contains("Label: Payment Amount: $954.25", phone.WaitFor("Label: Payment Amount:"));
            phone.Toggle("Leave Payment At House");
            phone.ConfirmPayment();
            phone.WaitFor("ALERT Fuel Order Created: Your fuel order was created successfully.");
            var log = phone.ServerLog;
            Assert.Contains("\"Gallons\":\"FILL\"", log);
            Assert.DoesNotContain("[payment]", log);
            Assert.Contains("fuel order receipt for 1001", log);
        }
    }
}
