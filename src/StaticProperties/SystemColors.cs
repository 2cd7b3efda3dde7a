/*
 * Holds the app's global theme colors as static properties with built-in defaults. Every setter
 * stores the new color and raises the static GlobalPropertyChanged event, with the property's name
 * and typeof(SystemColors) as the sender. The event is raised even when the value has not changed.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace phoneApp.StaticProperties
{
    public class SystemColors
    {

        /// <summary>
        /// Each default applies until its setter runs. The other colors start from fixed hex codes,
        /// and menu text starts as green.
        /// </summary>
        private static Color _backgroundColor = Color.White;

        public static Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                OnGlobalPropertyChanged("BackgroundColor");
            }
        }

        private static Color _accountInfoColor = Color.FromHex("#9575CD");

        public static Color AccountInfoColor
        {
            get { return _accountInfoColor; }
            set
            {
                _accountInfoColor = value;
                OnGlobalPropertyChanged("AccountInfoColor");
            }
        }

        private static Color _deliveryStatusColor = Color.FromHex("#81C784");

        public static Color DeliveryStatusColor
        {
            get { return _deliveryStatusColor; }
            set
            {
                _deliveryStatusColor = value;
                OnGlobalPropertyChanged("DeliveryStatusColor");
            }
        }

        private static Color _orderFuelColor = Color.FromHex("#28ccc3");

        public static Color OrderFuelColor
        {
            get { return _orderFuelColor; }
            set
            {
                _orderFuelColor = value;
                OnGlobalPropertyChanged("OrderFuelColor");
            }
        }

        private static Color _serviceStatusColor = Color.FromHex("#FF8A65");

        public static Color ServiceStatusColor
        {
            get { return _serviceStatusColor; }
            set
            {
                _serviceStatusColor = value;
                OnGlobalPropertyChanged("ServiceStatusColor");
            }
        }

        private static Color _makePaymentColor = Color.FromHex("#ff6b6b");

        public static Color MakePaymentColor
        {
            get { return _makePaymentColor; }
            set
            {
                _makePaymentColor = value;
                OnGlobalPropertyChanged("MakePaymentColor");
            }
        }

        private static Color _myProfileColor = Color.FromHex("#3F51B5");

        public static Color MyProfileColor
        {
            get { return _myProfileColor; }
            set
            {
                _myProfileColor = value;
                OnGlobalPropertyChanged("MyProfileColor");
            }
        }

        private static Color _menuTextColor = Color.Green;

        public static Color MenuTextColor
        {
            get { return _menuTextColor; }
            set
            {
                _menuTextColor = value;
                OnGlobalPropertyChanged("MenuTextColor");
            }
        }

        /// <summary>
        /// The event starts with an empty delegate, so raising it never hits a null event. Because
        /// the event is private, only code inside this class can subscribe to it.
        /// </summary>
        private static event PropertyChangedEventHandler GlobalPropertyChanged = delegate { };
        /// <summary>
        /// Handlers receive the name string passed in, so each setter passes its own property name,
        /// and a mismatch would report the wrong property.
        /// </summary>
        private static void OnGlobalPropertyChanged(string propertyName)
        {
            GlobalPropertyChanged(typeof(SystemColors), new PropertyChangedEventArgs(propertyName));
        }
    }
}
