// Stands in for the phone around the app: the launcher (start, sleep, resume, relaunch), the
// renderers' page events (Appearing/Disappearing), the system dialogs, touch, the hardware back
// button and the camera. Program and the tests drive the app through this class.
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;

namespace PhoneHost
{
    /// <summary>A command the phone cannot carry out; its message is shown above the screen.</summary>
    public sealed class PhoneException : Exception
    {
        public PhoneException(string message) : base(message)
        {
        }
    }

    public sealed class Phone
    {
        readonly List<Page> shown = new List<Page>();
        readonly System.Collections.Concurrent.ConcurrentStack<object> dialogs = new();
        readonly List<Page> appeared = new List<Page>();
        readonly List<string> notes = new List<string>();
        readonly System.Runtime.CompilerServices.ConditionalWeakTable<WebView, WebViewSource> loaded = new();
        MainLoop loop;
        ScreenView last;
        bool syncing;

        Phone()
        {
        }

        /// <summary>The running app (a new one after restart).</summary>
        public Application App { get; private set; }

        /// <summary>Exceptions the app left unhandled on the main thread (a phone would crash).</summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        /// <summary>The last printed screen.</summary>
        public string Screen => last?.Text;

        public ScreenView LastScreen => last;

        /// <summary>URIs the app handed to the browser.</summary>
        public static IReadOnlyList<string> OpenedUris => PhonePlatform.OpenedUris;

        /// <summary>The open action sheet or alert (ActionSheetArguments or AlertArguments), if any.</summary>
        public object Dialog => dialogs.TryPeek(out var dialog) ? dialog : null;

        /// <summary>True after an unhandled back or sleep, until resume.</summary>
        public bool Background { get; private set; }

        /// <summary>
        /// Starts the app against the backend at backendUrl (e.g. http://127.0.0.1:5080/) and waits
        /// until it is idle. One phone runs at a time; Stop it before starting the next.
        /// </summary>
        public static Phone Start(string backendUrl)
        {
            if (MainLoop.Active != null)
                throw new InvalidOperationException("Another phone is running; stop it first.");
            obroza.Classes.Config.BACKEND_API_URL = backendUrl.TrimEnd('/') + "/api/";
            PhonePlatform.Install();
            var phone = new Phone();
            phone.loop = new MainLoop(phone.OnError);
            Xamarin.Essentials.MainThread.MainContext = phone.loop;
            phone.loop.Invoke(() =>
            {
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(phone, Page.ActionSheetSignalName, (_, args) => phone.dialogs.Push(args));
                MessagingCenter.Subscribe<Page, AlertArguments>(phone, Page.AlertSignalName, (_, args) => phone.dialogs.Push(args));
            });
            phone.Launch();
            phone.Settle();
            return phone;
        }

