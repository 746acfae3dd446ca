// The phone (stand-in for an Android device and its renderer): starts the app as Android would,
// runs one command at a time on its main thread, raises what a renderer raises (Appearing,
// Disappearing, WebView Navigated) and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Ixdavo.Stubs;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using XLabs.Forms.Controls;
using FormsActivity = Xamarin.Forms.Platform.Android.FormsAppCompatActivity;

namespace Ixdavo.Phone
{
    public class PhoneSession
    {
        private readonly string _dataDir;
        private readonly Screen _screen = new Screen();
        private readonly HashSet<Page> _appeared = new HashSet<Page>();
        private readonly Dictionary<WebView, WebViewSource> _webSources = new Dictionary<WebView, WebViewSource>();
        private readonly System.Collections.Concurrent.ConcurrentQueue<string> _android = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public PhoneSession(string dataDir)
        {
            _dataDir = dataDir;
            // What Android did with the app's receivers and services is shown as it happens.
            AndroidHost.Logged += line =>
            {
                if (line.StartsWith("broadcast") || line.StartsWith("start service") || line.StartsWith("stop service") || line.StartsWith("token refresh"))
                    _android.Enqueue(line);
            };
        }

        public Application App => FormsActivity.LoadedApplication;

        public Page VisiblePage => Screen.VisiblePage(App);

        public string Start()
        {
            AndroidHost.Launch(typeof(Ixdavo.App.Droid.MainActivity).Assembly, _dataDir);
            for (var i = 0; i < 100 && App == null; i++)
                MainThread.Current.RunUntilIdle(100, 1000);
            return Settle();
        }

        /// <summary>Runs one command line and answers what the screen shows after it.</summary>
        public string Run(string line)
        {
            var parts = (line ?? "").Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return Settle();
            var error = "";
            try
            {
                error = Execute(parts[0].ToLowerInvariant(), parts.Skip(1).ToArray(), line.Trim());
            }
            catch (Exception ex)
            {
                error = "error: " + ex.Message;
            }
            return (string.IsNullOrEmpty(error) ? "" : "! " + error + "\n") + Settle(parts[0] == "wait" ? 3000 : 500);
        }

        private string Execute(string command, string[] args, string line)
        {
            switch (command)
            {
                case "tap": return OnMain(() => Tap(Element(args)));
                case "type":
                    var rest = line.Split(' ', 3);
                    return OnMain(() => Type(Element(args), rest.Length > 2 ? rest[2] : ""));
                case "pick": return OnMain(() => ((Picker)Element(args)).SelectedIndex = int.Parse(args[1]));
                case "back": return OnMain(Back);
                case "menu": return OnMain(ToggleMenu);
                case "ok": return Answer(true, null);
                case "cancel": return Answer(false, null);
                case "answer": return Answer(true, line.Substring(line.IndexOf(' ') + 1));
                case "notification":
                    // Notifications are numbered in the order they were posted, as the screen shows them.
                    return OnMain(() => AndroidHost.OpenNotification(AndroidHost.Notifications.ToList().FindIndex(n => n.Number == int.Parse(args[0]))));
                case "link": return OnMain(() => AndroidHost.OpenLink(args[0]));
                case "pull": return OnMain(() => ((ListRow)Element(args)).List.BeginRefresh());
                case "js": return OnMain(() => CallJs(args[0]));
                case "location":
                    return OnMain(() => PhoneDevice.MoveTo(double.Parse(args[0], CultureInfo.InvariantCulture), double.Parse(args[1], CultureInfo.InvariantCulture)));
                case "battery":
                    return OnMain(() => PhoneDevice.SetBattery(int.Parse(args[0]), args.Length > 1 && args[1] == "charging"));
                case "photo": PhoneDevice.NextPhotoPath = args[0]; return "";
                case "boot": return OnMain(() => AndroidHost.Broadcast(Intent.ActionBootCompleted));
                case "update": return OnMain(() => AndroidHost.Broadcast(Intent.ActionMyPackageReplaced));
                case "token": return OnMain(AndroidHost.RefreshToken);
                case "resume": return OnMain(AndroidHost.Resume);
                case "wait": return "";
                default: return "unknown command " + command;
            }
        }

