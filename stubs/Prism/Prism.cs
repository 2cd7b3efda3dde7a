// Stand-in for Prism (Prism.Forms + Prism.Unity.Forms), which is not served here.
// Only the members phoneApp calls: platform initializer, page registration, absolute navigation,
// DelegateCommand and the ViewModelLocator that wires a page to its view model by name.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>What the platform project hands to the app to add its own registrations.</summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(Ioc.IContainerRegistry containerRegistry);
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterForNavigation<TView>(string name = null) where TView : Page;
    }
}

namespace Prism.Navigation
{
    public interface INavigationService
    {
        Task NavigateAsync(string name);
    }
}

namespace Prism.Unity
{
    using Prism.Ioc;
    using Prism.Navigation;

    /// <summary>Application base: registers the pages, then lets the app navigate to its first page.</summary>
    public abstract class PrismApplication : Application
    {
        readonly PageRegistry registry = new PageRegistry();

        protected INavigationService NavigationService { get; }

        protected PrismApplication(IPlatformInitializer initializer)
        {
            NavigationService = new PageNavigationService(this, registry);
            RegisterTypes(registry);
            initializer?.RegisterTypes(registry);
            OnInitialized();
        }

        protected abstract void OnInitialized();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        class PageRegistry : IContainerRegistry
        {
            public readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();

            public void RegisterForNavigation<TView>(string name = null) where TView : Page
                => Pages[name ?? typeof(TView).Name] = typeof(TView);
        }

        class PageNavigationService : INavigationService
        {
            readonly Application app;
            readonly PageRegistry registry;

            public PageNavigationService(Application app, PageRegistry registry)
            {
                this.app = app;
                this.registry = registry;
            }

            /// <summary>Only absolute paths ("/A/B"): each segment is a registered page; a navigation
            /// page holds the next segment as its root, any other page ends the path.</summary>
            public Task NavigateAsync(string name)
            {
                // Prism's NavigateAsync also takes relative paths and returns a navigation result;
                // this one throws on anything not starting with a slash.
                if (!name.StartsWith("/"))
                    throw new NotSupportedException("Only absolute navigation is supported: " + name);
                var segments = new Queue<string>(name.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
                app.MainPage = Create(segments);
                return Task.CompletedTask;
            }

            Page Create(Queue<string> segments)
            {
                var segment = segments.Dequeue();
                if (!registry.Pages.TryGetValue(segment, out var type))
                    throw new KeyNotFoundException("No page registered for navigation under the name " + segment);
                // A navigation page followed by more segments is built with the rest of the path
                // as its root, so its type needs a constructor taking a Page.
                if (typeof(NavigationPage).IsAssignableFrom(type) && segments.Count > 0)
                    return (Page)Activator.CreateInstance(type, Create(segments));
                var page = (Page)Activator.CreateInstance(type);
                if (segments.Count > 0 && page is NavigationPage navigationPage)
                    navigationPage.PushAsync(Create(segments));
                return page;
            }
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action execute;
        readonly Func<bool> canExecute;

        /// <summary>
        /// Prism's DelegateCommand throws on a null canExecute, but here null means the command can
        /// always execute.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}

namespace Prism.Mvvm
{
    /// <summary>Sets a page's BindingContext to phoneApp.ViewModels.&lt;PageName&gt;Model, if that type exists.</summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireChanged);

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        static void OnAutowireChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(newValue is bool wire) || !wire)
                return;
            var viewType = bindable.GetType();
            var viewNamespace = viewType.Namespace ?? "";
            var rootNamespace = viewNamespace.EndsWith(".Views") ? viewNamespace.Substring(0, viewNamespace.Length - ".Views".Length) : viewNamespace;
            // Prism adds "ViewModel" unless the view name ends in "View" and resolves the type
            // from its container; here "Model" is always added and the type needs a parameterless
            // constructor.
            var viewModelType = viewType.Assembly.GetType(rootNamespace + ".ViewModels." + viewType.Name + "Model");
            if (viewModelType != null)
                bindable.BindingContext = Activator.CreateInstance(viewModelType);
        }
    }
}
