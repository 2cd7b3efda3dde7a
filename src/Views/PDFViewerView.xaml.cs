using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PDFViewerView : ContentPage
    {
        /// <summary>
        /// Shows either a PDF whose location is the description string or the description as plain
        /// text, and makes only one of the two views visible.
        /// </summary>
        public PDFViewerView(string description, bool isPDF)
        {
            // The named XAML elements are assigned here, so this call must come before any line
            // that sets them.
            InitializeComponent();

            if (isPDF)
            {
                pdfView.Uri = description;
                pdfView.IsVisible = true;
                DescriptionFrame.IsVisible = false;
            }
            else
            {
                ContractDescription.Text = description;
                pdfView.IsVisible = false;
                DescriptionFrame.IsVisible = true;
            }
        }

        public async Task LoadPDF()
        {
        }
    }
}
