/*
 * Checks the delivery status page. It covers each tank's details chosen from a picker, hiding the
 * monitor level and the delivery estimate, the policy text, the automatic delivery request, and
 * delivery history. DeliveryStatus sets the first tank's monitor reading to one hour old before
 * applying a test's own change, then opens the status page. Choose picks a tank by index and
 * returns the screen once the given text shows.
 */
using System;
using System.Text.Json.Nodes;
using Xunit;

namespace phoneApp.Tests
{
    public class DeliveryTests
    {
        /// <summary>Jane's delivery status page, with the basement tank's monitor read an hour ago.</summary>
        static Phone DeliveryStatus(Action<JsonObject> change = null) => Phone.Open(phone =>
        {
            phone.WaitFor("==== Home ====");
            phone.Tap("Button: Delivery Status");
            phone.WaitFor("Location #2");
        }, data =>
        {
            // The "s" format writes a sortable local timestamp; a reading one hour old is expected
            // to be recent enough for the level to be shown.
            data["tanks"][0]["customerTankMonitor"]["LastReadingDate"] = DateTime.Now.AddHours(-1).ToString("s");
            change?.Invoke(data);
        });

        static string Choose(Phone phone, int tank, string shown)
        {
            phone.Do("pick " + phone.Number("Picker (Choose a tank)") + " " + tank);
            return phone.WaitFor(shown);
        }

        [Fact]
        public void Each_tank_shows_its_location_fuel_price_dates_plan_and_monitor_level()
        {
            // AllowautoInv is turned on for the second tank, yet that tank is still expected to
            // offer no automatic delivery request.
            using var phone = DeliveryStatus(data => data["tanks"][1]["AllowautoInv"] = true);
            var screen = Choose(phone, 0, "Label: 118 Gallons");
            Assert.Contains("Label: 12 Maple Street, Woburn (Basement)", screen);
            Assert.Contains("Label: Heating Oil", screen);
            Assert.Contains("Label: $3.8990", screen);
            Assert.Contains("Label: 10/15/2026", screen);
            Assert.DoesNotContain("Next Estimated Delivery", screen);
            Assert.DoesNotContain("Special Pricing Plan", screen);
            // The picker's items appear as index=text pairs separated by semicolons.
            Assert.Contains("0=Heating Oil - 12 Maple Street, Woburn (Basement) - Location #1;", screen);
            screen = Choose(phone, 1, "Label: Price Cap 2026");
            Assert.Contains("Label: Propane", screen);
            // The "[" on the next line means the estimate label is followed directly by another
            // element, its value.
            Assert.Contains("Label: Next Estimated Delivery:\n[", screen);
            Assert.Contains("Label: 01/12/2027", screen);
            Assert.DoesNotContain("118 Gallons", screen);
            Assert.DoesNotContain("Button: Request Automatic Delivery", screen);
        }

        [Fact]
        public void An_old_monitor_reading_and_setting_64_off_hide_the_level_and_the_estimate()
        {
            using var phone = DeliveryStatus(data =>
            {
                // A reading four days old is expected to hide the gallons, and setting 64 at "0"
                // is expected to hide the second tank's estimated delivery.
                data["tanks"][0]["customerTankMonitor"]["LastReadingDate"] = DateTime.Now.AddDays(-4).ToString("s");
                foreach (var setting in data["SystemSetting"].AsArray())
                    if ((int)setting["PIDSystemSettings"] == 64) setting["SettingValue"] = "0";
            });
            var screen = Choose(phone, 0, "Label: 10/15/2026");
            Assert.DoesNotContain("Gallons", screen);
            screen = Choose(phone, 1, "Label: Price Cap 2026");
            Assert.DoesNotContain("Next Estimated Delivery", screen);
        }

        [Fact]
        public void The_delivery_policy_link_shows_the_policy()
        {
            using var phone = DeliveryStatus();
            phone.Tap("Label: Delivery Policy");
            phone.WaitFor("Deliveries are scheduled by our dispatch team.");
        }

        [Fact]
        public void Automatic_delivery_request_needs_confirming_and_is_recorded()
        {
            using var phone = DeliveryStatus();
            Choose(phone, 0, "Button: Request Automatic Delivery");
            phone.Tap("Button: Request Automatic Delivery");
            phone.WaitFor("Label: I confirm this request");
            // Submit is expected to stay disabled until the request is confirmed.
            Assert.Contains("Button: Submit (disabled)", phone.Screen);
            CloseRequest(phone);
            phone.Tap("Button: Request Automatic Delivery");
            phone.WaitFor("Label: I confirm this request");
            // Toggling the first switch shown as off turns it on, so the same "Switch: off" lookup
            // after typing the email reaches a different switch.
            phone.Do("toggle " + phone.Number("Switch: off"));
            phone.Type("Email", "jane@example.com");
            phone.Do("toggle " + phone.Number("Switch: off"));
            phone.Tap("Button: Submit");
            phone.WaitFor("ALERT Success!: You successfully submitted your auto delivery request!");
            // The request is expected in the server log with request type 1, the customer number
            // and the tank's fuel id 701.
            Assert.Contains("\"requestType\":\"1\",\"custNum\":\"1001\",\"FIDCustomerFuel\":\"701\"", phone.ServerLog);
            phone.Do("answer OK");
            CloseRequest(phone);
        }

        /// <summary>Close folds the request box and brings the request button back.</summary>
        static void CloseRequest(Phone phone)
        {
            // Close is expected to hide the confirmation and bring back the request button, which
            // lets the test repeat the request.
            phone.Tap("Button: Close");
            var screen = phone.WaitFor("Button: Request Automatic Delivery");
            Assert.DoesNotContain("I confirm this request", screen);
        }

        [Fact]
        public void Delivery_history_lists_the_deliveries_and_yearly_totals_or_says_there_is_none()
        {
            using var phone = DeliveryStatus();
            Choose(phone, 0, "Button: Delivery History");
            phone.Tap("Button: Delivery History");
            var screen = phone.WaitFor("Label: This year:");
            // History rows read date, gallons, description and price per gallon.
            Assert.Contains("0: 10/15/2026 | 142.3 | Heating Oil delivery | $3.899", screen);
            Assert.Contains("Heating Oil delivery", screen);
            Assert.Contains("310.3", screen);
            Assert.Contains("Label: 1184.65", screen);
            phone.Do("back");
            Choose(phone, 1, "Label: Price Cap 2026");
            phone.Tap("Button: Delivery History");
            // A tank with no deliveries is expected to show a "No History" alert instead, and
            // answering OK returns to the status page.
            phone.WaitFor("No History");
            phone.Do("answer OK");
            phone.WaitFor("==== Delivery Status ====");
        }
    }
}
