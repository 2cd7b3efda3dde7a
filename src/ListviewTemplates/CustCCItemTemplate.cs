/*
 * Holds the bindable state of one list row: text, description, foreground and background colours,
 * an index, a PrimaryVisible flag and a PIDCustomerCreditCard key.
 */
using phoneApp.ViewModels;
using Xamarin.Forms;

namespace phoneApp.ListviewTemplates
{
    public class CustCCItemTemplate : BaseViewModel
    {
        private Color _foregroundColor;
        private Color _backgroundColor;
        private string _text;
        private int _index;
        private string _description;
        private int _pidCustomerCreditcard;
        private bool _primaryVisible;

        public bool PrimaryVisible
        {
            get { return _primaryVisible; }
            // Each notifying setter in this class assigns the value and then calls
            // InvokePropertyChanged with the property's name as a literal string. It does this
            // even when the value is unchanged, and the string must be edited along with any
            // rename.
            set
            {
                _primaryVisible = value;
                InvokePropertyChanged("PrimaryVisible");
            }
        }

        public Color ForegroundColor
        {
            get { return _foregroundColor; }
            set
            {
                _foregroundColor = value;
                InvokePropertyChanged("ForegroundColor");
            }
        }

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                InvokePropertyChanged("BackgroundColor");
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                InvokePropertyChanged("Text");
            }
        }

        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                InvokePropertyChanged("Index");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                InvokePropertyChanged("Description");
            }
        }

        public int PIDCustomerCreditCard
        {
            get { return _pidCustomerCreditcard; }
            // Unlike every other setter in this class, this one calls no InvokePropertyChanged. A
            // change made after the row is shown raises no notification from here.
            set
            {
                _pidCustomerCreditcard = value;
            }
        }
    }
}
