/*
 * Checks BaseViewModel directly, without a Phone. It covers the email and password validators,
 * IsNotBusy mirroring IsBusy, and a named navigation animation reaching a MessagingCenter
 * subscriber.
 */
using phoneApp.CustomRenderer;
using phoneApp.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace phoneApp.Tests
{
    public class BaseViewModelTests
    {
        /// <summary>
        /// xUnit builds a new test-class instance for each test, so each test gets its own view
        /// model.
        /// </summary>
        readonly BaseViewModel viewModel = new BaseViewModel();

        /// <summary>
        /// Several addresses joined by semicolons pass only when each part is well formed; a domain
        /// with no suffix after a dot, and null, are both rejected.
        /// </summary>
        [Theory]
        [InlineData("jane.doe@example.com", true)]
        [InlineData("jane+oil@example.info", true)]
        [InlineData("a@example.com;b@example.org", true)]
        [InlineData("a@example.com;not-an-address", false)]
        [InlineData("jane.doe@example", false)]
        [InlineData(null, false)]
        public void CheckValidEmail_accepts_only_well_formed_addresses(string value, bool valid)
        {
            Assert.Equal(valid, viewModel.CheckValidEmail(value));
        }

        /// <summary>
        /// The cases isolate one rule each: seven characters is too short, and the eight-character
        /// cases fail when a digit, a lower-case letter or an upper-case letter is missing.
        /// </summary>
        [Theory]
        [InlineData("Abcdef1", false)]
        [InlineData("Abcdefgh", false)]
        [InlineData("abcdefg1", false)]
        [InlineData("ABCDEFG1", false)]
        [InlineData("Abcdefg1", true)]
        [InlineData(null, false)]
        public void CheckPassword_needs_length_digit_upper_and_lower(string password, bool valid)
        {
            Assert.Equal(valid, viewModel.CheckPassword(password));
        }

        [Fact]
        public void IsNotBusy_follows_IsBusy()
        {
            // IsNotBusy is expected to be false on a new view model, before IsBusy has been set.
            Assert.False(viewModel.IsNotBusy);
            viewModel.IsBusy = false;
            Assert.True(viewModel.IsNotBusy);
            viewModel.IsBusy = true;
            Assert.False(viewModel.IsNotBusy);
        }

        [Fact]
        public void Navigation_animation_reaches_the_page_subscribed_under_its_name()
        {
            var page = new object();
            TransitionType? received = null;
            // The subscriber is a fresh object and the message name is "BillingView", which
            // matches the name passed to Flip.
            MessagingCenter.Subscribe<BaseViewModel, TransitionType>(page, "BillingView", (sender, type) => received = type);
            try
            {
                viewModel.Flip("BillingView");
            }
            finally
            {
                // MessagingCenter is process-wide, so the subscription is removed in finally, even
                // if Flip throws, to keep it from reaching other tests.
                MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(page, "BillingView");
            }
            // If no message arrived, received stays null and this assertion fails.
            Assert.Equal(TransitionType.Flip, received);
        }
    }
}
