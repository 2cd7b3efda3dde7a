using Xamarin.Forms;

namespace OpenPdf
{
    /// <summary>
    /// A WebView that shows the document at Uri; IsPdf tells the platform renderer to draw it as a PDF.
    /// </summary>
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(CustomWebView), default(string));

        public static readonly BindableProperty IsPdfProperty = BindableProperty.Create(nameof(IsPdf), typeof(bool), typeof(CustomWebView), false);

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public bool IsPdf
        {
            get { return (bool)GetValue(IsPdfProperty); }
            set { SetValue(IsPdfProperty, value); }
        }
    }
}
