using System;
using Xamarin.Forms;

namespace phoneApp.CustomRenderer
{
    public class TransitionNavigationPage : NavigationPage
    {
        /// <summary>
        /// Defaults to SlideFromLeft. The binding mode is two-way, so a value set on the page flows
        /// back to the bound source.
        /// </summary>
        public static readonly BindableProperty TransitionTypeProperty = BindableProperty.Create("TransitionType", typeof(TransitionType), typeof(TransitionNavigationPage), TransitionType.SlideFromLeft, BindingMode.TwoWay);
        public TransitionType TransitionType
        {
            get { return (TransitionType)GetValue(TransitionTypeProperty); }
            set { SetValue(TransitionTypeProperty, value); }
        }

        public TransitionNavigationPage() : base()
        {
        }

        public TransitionNavigationPage(Page root) : base(root)
        {
        }

        /// <summary>
        /// Lets a view model's animation for the named page move the shown page there, as
        /// BillingView does: the transition is set, the new page pushed, the old one removed.
        /// Nothing happens when the page is not hosted in a TransitionNavigationPage.
        /// </summary>
        public static void SubscribeSwipe(Page page, string name, Func<Page> create)
        {
            MessagingCenter.Subscribe<ViewModels.BaseViewModel, TransitionType>(page, name, (sender, arg) =>
            {
                if (page.Parent is TransitionNavigationPage transitionNavigationPage)
                {
                    transitionNavigationPage.TransitionType = arg;
                    page.Navigation.PushAsync(create());
                    MessagingCenter.Unsubscribe<ViewModels.BaseViewModel, TransitionType>(page, name);
                    page.Navigation.RemovePage(page);
                    transitionNavigationPage.TransitionType = TransitionType.Flip;
                }
            });
        }
    }
}