        /// <summary>Carries out one command line (see Program) and returns the new screen.</summary>
        public string Run(string command)
        {
            var words = (command ?? "").Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0].ToLowerInvariant() : "show";
            string rest = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                Do(verb, rest);
            }
            catch (PhoneException e)
            {
                Note("?? " + e.Message);
            }
            if (loop == null)
                return "";
            Settle();
            return Screen;
        }

        /// <summary>Runs code on the main thread, then waits until the app is idle.</summary>
        public void Invoke(Action action)
        {
            loop.Invoke(action);
            Settle();
        }

        public T Invoke<T>(Func<T> func)
        {
            T result = loop.Invoke(func);
            Settle();
            return result;
        }

        /// <summary>The element named xName (x:Name) on the top surface, visible or not.</summary>
        public T Find<T>(string xName) where T : Element
        {
            T found = null;
            loop.Invoke(() =>
            {
                var view = ScreenWriter.Render(this, Array.Empty<string>());
                found = (view.Surface != null && NameScope.GetNameScope(view.Surface) != null ? view.Surface.FindByName(xName) as T : null)
                    ?? view.Elements.OfType<T>().FirstOrDefault(e => e.StyleId == xName);
            });
            return found;
        }

        /// <summary>A finger on the view (button, switch, radio button, check box, anything with a tap gesture).</summary>
        public string Tap(Element view) => Run(() => Touch(view));

        /// <summary>Types text into an entry or editor, replacing what it holds.</summary>
        public string Type(Element input, string text) => Run(() => TypeInto(input, text));

        /// <summary>Ends the app and the main thread; the next Phone may start after this.</summary>
        public void Stop()
        {
            if (loop == null)
                return;
            try
            {
                loop.Invoke(() =>
                {
                    MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                    MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                    Close();
                });
            }
            finally
            {
                loop.Stop();
                loop = null;
                Xamarin.Essentials.MainThread.MainContext = null;
            }
        }

        /// <summary>The shown pages, outermost first: the top popup (if asked), else the top modal, else MainPage, down through navigation and tab pages.</summary>
        internal List<Page> Chain(bool withPopups)
        {
            var chain = new List<Page>();
            Page page = (withPopups ? PopupNavigation.Instance.PopupStack.LastOrDefault() : null)
                ?? App?.NavigationProxy.ModalStack.LastOrDefault() ?? App?.MainPage;
            for (; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                chain.Add(page);
            return chain;
        }

        void Do(string verb, string rest)
        {
            switch (verb)
            {
                case "show":
                    break;
                case "tap":
                    var tapped = Numbered(rest);
                    Act(() =>
                    {
                        if (tapped.Owner != null)
                            TapItem(tapped);
                        else
                            Touch(tapped.Element);
                    });
                    break;
                case "item":
                    var item = Numbered(rest);
                    if (item.Owner == null)
                        throw new PhoneException("[" + rest + "] is not a list item");
                    Act(() => TapItem(item));
                    break;
                case "type":
                    var typeArgs = rest.Split(' ', 2);
                    var input = Numbered(typeArgs[0]).Element;
                    Act(() => TypeInto(input, typeArgs.Length > 1 ? typeArgs[1] : ""));
                    break;
                case "pick":
                    var pickArgs = rest.Split(' ', 2);
                    if (Numbered(pickArgs[0]).Element is not Picker picker || pickArgs.Length < 2)
                        throw new PhoneException("usage: pick N INDEX (N a picker)");
                    Act(() =>
                    {
                        int index = int.TryParse(pickArgs[1], out var i) ? i : picker.Items.IndexOf(pickArgs[1]);
                        if (index < 0 || index >= picker.Items.Count)
                            throw new PhoneException("the picker has no item " + pickArgs[1]);
                        Renderer(picker, Picker.SelectedIndexProperty, index);
                    });
                    break;
                case "toggle":
                case "check":
                    var toggled = Numbered(rest).Element;
                    Act(() =>
                    {
                        Enabled(toggled);
                        switch (toggled)
                        {
                            case Switch s: Renderer(s, Switch.IsToggledProperty, !s.IsToggled); break;
                            case CheckBox c: Renderer(c, CheckBox.IsCheckedProperty, !c.IsChecked); break;
                            case RadioButton r: Renderer(r, RadioButton.IsCheckedProperty, true); break;
                            default: throw new PhoneException("not a switch, check box or radio button");
                        }
                    });
                    break;
                case "time":
                    var timeArgs = rest.Split(' ', 2);
                    if (Numbered(timeArgs[0]).Element is not TimePicker timePicker || timeArgs.Length < 2
                        || !TimeSpan.TryParse(timeArgs[1], System.Globalization.CultureInfo.InvariantCulture, out var time))
                        throw new PhoneException("usage: time N HH:MM (N a time picker)");
                    Act(() => Renderer(timePicker, TimePicker.TimeProperty, time));
                    break;
                case "refresh":
                    var pulled = Numbered(rest).Element;
                    Act(() =>
                    {
                        if (pulled is ListView list && list.IsPullToRefreshEnabled && list.RefreshAllowed)
                            ((IListViewController)list).SendRefreshing();
                        else if (pulled is RefreshView view && view.IsEnabled)
                            Renderer(view, RefreshView.IsRefreshingProperty, true);
                        else
                            throw new PhoneException("[" + rest + "] cannot be pulled to refresh");
                    });
                    break;
                case "tab":
                    Ready();
                    Act(() => SwitchTab(rest));
                    break;
                case "back":
                    Ready();
                    Act(Back);
                    break;
                case "scan":
                    Ready();
                    Scan(rest);
                    break;
                case "photo":
                    CrossMedia.PhotoPath = rest == "none" || rest == "" ? null : Path.GetFullPath(rest);
                    if (CrossMedia.PhotoPath != null && !File.Exists(CrossMedia.PhotoPath))
                        throw new PhoneException("no such file: " + CrossMedia.PhotoPath);
                    break;
                case "choose":
                    Ready();
                    Act(() => Choose(rest));
                    break;
                case "sleep":
                    Act(() =>
                    {
                        Background = true;
                        App.SendSleep();
                    });
                    break;
                case "resume":
                    Act(() =>
                    {
                        Background = false;
                        App.SendResume();
                    });
                    break;
                case "restart":
                    loop.Invoke(Close);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    Launch();
                    break;
                case "wait":
                    if (!double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
                        throw new PhoneException("usage: wait SECONDS");
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    break;
                case "quit":
                    Stop();
                    break;
                default:
                    throw new PhoneException("unknown command: " + verb
                        + " (tap N, type N TEXT, pick N INDEX, toggle N, check N, time N HH:MM, item N, refresh N, tab K, back,"
                        + " scan TEXT, photo PATH|none, choose OPTION, sleep, resume, restart, show, wait SECONDS, quit)");
            }
        }

        // Launches a new App as the phone's launcher does: create it, send Start, show MainPage.
        // The caller settles, so that the printed screen carries the launch's notes.
        void Launch()
        {
            Background = false;
            loop.AfterEach = SyncPages;
            loop.Invoke(() =>
            {
                App = new obroza.App();
                App.SendStart();
            });
        }

        // The app goes away (process end): its dialogs, popups and pages with it, and no page or
        // popup gets Disappearing.
        void Close()
        {
            dialogs.Clear();
            PopupNavigation.Instance.Clear();
            shown.Clear();
            App = null;
            Application.ClearCurrent();
        }

        // Runs a touch on the main thread, waits for idle and returns the new screen; a
        // PhoneException is shown above it.
        string Run(Action action)
        {
            try
            {
                loop.Invoke(action);
            }
            catch (PhoneException e)
            {
                Note("?? " + e.Message);
            }
            Settle();
            return Screen;
        }

        void Act(Action action) => loop.Invoke(action);

        // Waits for idle and prints the screen (with the notes gathered since the last one).
        void Settle()
        {
            if (!loop.WaitIdle())
                Note("(the app is still busy after 10 s)");
            loop.Invoke(() =>
            {
                List<string> pending;
                var chain = Chain(false);
                foreach (var page in appeared.Where(p => p is ContentPage && !chain.Contains(p)))
                    Note("(" + page.GetType().Name + " was shown)");
                appeared.Clear();
                lock (notes)
                {
                    pending = notes.ToList();
                    notes.Clear();
                }
                last = ScreenWriter.Render(this, pending);
            });
        }

        void Note(string note)
        {
            lock (notes)
                notes.Add(note);
        }

        void OnError(Exception e)
        {
            lock (Errors)
                Errors.Add(e);
            Note("!! unhandled " + e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine("!! unhandled exception on the main thread: " + e);
        }

        Target Numbered(string number)
        {
            if (!int.TryParse(number.Split(' ')[0], out int n) || last == null || n < 1 || n > last.Targets.Count)
                throw new PhoneException("no [" + number + "] on the screen");
            if (Dialog != null)
                throw new PhoneException("a dialog is open: choose an option or go back");
            Ready();
            return last.Targets[n - 1];
        }

        void Ready()
        {
            if (Background)
                throw new PhoneException("the app is in the background: resume first");
        }

        // As the renderers' page trackers do: pages that stop being shown get Disappearing, pages
        // that start being shown get Appearing (Forms passes Appearing from a navigation or tabbed
        // page to its current page itself; each page gets it once while shown).
        void SyncPages()
        {
            if (syncing || App == null)
                return;
            syncing = true;
            try
            {
                for (int round = 0; round < 20; round++)
                {
                    var now = Chain(false);
                    var gone = shown.Where(p => !now.Contains(p)).ToList();
                    var come = now.Where(p => !shown.Contains(p)).ToList();
                    if (gone.Count == 0 && come.Count == 0)
                        break;
                    foreach (var page in gone)
                    {
                        shown.Remove(page);
                        page.SendDisappearing();
                    }
                    foreach (var page in come)
                    {
                        if (!Chain(false).Contains(page))
                            break;
                        shown.Add(page);
                        page.IsPlatformEnabled = true;
                        page.SendAppearing();
                        appeared.Add(page);
                        if (page is ContentPage content)
                            LoadWebViews(content.Content);
                    }
                }
                foreach (var popup in PopupNavigation.Instance.PopupStack)
                    popup.IsPlatformEnabled = true;
            }
            finally
            {
                syncing = false;
            }
        }

        // A shown web view loads its source: Navigating, then Navigated. This phone reaches
        // only 127.0.0.1, so web addresses fail to load; HTML shows.
        void LoadWebViews(Element element)
        {
            if (element == null)
                return;
            foreach (var child in element.LogicalChildren)
                LoadWebViews(child);
            if (element is not WebView web || web.Source == null || loaded.TryGetValue(web, out var had) && had == web.Source)
                return;
            var source = web.Source;
            loaded.AddOrUpdate(web, source);
            string url = (source as UrlWebViewSource)?.Url ?? "about:blank";
            loop.Enqueue(() =>
            {
                var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
                ((IWebViewController)web).SendNavigating(navigating);
                if (navigating.Cancel)
                    return;
                var result = source is UrlWebViewSource && !url.StartsWith("http://127.0.0.1") ? WebNavigationResult.Failure : WebNavigationResult.Success;
                loop.Enqueue(() => ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result)), true);
            }, true);
        }

        static void Enabled(Element element)
        {
            if (element is VisualElement { IsEnabled: false })
                throw new PhoneException("it is disabled");
        }

        static void Renderer(Element element, BindableProperty property, object value) =>
            ((IElementController)element).SetValueFromRenderer(property, value);

        void Touch(Element element)
        {
            if (Dialog != null)
                throw new PhoneException("a dialog is open: choose an option or go back");
            Enabled(element);
            switch (element)
            {
                case Button button:
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    break;
                case ImageButton imageButton:
                    imageButton.SendPressed();
                    imageButton.SendReleased();
                    imageButton.SendClicked();
                    break;
                case Switch s:
                    Renderer(s, Switch.IsToggledProperty, !s.IsToggled);
                    break;
                case CheckBox c:
                    Renderer(c, CheckBox.IsCheckedProperty, !c.IsChecked);
                    break;
                case RadioButton r:
                    Renderer(r, RadioButton.IsCheckedProperty, true);
                    break;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        gesture.SendTapped(view);
                    break;
                case InputView:
                    throw new PhoneException("type N TEXT types into it");
                case Picker:
                case TimePicker:
                    throw new PhoneException("pick N INDEX or time N HH:MM sets it");
                default:
                    throw new PhoneException("nothing to tap there");
            }
        }

        void TapItem(Target target)
        {
            switch (target.Owner)
            {
                case ListView list:
                    Enabled(list);
                    if (list.IsGroupingEnabled)
                        list.NotifyRowTapped(target.Group, target.Index, (Cell)target.Element);
                    else
                        list.NotifyRowTapped(target.Index, (Cell)target.Element);
                    break;
                case TableView table:
                    Enabled(table);
                    ((ITableViewController)table).Model.RowSelected(target.Group, target.Index);
                    break;
                case SelectableItemsView items:
                    Enabled(items);
                    if (items.SelectionMode == SelectionMode.Single)
                        items.SelectedItem = target.Item;
                    else if (items.SelectionMode == SelectionMode.Multiple && !items.SelectedItems.Remove(target.Item))
                        items.SelectedItems.Add(target.Item);
                    break;
            }
        }

        static void TypeInto(Element element, string text)
        {
            if (element is not InputView input)
                throw new PhoneException("not an entry or editor");
            if (!input.IsEnabled || input.IsReadOnly)
                throw new PhoneException("it does not take text");
            if (input.MaxLength >= 0 && text.Length > input.MaxLength)
                text = text.Substring(0, input.MaxLength);
            Renderer(input, InputView.TextProperty, text);
        }

        void SwitchTab(string which)
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0 || Dialog != null)
                throw new PhoneException("a popup or dialog covers the tabs");
            var tabs = Chain(false).OfType<TabbedPage>().LastOrDefault() ?? throw new PhoneException("no tabs on the screen");
            if (!tabs.IsEnabled)
                throw new PhoneException("the tabs are disabled");
            var page = int.TryParse(which, out int k) && k >= 1 && k <= tabs.Children.Count ? tabs.Children[k - 1]
                : tabs.Children.FirstOrDefault(p => string.Equals(p.Title, which, StringComparison.OrdinalIgnoreCase))
                ?? throw new PhoneException("no tab " + which);
            tabs.CurrentPage = page;
        }

        // The hardware back button: closes a dialog, else the top popup, else asks the top page
        // (modal or MainPage), which pops its modal or navigation stack or runs the app's
        // OnBackButtonPressed. Unhandled, the phone leaves the app (it sleeps).
        void Back()
        {
            if (Dialog is ActionSheetArguments sheet)
                CloseDialog(sheet.Cancel);
            else if (Dialog is AlertArguments)
                CloseDialog(false);
            else if (PopupNavigation.Instance.PopupStack.Count > 0)
                PopupNavigation.Instance.PopAsync();
            else if (!(App.NavigationProxy.ModalStack.LastOrDefault() ?? App.MainPage).SendBackButtonPressed())
            {
                Note("(back leaves the app: it goes to the background; resume brings it back)");
                Background = true;
                App.SendSleep();
            }
        }

        void Choose(string option)
        {
            if (Dialog == null)
                throw new PhoneException("no dialog is open");
            var options = ScreenWriter.Options(Dialog);
            int i = int.TryParse(option, out int n) && n >= 1 && n <= options.Count ? n - 1
                : options.FindIndex(o => string.Equals(o.Text, option, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                throw new PhoneException("the dialog has no option " + option);
            CloseDialog(options[i].Result);
        }

        void CloseDialog(object result)
        {
            dialogs.TryPop(out var dialog);
            if (dialog is ActionSheetArguments sheet)
                sheet.SetResult((string)result);
            else
                ((AlertArguments)dialog).SetResult((bool)result);
        }

        // The camera sees TEXT as a CODE_128 barcode; the frame reaches the scanner view off the
        // main thread, as camera frames do.
        void Scan(string text)
        {
            if (text.Length == 0)
                throw new PhoneException("usage: scan TEXT");
            var scanner = loop.Invoke(() => ScreenWriter.Render(this, Array.Empty<string>()).Elements.OfType<ZXingScannerView>().FirstOrDefault());
            if (scanner == null)
                throw new PhoneException("no camera view on the screen");
            var writer = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Width = 640, Height = 240, Margin = 20 },
            };
            var frame = writer.Write(text);
            try
            {
                // A real scanner view gets a steady stream of camera frames, but this phone hands
                // it one generated CODE_128 image of the text, 640 by 240 pixels with a margin of
                // 20. The frame is processed on a pool thread, and the command waits for it to
                // finish. If ProcessFrame throws, the exception is recorded as an unhandled error
                // and is not shown as a command message.
                Task.Run(() => scanner.ProcessFrame(frame.Pixels, frame.Width, frame.Height)).Wait();
            }
            catch (AggregateException e)
            {
                OnError(e.InnerException);
            }
        }
    }
}
