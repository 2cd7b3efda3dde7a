/*
 * Checks that a customer login has no Customer Search button while a staff login does. It also
 * checks that the search lists matching rows by last name, city or customer number. Search clears
 * the form, types into the entry after the named label, and reads the screen after a fixed pause.
 */
using Xunit;

namespace phoneApp.Tests
{
    public class CustomerSearchTests
    {
        static string Search(Phone phone, string field, string text)
        {
            phone.Tap("Button: Clear");
            // Number gives the label's position on screen, and the entry is addressed as the next
            // element, at that position plus 1.
            phone.Do("type " + (phone.Number("Label: " + field) + 1) + " " + text);
            phone.Tap("Button: Show Customers");
            // A fixed pause instead of WaitFor lets the empty search be checked too, since its
            // screen ends right after "List:" with no text to wait for.
            System.Threading.Thread.Sleep(1000);
            return phone.Screen;
        }

        [Fact]
        public void Staff_search_by_last_name_city_and_number_lists_the_matching_customers()
        {
            using var phone = new Phone();
            phone.Login("jane@example.com", "Heating#Oil2026");
            Assert.DoesNotContain("Customer Search", phone.WaitFor("==== Home ===="));
            phone.Tap("Toolbar: Logout");
            phone.WaitFor("Button: Login");
            phone.Login("staff@example.com", "Dispatch#Desk2026");
            phone.WaitFor("==== Home ====");
            phone.Tap("Button: Customer Search");
            phone.WaitFor("Button: Show Customers");
            Search(phone, "Last Name", "doe");
            // The search text is lower case yet is expected to match, and one customer number can
            // show two rows, told apart by the second column.
            var screen = phone.WaitFor("1006 | 1 | Mary | Doe | 5 Elm Street | Reading");
            Assert.Contains("0: 1001 | 1 | Jane | Doe | 12 Maple Street | Woburn", screen);
            Assert.Contains("1: 1001 | 2 | Jane | Doe", screen);
            Search(phone, "City", "Lexington");
            screen = phone.WaitFor("1003 | 1 | Sam | Lee | 88 Pine Lane | Lexington");
            Assert.DoesNotContain("Jane", screen);
            Search(phone, "Customer Number", "1002");
            phone.WaitFor("0: 1002 | 1 | Sam | Lee | 4 Oak Road | Burlington");
            Assert.EndsWith("List:\n", Search(phone, "Last Name", "Nobody"));
        }
    }
}
