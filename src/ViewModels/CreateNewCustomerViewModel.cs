/*
 * Shows an optional system message on the create-customer screen and returns to the root page when
 * its command runs. LoadCreateLogin shows the message only when it is neither null nor empty.
 */
using Prism.Commands;
using Xamarin.Forms;

namespace phoneApp.ViewModels
{
	public class CreateNewCustomerViewModel : BaseViewModel
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		public DelegateCommand CreateNewCustomerCommand => new DelegateCommand(CreateNewCustomer);

		public CreateNewCustomerViewModel()
		{
		}

		public void LoadCreateLogin(string systemMessage)
		{
			if (systemMessage != null && systemMessage != "")
			{
				ScreenSystemMessage = systemMessage;
				ScreenSystemMessageVisible = true;
			}
			else {
				ScreenSystemMessageVisible = false;
			}
		}

		private void CreateNewCustomer()
		{
			Application.Current.MainPage.Navigation.PopToRootAsync();
		}
	}
}
