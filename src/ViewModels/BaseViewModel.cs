/*
 * Base view model holding the property notification, busy state, background colour and system
 * message banner that subclasses bind to. Setters raise PropertyChanged through
 * InvokePropertyChanged, directly or through SetProperty, which skips equal values. The animation
 * methods send a MessagingCenter message keyed by a page name with a transition type. The
 * validation helpers check email lists, passwords and card expiry.
 */
using Prism.Navigation;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Xamarin.Forms;
using phoneApp.Models;
using GalaSoft.MvvmLight.Messaging;
using phoneApp.Services;
using System.Net.Http;
using System.Runtime.CompilerServices;
using phoneApp.CustomRenderer;

namespace phoneApp.ViewModels
{
    public class BaseViewModel : BindableObject, INotifyPropertyChanged
    {
        public const string TitlePropertyName = "Title";
        public const string SubtitlePropertyName = "Subtitle";
        public const string IconPropertyName = "Icon";
        public const string CanLoadMorePropertyName = "CanLoadMore";
        private string _ScreenSystemMessage;
        private bool _ScreenSystemMessageVisible;
        private bool _newPasswordRequirementsVisible;

        /// <summary>
        /// The field initializer's white is replaced here by the shared system background;
        /// subclasses such as AccountInfoViewModel may replace it again from settings.
        /// </summary>
        public BaseViewModel()
        {         
            SystemBackground = StaticProperties.SystemColors.BackgroundColor;
        }

        public string ScreenSystemMessage
        {
            get => _ScreenSystemMessage;
            set
            {
                _ScreenSystemMessage = value;
                InvokePropertyChanged("ScreenSystemMessage");
            }
        }

        public bool ScreenSystemMessageVisible
        {
            get => _ScreenSystemMessageVisible;
            set
            {
                _ScreenSystemMessageVisible = value;
                InvokePropertyChanged("ScreenSystemMessageVisible");
            }
        }

        public bool NewPasswordRequirementsVisible
        {
            get => _newPasswordRequirementsVisible;
            set
            {
                _newPasswordRequirementsVisible = value;
                InvokePropertyChanged("NewPasswordRequirementsVisible");
            }
        }

        Color _systemBackground = Color.FromHex("#FFFFFF");
        public Color SystemBackground { get => _systemBackground; set { _systemBackground = value; InvokePropertyChanged("SystemBackground"); } }

        bool _isBusy = true;
        /// <summary>
        /// Starts true. Each set raises IsBusy even when the value is unchanged and sets IsNotBusy
        /// to the opposite. IsNotBusy notifies only when it actually flips.
        /// </summary>
        public bool IsBusy { get => _isBusy; set { _isBusy = value; InvokePropertyChanged("IsBusy"); IsNotBusy = !value; } }