        private static string OnMain(Action action)
        {
            string error = "";
            MainThread.Current.Post(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex.GetType().Name + ": " + ex.Message; }
            });
            MainThread.Current.RunUntilIdle(50, 2000);
            return error;
        }

        private object Element(string[] args)
        {
            var index = int.Parse(args[0]) - 1;
            if (index < 0 || index >= _screen.Elements.Count) throw new ArgumentException("no element " + args[0]);
            return _screen.Elements[index];
        }

        private static void Tap(object element)
        {
            switch (element)
            {
                case Button button: button.SendClicked(); return;
                case ListRow row: row.List.NotifyRowTapped(row.Group, row.Index, row.Cell); return;
                case MenuItem item: ((IMenuItemController)item).Activate(); return;
                case Switch toggle: toggle.IsToggled = !toggle.IsToggled; return;
                case SearchBar search: search.OnSearchButtonPressed(); return;
                case Entry entry: entry.SendCompleted(); return;
            }
            for (var view = element as Element; view != null; view = view.Parent)
            {
                if (view is View tappable && tappable.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    foreach (var tap in tappable.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(tappable);
                    return;
                }
            }
            throw new InvalidOperationException("nothing happens when that is tapped");
        }

        private static void Type(object element, string text)
        {
            switch (element)
            {
                case InputView input: input.Text = text; return;
                default: throw new InvalidOperationException("that does not take text");
            }
        }

        /// <summary>The back key: a renderer closes an open side menu first, else Android handles it.</summary>
        private void Back()
        {
            if (App?.MainPage != null && Screen.OpenMenu(App) is MasterDetailPage open) open.IsPresented = false;
            else AndroidHost.Back();
        }

        private void ToggleMenu()
        {
            var root = App?.MainPage;
            var page = root?.Navigation.ModalStack.LastOrDefault() ?? root;
            while (page is NavigationPage navigation) page = navigation.CurrentPage;
            if (page is MasterDetailPage masterDetail) masterDetail.IsPresented = !masterDetail.IsPresented;
            else throw new InvalidOperationException("this page has no menu");
        }

        private void CallJs(string name)
        {
            // The payment page stays unpaid: the phone never completes a payment.
            if (name == "orderCompleteCallback") throw new InvalidOperationException("payments are not completed on the phone");
            var web = _screen.Elements.OfType<HybridWebView>().FirstOrDefault() ?? throw new InvalidOperationException("no web view on the screen");
            if (!web.CallCallback(name, "")) throw new InvalidOperationException("no callback " + name);
        }

        private static string Answer(bool ok, string text)
        {
            PhoneDialog dialog;
            lock (PhoneDevice.Dialogs) dialog = PhoneDevice.Dialogs.LastOrDefault();
            if (dialog == null) return "no dialog is open";
            MainThread.Current.Post(() => dialog.Answer.TrySetResult((ok, text)));
            return "";
        }

        /// <summary>Lets pending work finish, raises what a renderer would, then prints the screen.</summary>
        public string Settle(int quietMs = 500)
        {
            for (var round = 0; round < 5; round++)
            {
                MainThread.Current.RunUntilIdle(quietMs);
                if (!RaiseRendererEvents()) break;
            }
            return Show();
        }

        /// <summary>As a renderer does, a pushed page appears before the push completes.</summary>
        private async System.Threading.Tasks.Task<bool> Pushing()
        {
            await System.Threading.Tasks.Task.Yield();
            SendAppearances();
            return true;
        }

        private bool SendAppearances()
        {
            var changed = false;
            var now = new List<Page>();
            var root = App?.MainPage;
            if (root != null) Shown(root.Navigation.ModalStack.LastOrDefault() ?? root, now);
            foreach (var gone in _appeared.Where(p => !now.Contains(p)).ToList())
            {
                _appeared.Remove(gone);
                gone.SendDisappearing();
                changed = true;
            }
            foreach (var page in now.Where(p => _appeared.Add(p)))
            {
                if (page is NavigationPage navigation) ((INavigationPageController)navigation).PushRequested += (s, e) => e.Task = Pushing();
                page.SendAppearing();
                changed = true;
            }
            return changed;
        }

        private bool RaiseRendererEvents()
        {
            var changed = SendAppearances();
            var visible = VisiblePage;
            foreach (var web in visible is ContentPage content ? Descendants(content.Content).OfType<WebView>() : Enumerable.Empty<WebView>())
            {
                if (!_webSources.ContainsKey(web))
                    web.EvaluateJavaScriptRequested += script => System.Threading.Tasks.Task.FromResult<string>(null);
                if (web.Source != null && (!_webSources.TryGetValue(web, out var seen) || !ReferenceEquals(seen, web.Source)))
                {
                    _webSources[web] = web.Source;
                    // Navigated is raised with Success as soon as the Source object changes, with
                    // no Navigating before it and nothing loaded, unlike the Android renderer,
                    // which raises Navigating first and reports the real outcome once the page has
                    // loaded.
                    web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, Screen.Describe(web.Source), WebNavigationResult.Success));
                    changed = true;
                }
                else if (web.Source == null) _webSources[web] = null;
            }
            if (changed) MainThread.Current.RunUntilIdle(100);
            return changed;
        }

        private static void Shown(Page page, List<Page> pages)
        {
            if (page == null) return;
            pages.Add(page);
            switch (page)
            {
                case NavigationPage navigation: Shown(navigation.CurrentPage, pages); break;
                case MasterDetailPage masterDetail: Shown(masterDetail.Master, pages); Shown(masterDetail.Detail, pages); break;
                case TabbedPage tabbed: Shown(tabbed.CurrentPage, pages); break;
            }
        }

        private static IEnumerable<Element> Descendants(Element element)
        {
            if (element == null) yield break;
            yield return element;
            foreach (var child in element.LogicalChildren)
                foreach (var inner in Descendants(child)) yield return inner;
        }

        public string Show()
        {
            var text = new StringBuilder(_screen.Render(VisiblePage));
            lock (PhoneDevice.Dialogs)
                foreach (var dialog in PhoneDevice.Dialogs)
                    text.AppendLine($"[{dialog.Kind}] {dialog.Title}{(string.IsNullOrEmpty(dialog.Title) ? "" : ": ")}{dialog.Message} ({dialog.OkText ?? "ok"}{(dialog.Kind == "Alert" ? "" : " / " + (dialog.CancelText ?? "cancel"))})");
            foreach (var posted in AndroidHost.TakeNewNotifications())
                text.AppendLine($"[notification {posted.Number}] {posted}");
            while (_android.TryDequeue(out var done))
                text.AppendLine("[android] " + done);
            while (PhoneDevice.Events.TryDequeue(out var happened))
                text.AppendLine("[device] " + happened);
            return text.ToString();
        }
    }
}
