// Stand-in for the phone: the Android head's part (display size, the IEnvironment answer, creating
// App and sending it Start), and screen and touch as text: Screen() lists what is visible, and
// Tap, Type, Flip, Scroll and Answer act on it by x:Name or visible text.
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MelleNix.Phone
{
    public class Phone
    {
        public MainLoop Loop { get; }
        public App App { get; private set; }
        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();
        public List<Uri> OpenedUris => services.OpenedUris;
        readonly PlatformServices services;
        double width, height;
        static int requestsInFlight;
        static MeterListener requests;

        /// <summary>
        /// Counts the app's HTTP requests in flight, from .NET's own http.client.active_requests.
        /// </summary>
        static MeterListener CountRequests()
        {
            var listener = new MeterListener
            {
                InstrumentPublished = (instrument, l) =>
                {
                    if (instrument.Meter.Name == "System.Net.Http" && instrument.Name == "http.client.active_requests") l.EnableMeasurementEvents(instrument);
                }
            };
            listener.SetMeasurementEventCallback<long>((instrument, change, tags, state) => Interlocked.Add(ref requestsInFlight, (int)change));
            listener.Start();
            return listener;
        }

        public Phone()
        {
            requests ??= CountRequests();
            Loop = new MainLoop();
            SynchronizationContext.SetSynchronizationContext(Loop);
            services = new PlatformServices(Loop);
            Device.PlatformServices = services;
            Device.Info = new PhoneDeviceInfo();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile());
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                Alerts.Add(alert);
                Console.WriteLine("[alert] " + alert.Title + ": " + alert.Message);
            });
        }

        /// <summary>
        /// What the Android head does: display size, IEnvironment, new App, Start.
        /// </summary>
        public Phone Start()
        {
            DisplayInfo display = DeviceDisplay.MainDisplayInfo;
            App.DisplayScreenWidth = width = display.Width / display.Density;
            App.DisplayScreenHeight = height = display.Height / display.Density;
            DependencyService.RegisterSingleton<IEnvironment>(new PhoneEnvironment());
            Loop.Send(_ =>
            {
                App = new App();
                Page page = App.MainPage;
                page.DescendantAdded += (s, e) => EnablePlatform(e.Element);
                EnablePlatform(page);
                page.Layout(new Rectangle(0, 0, width, height));
                App.SendStart();
            }, null);
            // The app's start waits on the remote settings before it opens its first page (a new
            // HttpClient's first request is counted only once it is under way).
            Settle();
            WaitFor(() => requestsInFlight == 0);
            Settle();
            return this;
        }

        static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual) visual.IsPlatformEnabled = true;
            foreach (Element child in element.LogicalChildren) EnablePlatform(child);
        }

        /// <summary>
        /// Runs the loop until the condition holds; false when the time is up first.
        /// </summary>
        public bool WaitFor(Func<bool> condition, double seconds = 10) => Loop.PumpUntil(condition, TimeSpan.FromSeconds(seconds));

        public bool WaitForText(string text, double seconds = 10) => WaitFor(() => Screen().Contains(text), seconds);

        /// <summary>
        /// Lets posted work and short timers run.
        /// </summary>
        public void Settle(double seconds = 0.3) => WaitFor(() => false, seconds);

        public T Find<T>(string name) where T : Element => Visible().OfType<T>().FirstOrDefault(e => e.StyleId == name);

        public AlertArguments Alert => Alerts.LastOrDefault();

        public void Answer(string button)
        {
            AlertArguments alert = Alerts.Last();
            Alerts.Remove(alert);
            // Any text but the Accept button's, compared without case, resolves the alert as
            // false, the way Cancel would; a phone offers only the buttons it shows, so a mistyped
            // button name still answers here.
            alert.SetResult(string.Equals(button, alert.Accept, StringComparison.OrdinalIgnoreCase));
            Settle();
        }

        // ---- the screen ----

        IEnumerable<Element> Visible() => Walk(App.MainPage, 0);

        /// <summary>
        /// Visible elements in tree order; one slid off the screen sideways is left out, though its
        /// children may still be on it.
        /// </summary>
        IEnumerable<Element> Walk(Element element, double x)
        {
            bool onScreen = true;
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible) yield break;
                x += visual.X + visual.TranslationX;
                // Only the sideways position is checked, so an element laid out or scrolled below
                // the screen's height still counts as visible, unlike on a phone, and an element
                // of zero width always counts. Example: on a 360-wide screen, a page translated to
                // X 360 gives 360 < 359, which is false, so the page is left out.
                onScreen = visual.Width <= 0 || (x < width - 1 && x + visual.Width > 1);
            }
            if (onScreen) yield return element;
            foreach (Element child in element.LogicalChildren)
                foreach (Element e in Walk(child, x))
                    yield return e;
        }

        static bool IsTappable(Element e) => e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string Caption(Element e)
        {
            var texts = Flatten(e).OfType<Label>().Where(l => l.IsVisible && !string.IsNullOrEmpty(l.Text)).Select(l => l.Text).ToList();
            if (texts.Count > 0) return string.Join(" ", texts);
            return (e as Image)?.Source is FileImageSource file ? file.File : "";
        }

        static IEnumerable<Element> Flatten(Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(Flatten));

        static string Named(Element e) => string.IsNullOrEmpty(e.StyleId) ? "" : " " + e.StyleId;

        public string Screen()
        {
            var text = new StringBuilder();
            var covered = new HashSet<Element>();
            foreach (Element e in Visible())
            {
                if (covered.Contains(e)) continue;
                if (IsTappable(e))
                {
                    text.AppendLine("[tap" + Named(e) + "] " + Caption(e));
                    foreach (Element inner in Flatten(e)) covered.Add(inner);
                }
                else if (e is Label label && !string.IsNullOrEmpty(label.Text)) text.AppendLine("label" + Named(e) + ": " + label.Text);
                else if (e is Button button) text.AppendLine("[button" + Named(e) + "] " + button.Text + (button.IsEnabled ? "" : " (disabled)"));
                else if (e is Entry entry) text.AppendLine("[entry" + Named(e) + "] " + (string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text));
                else if (e is Switch toggle) text.AppendLine("[switch" + Named(e) + "] " + (toggle.IsToggled ? "on" : "off"));
                else if (e is TimePicker picker) text.AppendLine("[time" + Named(e) + "] " + picker.Time.ToString(@"hh\:mm"));
                else if (e is Image image && !string.IsNullOrEmpty(e.StyleId)) text.AppendLine("image" + Named(e) + ": " + Caption(image));
                else if (e is WebView web) text.AppendLine("web" + Named(e) + ": " + (web.Source as UrlWebViewSource)?.Url);
                else if (e is ListView list)
                {
                    int row = 0;
                    // Every item of ItemsSource gets a row, not only the rows a phone would have
                    // scrolled into view. Only a TextCell template yields its Text; for any other
                    // template the row shows the item's ToString.
                    foreach (object item in Rows(list)) text.AppendLine("[row" + Named(e) + " " + row++ + "] " + RowText(list, item));
                }
            }
            foreach (AlertArguments alert in Alerts)
                text.AppendLine("ALERT " + alert.Title + ": " + alert.Message + " [" + string.Join("] [", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)) + "]");
            return text.ToString();
        }

        static List<object> Rows(ListView list) => list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        static string RowText(ListView list, object item)
        {
            if (list.ItemTemplate?.CreateContent() is TextCell cell)
            {
                cell.BindingContext = item;
                return cell.Text;
            }
            return item?.ToString();
        }

        // ---- touch ----

        Element Target(string what)
        {
            List<Element> visible = Visible().ToList();
            visible.Reverse();
            return visible.FirstOrDefault(e => e.StyleId == what)
                ?? visible.FirstOrDefault(e => e is Button b && b.Text == what)
                ?? visible.FirstOrDefault(e => IsTappable(e) && Caption(e) == what)
                ?? visible.FirstOrDefault(e => e is Entry entry && entry.Placeholder == what)
                ?? visible.FirstOrDefault(e => e is Label l && l.Text == what)
                ?? throw new ArgumentException("Nothing on the screen called " + what);
        }

        public void Tap(string what)
        {
            List<Element> visible = Visible().ToList();
            visible.Reverse();
            ListView list = visible.OfType<ListView>().FirstOrDefault(l => Rows(l).Any(item => RowText(l, item) == what));
            if (list != null && !visible.Any(e => e.StyleId == what || e is Button b && b.Text == what))
            {
                int index = Rows(list).FindIndex(item => RowText(list, item) == what);
                Loop.Send(_ => list.NotifyRowTapped(index, null), null);
            }
            else
            {
                Element target = Target(what);
                while (target != null && !(target is Button) && !IsTappable(target)) target = target.Parent;
                Loop.Send(_ =>
                {
                    if (target is Button button) { if (button.IsEnabled) button.SendClicked(); }
                    else foreach (var tap in ((View)target).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        for (int n = 0; n < tap.NumberOfTapsRequired; n++) tap.SendTapped((View)target);
                }, null);
            }
            Settle();
        }

        public void Type(string what, string text)
        {
            var entry = (Entry)Target(what);
            Loop.Send(_ =>
            {
                entry.SetValue(FocusedKey, true);
                // The whole text is set in one change between a focus and an unfocus, so
                // TextChanged fires once, where typing on a phone changes Text, and fires it, at
                // each key.
                entry.Text = text;
                entry.SetValue(FocusedKey, false);
            }, null);
            Settle();
        }

        static readonly BindablePropertyKey FocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

        public void Enter(string what)
        {
            var entry = (Entry)Target(what);
            Loop.Send(_ => entry.SendCompleted(), null);
            Settle();
        }

        public void Flip(string what)
        {
            var toggle = (Switch)Target(what);
            Loop.Send(_ => toggle.IsToggled = !toggle.IsToggled, null);
            Settle();
        }

        public void SetTime(string what, TimeSpan time)
        {
            var picker = (TimePicker)Target(what);
            Loop.Send(_ => picker.Time = time, null);
            Settle();
        }

        /// <summary>
        /// Scrolls to y, or to the bottom when y is null.
        /// </summary>
        public void Scroll(string what, double? y = null)
        {
            Element target = Target(what);
            while (!(target is ScrollView)) target = target.Parent;
            var scroll = (ScrollView)target;
            Loop.Send(_ => scroll.SetScrolledPosition(0, y ?? Math.Max(0, scroll.ContentSize.Height - scroll.Height)), null);
            Settle();
        }

        public void Sleep() { Loop.Send(_ => App.SendSleep(), null); Settle(); }

        public void Resume() { Loop.Send(_ => App.SendResume(), null); Settle(); }
    }
}
