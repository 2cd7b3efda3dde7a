// Phone-platform stand-in: the text screen. Prints the shown page (title, toolbar items and each
// visible element, numbered) and any pending alert or action sheet, and carries out the commands
// read from standard input as taps and typing on a phone would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public class Screen
    {
        /// <summary>Set on a page when it is shown; LoginView loads its data when it changes.</summary>
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(object), typeof(Screen), null);

        /// <summary>
        /// Focus is set through the internal IsFocused key, which on a phone only the native
        /// control's renderer sets.
        /// </summary>
        static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);

        static readonly PropertyInfo PlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

        readonly MainThread main;
        readonly List<object> pending = new List<object>();
        List<object> elements = new List<object>();
        readonly HashSet<ScrollView> scrollViews = new HashSet<ScrollView>();
        Page shown;

        public Screen(MainThread main) { this.main = main; }

        public void Attach(Application app)
        {
            // Alerts and action sheets are queued as text instead of dialogs, and each waits until
            // an answer command completes it, oldest first.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => { pending.Add(args); Render(); });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => { pending.Add(args); Render(); });
            app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) { HookNavigation(app.MainPage); PageChanged(); } };
            HookNavigation(app.MainPage);
            PageChanged();
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () => { RenderIfChanged(); return true; });
        }

        void HookNavigation(Page page)
        {
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (s, e) => PageChanged();
                navigation.Popped += (s, e) => PageChanged();
                navigation.PoppedToRoot += (s, e) => PageChanged();
                navigation.InsertPageBeforeRequested += (s, e) => main.Invoke(PageChanged);
                navigation.RemovePageRequested += (s, e) => main.Invoke(PageChanged);
            }
        }

        static Page Current => Application.Current?.MainPage is NavigationPage navigation ? navigation.CurrentPage : Application.Current?.MainPage;

        void PageChanged()
        {
            var page = Current;
            if (page == shown) return;
            shown?.SendDisappearing();
            shown = page;
            if (page == null) return;
            // A phone's renderers enable the pages they draw; alerts raised before then wait.
            PlatformEnabled.SetValue(Application.Current.MainPage, true);
            PlatformEnabled.SetValue(page, true);
            page.SetValue(RendererProperty, new object());
            AnswerScrolling(page);
            page.SendAppearing();
            Render();
        }

        /// <summary>Answers the scroll requests of the page's scroll views as a phone's scroll renderer
        /// does: moves to the asked position and finishes the scroll, so that ScrollToAsync returns.</summary>
        void AnswerScrolling(Element element)
        {
            if (element is ScrollView scrollView && scrollViews.Add(scrollView))
            {
                var controller = (IScrollViewController)scrollView;
                controller.ScrollToRequested += (s, e) => main.Invoke(() =>
                {
                    var position = e.Mode == ScrollToMode.Element ? controller.GetScrollPositionForElement((VisualElement)e.Element, e.Position) : new Point(e.ScrollX, e.ScrollY);
                    controller.SetScrolledPosition(position.X, position.Y);
                    controller.SendScrollFinished();
                });
            }
            foreach (var child in element.LogicalChildren)
                AnswerScrolling(child);
        }

        string printed;

        /// <summary>Prints the screen again when what it shows has changed, as a phone redraws.</summary>
        void RenderIfChanged() => Render(false);

        public void Render() => Render(true);

        void Render(bool always)
        {
            var page = Current;
            var text = new StringBuilder();
            elements = new List<object>();
            text.AppendLine("==== " + page?.Title + " ====");
            if (page != null)
            {
                foreach (var item in page.ToolbarItems.Where(t => !string.IsNullOrEmpty(t.Text)))
                    Add(text, item, "Toolbar: " + item.Text);
                if (page is ContentPage content)
                    Walk(text, content.Content);
            }
            foreach (var item in pending)
            {
                if (item is AlertArguments alert)
                    text.AppendLine("ALERT " + alert.Title + ": " + alert.Message + " [" + string.Join(" | ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)) + "]");
                else if (item is ActionSheetArguments sheet)
                    text.AppendLine("ACTION SHEET " + sheet.Title + ": [" + string.Join(" | ", sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null)) + "]");
            }
            if (!always && text.ToString() == printed) return;
            printed = text.ToString();
            Console.Write(printed);
            Console.Out.Flush();
        }

        void Add(StringBuilder text, object element, string line)
        {
            elements.Add(element);
            text.AppendLine("[" + elements.Count + "] " + line);
        }

        static string Tapped(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " (tap)" : "";

        void Walk(StringBuilder text, Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            switch (element)
            {
                case Label label:
                    var labelText = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrEmpty(labelText)) Add(text, label, "Label: " + labelText + Tapped(label));
                    return;
                case Entry entry:
                    Add(text, entry, "Entry (" + entry.Placeholder + "): " + (entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text) + (entry.IsEnabled ? "" : " (disabled)"));
                    return;
                case Editor editor:
                    Add(text, editor, "Editor (" + editor.Placeholder + "): " + editor.Text);
                    return;
                case Button button:
                    Add(text, button, "Button: " + button.Text + (button.IsEnabled ? "" : " (disabled)"));
                    return;
                case Switch toggle:
                    Add(text, toggle, "Switch: " + (toggle.IsToggled ? "on" : "off") + (toggle.IsEnabled ? "" : " (disabled)"));
                    return;
                case Picker picker:
                    var items = picker.ItemsSource != null ? picker.ItemsSource.Cast<object>().Select(i => Display(picker, i)).ToList() : picker.Items.ToList();
                    Add(text, picker, "Picker (" + picker.Title + "): " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : "-")
                        + " {" + string.Join("; ", items.Select((s, i) => i + "=" + s)) + "}");
                    return;
                case DatePicker date:
                    Add(text, date, "DatePicker: " + date.Date.ToString("yyyy-MM-dd"));
                    return;
                case ListView list:
                    Add(text, list, "List:");
                    int row = 0;
                    foreach (var item in list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                        text.AppendLine("    " + row++ + ": " + RowText(list, item) + (item == list.SelectedItem ? "  <selected>" : ""));
                    return;
                case WebView web:
                    Add(text, web, "WebView: " + ((web as OpenPdf.CustomWebView)?.Uri ?? (web.Source as UrlWebViewSource)?.Url));
                    return;
                case XamForms.Controls.Calendar calendar:
                    Add(text, calendar, "Calendar: " + (calendar.SelectedDate?.ToString("yyyy-MM-dd") ?? "-") + " (from " + (calendar.MinDate?.ToString("yyyy-MM-dd") ?? "-") + ")");
                    return;
                // Activity indicators are never printed, whether running or not.
                case ActivityIndicator _:
                    return;
            }
            if (element is View tapView && tapView.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                Add(text, tapView, "Tap area");
            foreach (var child in element.LogicalChildren)
                Walk(text, child);
        }

        static string Display(Picker picker, object item)
        {
            if (picker.ItemDisplayBinding is Binding binding && item != null)
            {
                // Only a plain property name is followed, so a dotted binding path, which
                // Xamarin.Forms would resolve, shows as an empty item.
                var property = item.GetType().GetProperty(binding.Path);
                return property?.GetValue(item)?.ToString() ?? "";
            }
            return item?.ToString();
        }

        static string RowText(ListView list, object item)
        {
            var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
            if (template == null) return item?.ToString();
            // Each print builds a fresh cell for the row and lists its visible label texts, not
            // what a phone would draw.
            var cell = template.CreateContent() as Cell;
            if (cell == null) return item?.ToString();
            cell.BindingContext = item;
            if (cell is TextCell textCell) return textCell.Text + " " + textCell.Detail;
            var labels = new List<string>();
            void Collect(Element e)
            {
                if (e is VisualElement v && !v.IsVisible) return;
                if (e is Label l && !string.IsNullOrEmpty(l.Text)) labels.Add(l.Text);
                foreach (var c in e.LogicalChildren) Collect(c);
            }
            if (cell is ViewCell viewCell) Collect(viewCell.View);
            return string.Join(" | ", labels);
        }

        /// <summary>Reads one command a line until the end of the input or "quit".</summary>
        public void ReadCommands()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "") continue;
                if (line == "quit") break;
                using (var done = new ManualResetEventSlim())
                {
                    main.Invoke(() => { try { Console.WriteLine("> " + line); Execute(line); } catch (Exception ex) { Console.WriteLine("! " + ex.Message); } finally { done.Set(); } });
                    done.Wait();
                }
                // Waits Settle milliseconds (1500 unless PHONEAPP_SETTLE_MS is a number) so that
                // async work started by the command can finish before the screen is printed again.
                Thread.Sleep(Settle);
                main.Invoke(Render);
            }
            Thread.Sleep(Settle);
            main.Stop();
        }

        static readonly int Settle = int.TryParse(Environment.GetEnvironmentVariable("PHONEAPP_SETTLE_MS"), out var ms) ? ms : 1500;

        T Element<T>(string number) where T : class
        {
            // Numbers are 1-based as printed: tap 3 acts on the third listed element.
            var index = int.Parse(number) - 1;
            if (index < 0 || index >= elements.Count) throw new InvalidOperationException("No element " + number);
            var element = elements[index] as T ?? throw new InvalidOperationException("Element " + number + " is not a " + typeof(T).Name);
            if (element is VisualElement visual && !visual.IsEnabled) throw new InvalidOperationException("Element " + number + " is disabled");
            return element;
        }

        void Focus(VisualElement element, bool focused) => element.SetValue(IsFocusedKey, focused);

        void Execute(string line)
        {
            var parts = line.Split(new[] { ' ' }, 3);
            string Arg(int i) => parts.Length > i ? parts[i] : throw new InvalidOperationException("Missing argument");
            switch (parts[0])
            {
                case "type":
                    var input = Element<InputView>(Arg(1));
                    // Text arrives in one assignment, not key by key, between focus and unfocus so
                    // the entry's Focused and Unfocused handlers still run; type 2 with no text
                    // clears the field.
                    Focus(input, true);
                    input.Text = parts.Length > 2 ? parts[2] : "";
                    Focus(input, false);
                    break;
                case "tap":
                    var target = Element<object>(Arg(1));
                    if (target is Button button) ((IButtonController)button).SendClicked();
                    else if (target is ToolbarItem item) ((IMenuItemController)item).Activate();
                    else if (target is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap) tap.SendTapped(view);
                    else throw new InvalidOperationException("Element " + parts[1] + " cannot be tapped");
                    break;
                case "pick":
                    Element<Picker>(Arg(1)).SelectedIndex = int.Parse(Arg(2));
                    break;
                case "select":
                    var list = Element<ListView>(Arg(1));
                    list.SelectedItem = list.ItemsSource.Cast<object>().ElementAt(int.Parse(Arg(2)));
                    break;
                case "toggle":
                    var toggle = Element<Switch>(Arg(1));
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case "date":
                    var day = DateTime.ParseExact(Arg(2), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    var dated = Element<View>(Arg(1));
                    if (dated is DatePicker datePicker) datePicker.Date = day;
                    else if (dated is XamForms.Controls.Calendar calendar) { if (!calendar.SelectDate(day)) throw new InvalidOperationException("That day cannot be chosen"); }
                    else throw new InvalidOperationException("Element " + parts[1] + " takes no date");
                    break;
                case "answer":
                    if (pending.Count == 0) throw new InvalidOperationException("No alert is open");
                    var answer = line.Substring("answer".Length).Trim();
                    var open = pending[0];
                    pending.RemoveAt(0);
                    // An alert is accepted only when the answer equals its Accept text exactly,
                    // and any other answer gives false; an action sheet gets the answer as typed,
                    // whether it names a button or not.
                    if (open is AlertArguments alert) alert.SetResult(answer == alert.Accept);
                    else ((ActionSheetArguments)open).SetResult(answer);
                    break;
                case "back":
                    if (!Application.Current.MainPage.SendBackButtonPressed()) Console.WriteLine("(nothing to go back to)");
                    break;
                case "swipe":
                    // Stands in for a swipe gesture: the argument names a public parameterless
                    // method of the shown page, which is called directly.
                    var method = Current.GetType().GetMethod(Arg(1), BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null)
                        ?? throw new InvalidOperationException("This page has no " + parts[1]);
                    method.Invoke(Current, null);
                    break;
                default:
                    throw new InvalidOperationException("Unknown command " + parts[0]);
            }
        }
    }
}