        string title = string.Empty;
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value, TitlePropertyName);
        }

        string subtitle = string.Empty;
        public string Subtitle
        {
            get => subtitle;
            set => SetProperty(ref subtitle, value, SubtitlePropertyName);
        }

        string icon = null;
        public string Icon
        {
            get => icon;
            set => SetProperty(ref icon, value, IconPropertyName);
        }

        Color _activityColor = Color.Red;
        public Color ActivityColor { get => _activityColor; set { _activityColor = value; InvokePropertyChanged("ActivityColor"); } }

        bool isNotBusy = false;
        public bool IsNotBusy
        {
            get { return isNotBusy; }
            // The name argument is filled in by CallerMemberName, so notifications go out as
            // "IsNotBusy".
            private set { SetProperty(ref isNotBusy, value); }
        }

        bool canLoadMore = true;
        public bool CanLoadMore
        {
            get => canLoadMore;
            set => SetProperty(ref canLoadMore, value, CanLoadMorePropertyName);
        }

        /// <summary>
        /// Returns false without notifying when the new value equals the stored one under the
        /// default comparer. Otherwise it stores the value, runs onChanged, and only then raises
        /// PropertyChanged.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value)) return false;

            backingStore = value;
            onChanged?.Invoke();
            InvokePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Hides the event inherited from BindableObject. Because the class lists
        /// INotifyPropertyChanged again, handlers attached through the interface, as bindings do,
        /// go to this event, which InvokePropertyChanged raises.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void InvokePropertyChanged([CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #region NavigationAnimation
        /// <summary>
        /// Each animation method sends the given string as the MessagingCenter key, so a subscriber
        /// must listen on that page name and BaseViewModel as the sender type.
        /// </summary>
        public void Fade(string message)
        {
            MessagingCenter.Send<BaseViewModel, TransitionType>(this, message, TransitionType.Fade);
        }
        public void Flip(string message)
        {
            MessagingCenter.Send<BaseViewModel, TransitionType>(this, message, TransitionType.Flip);
        }
        public void Scale(string message)
        {
            MessagingCenter.Send<BaseViewModel, TransitionType>(this, message, TransitionType.Scale);
        }
        public void SlideFromLeft(string message)
        {
            MessagingCenter.Send<BaseViewModel, TransitionType>(this, message, TransitionType.SlideFromLeft);
        }
        public void SlideFromRight(string message)
        {
            MessagingCenter.Send<BaseViewModel, TransitionType>(this, message, TransitionType.SlideFromRight);
        }
        public void SlideFromTop(string message)
        {
            MessagingCenter.Send<BaseViewModel, TransitionType>(this, message, TransitionType.SlideFromTop);
        }
        public void SlideFromBottom(string message)
        {
            MessagingCenter.Send<BaseViewModel, TransitionType>(this, message, TransitionType.SlideFromBottom);
        }
        #endregion
        #region CheckValue
        public Boolean CheckValidEmail(String value)
        {
            if (value == null)
            {
                return false;
            }
            var EmailArray = value.Split(';');
            Boolean ValidEmail = true;
            foreach (var Email in EmailArray)
            {
                var EmailMatch = new System.Text.RegularExpressions.Regex(@"^([\w\.\-\+]+)@([\w\-]+)((\.(\w){2,})+)$");
                if (!EmailMatch.Match(Email).Success)
                {
                    ValidEmail = false;
                }
            }
            return ValidEmail;
        }

        /// <summary>
        /// Needs at least 8 characters with at least one digit, one upper case and one lower case
        /// letter. For example, "Passw0rd" passes and "password1" fails for lack of an upper case
        /// letter.
        /// </summary>
        public Boolean CheckPassword(String password)
        {
            if (password == null || password.Length < 8)
            {
                return false;
            }
            Boolean containsDigit = false;
            Boolean containsUpper = false;
            Boolean containsLower = false;
            foreach (char c in password)
            {
                if (char.IsDigit(c))
                {
                    containsDigit = true;
                }
            }
            if (!containsDigit)
            {
                return false;
            }
            foreach (char c in password)
            {
                if (char.IsUpper(c))
                {
                    containsUpper = true;
                }
            }
            if (!containsUpper)
            {
                return false;
            }
            foreach (char c in password)
            {
                if (char.IsLower(c))
                {
                    containsLower = true;
                }
            }
            if (!containsLower)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A two-digit card year before the current one, or the current year with a month already
        /// past, is expired. A year that is not a number throws.
        /// </summary>
        public Boolean CheckCardExpired(String year, String month)
        {
            // The current year as two digits. A four-digit card year such as "2030" parses larger
            // than that, so it never counts as expired.
            int currentYear = int.Parse(DateTime.Now.ToString("yy"));
            // A month that does not parse makes the same-year test false, so the card is treated
            // as not expired.
            return int.Parse(year) < currentYear || int.Parse(year) == currentYear && int.TryParse(month, out int expiredMonth) && expiredMonth < DateTime.Now.Month;
        }
        #endregion
        #region RemovesHTML
        public String RemoveHTML(String input)
        {
            return input;
        }
        #endregion
        /// <summary>
        /// Looks up the message by its id on the login model and shows it when the text is neither
        /// null nor empty. Otherwise the banner is hidden, but its previous text stays in
        /// ScreenSystemMessage.
        /// </summary>
        public void UpdateSystemMessage(LoginModel _loginModel, int PIDSystemMessage)
        {
            if (_loginModel.GetSystemMessage(PIDSystemMessage).Message != null && _loginModel.GetSystemMessage(PIDSystemMessage).Message != "")
            {
                ScreenSystemMessage = _loginModel.GetSystemMessage(PIDSystemMessage).Message;
                ScreenSystemMessageVisible = true;
            }
            else
            {
                ScreenSystemMessageVisible = false;
            }
        }
    }
}
