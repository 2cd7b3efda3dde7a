/*
 * Holds the bindable state of one transaction-history row: twelve text fields, three colours,
 * three visibility flags, an index and an Identifier. Every amount, count and date is kept as a
 * string, so values arrive already formatted and this class does no arithmetic or parsing. Each
 * setter except Identifier's stores the value and calls InvokePropertyChanged with the property's
 * literal name.
 */
using phoneApp.ViewModels;
using Xamarin.Forms;

namespace phoneApp.ListviewTemplates
{
    public class TransactionHistoryTemplate : BaseViewModel
    {
        /// <summary>
        /// These twelve fields are plain strings. An empty or null value is stored and announced as
        /// it is, with no validation.
        /// </summary>
        private string _date;
        private string _id;
        private string _description;
        private string _runningTotal;
        private string _locNum;
        private string _quantity;
        private string _refNum;
        private string _price;
        private string _subTotal;
        private string _tax;
        private string _saleTotal;
        private string _paymentTotal;
        /// <summary>
        /// There are three colours: one foreground and two independent backgrounds, BackgroundColor
        /// and BackgroundColor2.
        /// </summary>
        private Color _foregroundColor;
        private Color _backgroundColor;
        private Color _backgroundColor2;
        private int _index;
        private int _identifier;
        /// <summary>
        /// All three flags default to false, so CellVisible, SubTotalVisible and PaymentVisible
        /// stay false on a new row until a setter assigns them.
        /// </summary>
        private bool _cellVisible;
        private bool _subTotalVisible;
        private bool _paymentVisible;

        public bool CellVisible
        {
            get { return _cellVisible; }
            // The visibility flags notify like the text properties, so toggling one after the row
            // is bound raises a change under its own name.
            set
            {
                _cellVisible = value;
                InvokePropertyChanged("CellVisible");
            }
        }

        public bool SubTotalVisible
        {
            get { return _subTotalVisible; }
            set
            {
                _subTotalVisible = value;
                InvokePropertyChanged("SubTotalVisible");
            }
        }

        public bool PaymentVisible
        {
            get { return _paymentVisible; }
            set
            {
                _paymentVisible = value;
                InvokePropertyChanged("PaymentVisible");
            }
        }

        public string Date
        {
            get { return _date; }
            set
            {
                _date = value;
                InvokePropertyChanged("Date");
            }
        }

        /// <summary>
        /// ID is text and separate from the integer Identifier; the two are set independently.
        /// </summary>
        public string ID
        {
            get { return _id; }
            set
            {
                _id = value;
                InvokePropertyChanged("ID");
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

        /// <summary>
        /// RunningTotal is text, like SubTotal, SaleTotal and PaymentTotal below. Comparing or
        /// summing these values needs parsing outside this class.
        /// </summary>
        public string RunningTotal
        {
            get { return _runningTotal; }
            set
            {
                _runningTotal = value;
                InvokePropertyChanged("RunningTotal");
            }
        }

        public string LocNum
        {
            get { return _locNum; }
            set
            {
                _locNum = value;
                InvokePropertyChanged("LocNum");
            }
        }

        public string Quantity
        {
            get { return _quantity; }
            set
            {
                _quantity = value;
                InvokePropertyChanged("Quantity");
            }
        }

        public string RefNum
        {
            get { return _refNum; }
            set
            {
                _refNum = value;
                InvokePropertyChanged("RefNum");
            }
        }

        public string Price
        {
            get { return _price; }
            set
            {
                _price = value;
                InvokePropertyChanged("Price");
            }
        }

        /// <summary>
        /// SubTotal and PaymentTotal each have a matching flag, SubTotalVisible and PaymentVisible,
        /// which is set separately. Setting the text does not change the flag.
        /// </summary>
        public string SubTotal
        {
            get { return _subTotal; }
            set
            {
                _subTotal = value;
                InvokePropertyChanged("SubTotal");
            }
        }

        public string Tax
        {
            get { return _tax; }
            set
            {
                _tax = value;
                InvokePropertyChanged("Tax");
            }
        }

        public string SaleTotal
        {
            get { return _saleTotal; }
            set
            {
                _saleTotal = value;
                InvokePropertyChanged("SaleTotal");
            }
        }

        public string PaymentTotal
        {
            get { return _paymentTotal; }
            set
            {
                _paymentTotal = value;
                InvokePropertyChanged("PaymentTotal");
            }
        }

        public Color ForegroundColor
        {
            get => _foregroundColor;
            set
            {
                _foregroundColor = value;
                InvokePropertyChanged("ForegroundColor");
            }
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                InvokePropertyChanged("BackgroundColor");
            }
        }

        /// <summary>
        /// BackgroundColor2 is independent of BackgroundColor, and setting one never changes the
        /// other.
        /// </summary>
        public Color BackgroundColor2
        {
            get => _backgroundColor2;
            set
            {
                _backgroundColor2 = value;
                InvokePropertyChanged("BackgroundColor2");
            }
        }

        /// <summary>
        /// Index is an int that defaults to zero and is announced on change, unlike Identifier.
        /// </summary>
        public int Index
        {
            get => _index;
            set
            {
                _index = value;
                InvokePropertyChanged("Index");
            }
        }

        public int Identifier
        {
            get => _identifier;
            // Identifier is stored without calling InvokePropertyChanged, so changing it after
            // binding raises no notification from this setter.
            set
            {
                _identifier = value;
            }
        }
    }
}
