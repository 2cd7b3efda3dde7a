/*
 * Holds the bindable state of one list row: name, description, two colours, an index and an
 * integer Identifier.
 */
using phoneApp.ViewModels;
using Xamarin.Forms;

namespace phoneApp.ListviewTemplates
{
    /// <summary>
    /// Uses BaseViewModel's InvokePropertyChanged and adds no logic beyond plain backing fields.
    /// </summary>
    public class ListviewItemTemplate : BaseViewModel
    {
        private string _name;
        private string _description;
        private Color _foregroundColor;
        private Color _backgroundColor;
        private int _index;
        private int _identifier;

        public string Name
        {
            get => _name;
            // Each setter stores the value and then calls InvokePropertyChanged with a literal
            // name that has to match the property. There is no check for an unchanged value.
            set
            {
                _name = value;
                InvokePropertyChanged("Name");
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                InvokePropertyChanged("Description");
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
            // Identifier notifies like the rest of this class, unlike the same-named property in
            // TransactionHistoryTemplate.
            set
            {
                _identifier = value;
                InvokePropertyChanged("Identifier");
            }
        }
    }
}
