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
    }
}
