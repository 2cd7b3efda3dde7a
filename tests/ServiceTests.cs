/*
 * Covers the service status page and the requests made from it. ServiceStatus logs in and opens
 * the page, and Choose picks equipment by picker row and waits for text that row shows.
 * FillRequest walks the request form: description, two refused days, an open day, a time and the
 * confirmation switch. Days are computed from today so the tests keep working as time passes, and
 * requests are matched as JSON fragments in the server log. The last test calls the view model's
 * CheckValidDate directly, without starting the app.
 */
using System;
using phoneApp.ViewModels;
using Xunit;

namespace phoneApp.Tests
{
    public class ServiceTests
    {
        static Phone ServiceStatus() => Phone.Open(phone =>
        {
            phone.WaitFor("==== Home ====");
            phone.Tap("Button: Service Status");
            phone.WaitFor("Location #2");
        });

        static string Choose(Phone phone, int equipment, string shown)
        {
            phone.Do("pick " + phone.Number("Picker (Choose equipment)") + " " + equipment);
            return phone.WaitFor(shown);
        }

        /// <summary>The first day from the minimum (two days on) that is not a blocked weekend day.</summary>
        static string OpenDay()
        {
            // If three days on falls on a Saturday, the loop moves two days to the Monday after.
            var day = DateTime.Today.AddDays(3);
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday) day = day.AddDays(1);
            return day.ToString("yyyy-MM-dd");
        }

        static void FillRequest(Phone phone, string description)
        {
            phone.Do("type " + phone.Number("Editor (Description)") + " " + description);
            // The first Saturday from three days on tests the weekend block, and tomorrow tests
            // the minimum. Each must print the refusal before an open day is set.
            var saturday = DateTime.Today.AddDays(3);
            while (saturday.DayOfWeek != DayOfWeek.Saturday) saturday = saturday.AddDays(1);
            phone.Do("date " + phone.Number("Calendar") + " " + saturday.ToString("yyyy-MM-dd"));
            Assert.Contains("! That day cannot be chosen", phone.Output);
            phone.Do("date " + phone.Number("Calendar") + " " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"));
            Assert.Contains("! That day cannot be chosen", phone.Output);
            phone.Do("date " + phone.Number("Calendar") + " " + OpenDay());
            // Time row 1 appears in the request as Afternoon, as a later log check expects. Submit
            // must stay disabled until the confirm switch is on.
            phone.Do("pick " + phone.Number("Picker (Time)") + " 1");
            Assert.Contains("Button: Submit (disabled)", phone.Screen);
            phone.Toggle("I confirm this request");
            phone.Tap("Button: Submit");
        }

        [Fact]
        public void Each_piece_of_equipment_shows_its_details_contract_and_appointment()
        {
            using var phone = ServiceStatus();
            // Row 0 shows a contract, dates and an upcoming appointment but no sign-up offer. Row
            // 1 shows None and no appointment.
            var screen = Choose(phone, 0, "Label: Gold Plan");
            Assert.Contains("Label: 12 Maple Street, Woburn (Basement)", screen);
            Assert.Contains("Label: 03/02/2026", screen);
            Assert.Contains("Label: 09/01/2025", screen);
            Assert.Contains("Next Upcoming Appointment:\n01/14/2027 at 09:00 AM", screen);
            Assert.DoesNotContain("Sign Up for a Service Contract", screen);
            screen = Choose(phone, 1, "Label: Water Heater");
            Assert.Contains("Label: None", screen);
            Assert.DoesNotContain("Next Upcoming Appointment", screen);
        }

        [Fact]
        public void Service_request_takes_an_open_day_and_time_and_is_recorded()
        {
            using var phone = ServiceStatus();
            Choose(phone, 0, "Button: Request Service");
            phone.Tap("Button: Request Service");
            phone.WaitFor("Calendar");
            FillRequest(phone, "No heat upstairs");
            phone.WaitFor("ALERT Success!: You successfully submitted your service request!");
            // The calendar takes yyyy-MM-dd while the request carries MM/dd/yyyy, so the open day
            // is reformatted before the log is searched.
            var day = DateTime.ParseExact(OpenDay(), "yyyy-MM-dd", null).ToString("MM/dd/yyyy");
            // The fragment is matched as one string, so the order of the posted fields counts as
            // well as their values.
            Assert.Contains("\"requestType\":\"9\",\"custNum\":\"1001\",\"FIDCustomerFuel\":\"\",\"FIDCustEquipment\":\"601\",\"FIDServiceContract\":\"\",\"description\":\"No heat upstairs\",\"description2\":\"" + day + " Afternoon\"", phone.ServerLog);
        }

        [Fact]
        public void Tune_up_is_offered_when_the_last_one_is_a_year_old_and_is_recorded()
        {
            using var phone = ServiceStatus();
            var screen = Choose(phone, 1, "Label: Water Heater");
            // The water heater must not offer a tune-up, while row 0 must.
            Assert.DoesNotContain("Request a Tune-Up", screen);
            Choose(phone, 0, "Button: Request a Tune-Up");
            phone.Tap("Button: Request a Tune-Up");
            phone.WaitFor("Calendar");
            // Turning on the confirmation e-mail and typing another address must put that address
            // in the logged request.
            phone.Toggle("Send a confirmation e-mail");
            phone.Type("Email", "other@example.com");
            FillRequest(phone, "Yearly tune-up");
            phone.WaitFor("ALERT Success!: You successfully submitted your tune up request!");
            Assert.Contains("\"requestType\":\"10\"", phone.ServerLog);
            Assert.Contains("\"email\":\"other@example.com\"", phone.ServerLog);
        }

        [Fact]
        public void Contract_sign_up_offers_the_equipment_type_contracts_and_shows_their_documents()
        {
            using var phone = ServiceStatus();
            Choose(phone, 1, "Button: Sign Up for a Service Contract");
            phone.Tap("Button: Sign Up for a Service Contract");
            var screen = phone.WaitFor("Picker (Choose a contract)");
            // The contract picker must list exactly the two contracts for the chosen equipment,
            // printed as index=name pairs.
            Assert.Contains("{0=Water Heater Care; 1=Water Heater Basic}", screen);
            phone.Do("pick " + phone.Number("Picker (Choose a contract)") + " 1");
            phone.Tap("Label: View the contract description");
            phone.WaitFor("A yearly flush and inspection of your water heater.");
            phone.Do("back");
            phone.Do("pick " + phone.Number("Picker (Choose a contract)") + " 0");
            phone.Tap("Label: View the contract description");
            screen = phone.WaitFor("WebView: ");
            // Contract 1 shows its description as text, while contract 0 opens a WebView. Its path
            // is read from after the 9 characters of the prefix to the end of the line, and the
            // file must start with the PDF header.
            var file = screen.Substring(screen.IndexOf("WebView: ") + 9).Split('\n')[0];
            Assert.EndsWith("water-heater-care.pdf", file);
            Assert.StartsWith("%PDF-", System.IO.File.ReadAllText(file));
            phone.Do("back");
            phone.Toggle("I confirm this request");
            phone.Tap("Button: Submit");
            phone.WaitFor("ALERT Success!");
            Assert.Contains("\"requestType\":\"2\",\"custNum\":\"1001\",\"FIDCustomerFuel\":\"\",\"FIDCustEquipment\":\"602\",\"FIDServiceContract\":\"2\"", phone.ServerLog);
        }

        [Theory]
        [InlineData("2026-12-14", "67", true)]
        [InlineData("2026-12-20", "67", false)]
        [InlineData("2026-12-16", "1,3", false)]
        [InlineData("2026-12-20", "", true)]
        public void CheckValidDate_blocks_the_weekdays_the_setting_lists(string day, string blocked, bool valid)
        {
            // A day refused when the string is 67 is accepted when it is empty.
            Assert.Equal(valid, new ServiceStatusViewModel().CheckValidDate(DateTime.Parse(day), blocked));
        }
    }
}
