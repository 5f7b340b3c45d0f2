// The text-mode device (stand-in for an Android tablet's screen and touch): shows the running
// Xamarin.Forms app as text and acts on it by line commands, from a terminal or a piped file, or
// through the same methods from tests. It creates the Shell's pages, answers dialogs, sends
// appearing/disappearing for tabs and modal pages, shows modal pages on top, and waits for the
// app to be idle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    // A command that the device refuses (no such number, nothing to tap, no dialog open...).
    public class DeviceException : InvalidOperationException
    {
        public DeviceException(string message)
            : base(message)
        {
        }
    }

    public class TextDevice
    {
        /// <summary>
        /// Dialogs wait here in the order they were opened, and only the first is shown and
        /// answered, unlike Android, where each alert, action sheet or prompt opens its own dialog
        /// at once.
        /// </summary>
        readonly List<object> _dialogs = new List<object>();
        readonly Dictionary<TabbedPage, Page> _tabs = new Dictionary<TabbedPage, Page>();
        /// <summary>
        /// Exceptions caught by OnMain and raised through the loop's Error event are kept here
        /// while the app runs on, unlike Android, where an uncaught exception on the UI thread ends
        /// the app.
        /// </summary>
        readonly List<string> _errors = new List<string>();
        int _errorsShown;
        int _modals;
        ShellContent _failed;
        Screen _screen;

        internal TextDevice()
        {
            Loop = new MainLoop();
            Loop.Error += Report;
            Loop.AfterWork += Sync;
            Loop.WaitingForUser = () => DialogCount > 0;
        }

        public static TextDevice Current { get; internal set; }

        public MainLoop Loop { get; }

        public Application Application { get; private set; }

        // Errors thrown on the main loop, each with its stack trace.
        public IReadOnlyList<string> Errors
        {
            get
            {
                lock (_errors)
                    return _errors.ToList();
            }
        }

        // True once the app has closed (back from its first page).
        public bool Closed { get; private set; }

        int DialogCount
        {
            get
            {
                lock (_dialogs)
                    return _dialogs.Count;
            }
        }

        // Runs a user action on the main thread: the device's refusals are thrown to the caller,
        // the app's own exceptions are reported as errors, as on the main loop.
        void OnMain(Action action)
        {
            Loop.Invoke(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e) when (!(e is DeviceException))
                {
                    Report(e);
                }
            });
        }

        // The page on top: the last modal page, else the Shell's (or main page's) current page.
        public Page CurrentPage => Loop.Invoke(() => TopPage());

        // Called by FormsAppCompatActivity.LoadApplication on the main thread.
        internal void Load(Application application)
        {
            Application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Open(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Open(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Open(args));
            Sync();
        }

        void Open(object dialog)
        {
            lock (_dialogs)
                _dialogs.Add(dialog);
        }

        void Report(Exception error)
        {
            if (error is System.Reflection.TargetInvocationException && error.InnerException != null)
                error = error.InnerException;
            lock (_errors)
                _errors.Add(error.ToString());
        }

        // Runs after each piece of main-loop work: creates the current Shell page, enables the
        // shown pages and sends appearing/disappearing when a modal page opens or closes or a
        // TabbedPage changes tab.
        void Sync()
        {
            var main = Application?.MainPage;
            if (main == null)
                return;
            main.IsPlatformEnabled = true;
            if (main is Shell shell)
            {
                var section = shell.CurrentItem?.CurrentItem;
                var content = section?.CurrentItem;
                if (content != null && content != _failed)
                {
                    try
                    {
                        Enable(((IShellContentController)content).GetOrCreateContent());
                    }
                    catch (Exception e)
                    {
                        // A page that fails to build is reported once, not after every tick.
                        _failed = content;
                        Report(e);
                    }
                }
                if (section != null)
                {
                    foreach (var page in section.Stack)
                        Enable(page);
                }
            }
            else
            {
                Enable(main);
            }
            foreach (var modal in main.Navigation.ModalStack)
                Enable(modal);

            // As Android's platform does: the page under a modal page that opens disappears, and
            // appears again when the modal page closes (Shell's ".." from a modal page sends none).
            // Under the first modal page is the top of Shell's stack (Shell itself would pass it on
            // to the modal page).
            var modals = main.Navigation.ModalStack;
            var under = main is Shell top ? top.Navigation.NavigationStack.LastOrDefault() ?? ((IShellContentController)top.CurrentItem?.CurrentItem?.CurrentItem)?.Page : main;
            if (modals.Count > _modals)
                (modals.Count > 1 ? modals[modals.Count - 2] : under)?.SendDisappearing();
            else if (modals.Count < _modals)
                (modals.Count > 0 ? modals[modals.Count - 1] : under)?.SendAppearing();
            _modals = modals.Count;

            for (var page = TopPage(); page is IPageContainer<Page> container; page = container.CurrentPage)
            {
                if (page is TabbedPage tabbed)
                {
                    if (_tabs.TryGetValue(tabbed, out var last) && last != tabbed.CurrentPage)
                    {
                        last?.SendDisappearing();
                        tabbed.CurrentPage?.SendAppearing();
                    }
                    _tabs[tabbed] = tabbed.CurrentPage;
                }
            }
        }

        static void Enable(Page page)
        {
            if (page == null)
                return;
            page.IsPlatformEnabled = true;
            if (page is IPageContainer<Page> container)
                Enable(container.CurrentPage);
            if (page is TabbedPage tabbed)
            {
                foreach (var child in tabbed.Children)
                    child.IsPlatformEnabled = true;
            }
        }

        Page TopPage()
        {
            var main = Application?.MainPage;
            if (main == null)
                return null;
            var modals = main.Navigation.ModalStack;
            if (modals.Count > 0)
                return modals[modals.Count - 1];
            return main is Shell shell ? shell.CurrentPage : main;
        }

        // The screen as text; its numbers are the ones that the actions use until the next one.
        public string Screen() => Loop.Invoke(() =>
        {
            _screen = new Screen();
            var main = Application?.MainPage;
            if (main is Shell shell)
            {
                _screen.Line(0, $"--- {shell.CurrentState?.Location} ---");
                if (shell.FlyoutIsPresented)
                    _screen.Line(0, FlyoutText());
            }
            try
            {
                _screen.Page(TopPage(), 0);
            }
            catch (Exception e)
            {
                Report(e);
                _screen.Line(0, $"! the rest of the screen could not be drawn: {e.Message}");
            }
            object dialog;
            lock (_dialogs)
                dialog = _dialogs.FirstOrDefault();
            if (dialog != null)
                _screen.Line(0, DialogText(dialog));
            return _screen.Text;
        });

        public IReadOnlyList<Target> Targets
        {
            get
            {
                if (_screen == null)
                    Screen();
                return _screen.Targets;
            }
        }

        // The number of the first thing on a fresh screen whose text contains text.
        public int Find(string text)
        {
            var screen = Screen();
            var target = _screen.Targets.FirstOrDefault(t => t.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            if (target == null)
                throw new DeviceException($"Nothing on the screen says \"{text}\":\n{screen}");
            return target.Number;
        }

        public bool WaitIdle() => Loop.WaitIdle();

        public void Tap(int number) => Act(number, "tap", null);

        public void Tap2(int number) => Act(number, "tap2", null);

        public void Type(int number, string text) => Act(number, "type", text);

        public void Pick(int number, int index) => Act(number, "pick", index.ToString(CultureInfo.InvariantCulture));

        public void Set(int number, string value) => Act(number, "set", value);

        public void Tab(int number) => Act(number, "tab", null);

        public void Refresh(int number) => Act(number, "refresh", null);

        public void Go(string route)
        {
            OnMain(() => Navigate(route));
            WaitIdle();
        }

        async void Navigate(string route)
        {
            try
            {
                await Shell.Current.GoToAsync(route);
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        // The hardware back button: closes the flyout, else goes back on a modal page or on the
        // main page (Shell's OnBackButtonPressed); if nothing handles it, the app closes.
        public void Back()
        {
            OnMain(() =>
            {
                var main = Application.MainPage;
                if (main is Shell shell && shell.FlyoutIsPresented)
                {
                    shell.FlyoutIsPresented = false;
                    return;
                }
                if (DialogCount > 0)
                {
                    Dismiss();
                    return;
                }
                var modals = main.Navigation.ModalStack;
                if (modals.Count > 0)
                {
                    if (!modals[modals.Count - 1].SendBackButtonPressed())
                        PopModal(main);
                    return;
                }
                if (!main.SendBackButtonPressed())
                    Closed = true;
            });
            WaitIdle();
        }

        async void PopModal(Page main)
        {
            try
            {
                await main.Navigation.PopModalAsync();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        // Answers the open dialog: an alert or action sheet by the text of one of its buttons,
        // a prompt with the text typed (no text = Cancel).
        public void Answer(string text)
        {
            OnMain(() =>
            {
                object dialog;
                lock (_dialogs)
                    dialog = _dialogs.FirstOrDefault();
                text = text?.Trim() ?? "";
                switch (dialog)
                {
                    case null:
                        throw new DeviceException("No dialog is open.");
                    case AlertArguments alert:
                        if (Same(text, alert.Accept))
                            Close(dialog, () => alert.SetResult(true));
                        else if (Same(text, alert.Cancel))
                            Close(dialog, () => alert.SetResult(false));
                        else
                            throw new DeviceException($"Answer one of: {string.Join(", ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}");
                        break;
                    case ActionSheetArguments sheet:
                        var button = new[] { sheet.Destruction, sheet.Cancel }.Concat(sheet.Buttons ?? Enumerable.Empty<string>()).FirstOrDefault(b => Same(text, b));
                        if (button == null)
                            throw new DeviceException($"Answer one of: {string.Join(", ", ButtonsOf(sheet))}");
                        Close(dialog, () => sheet.SetResult(button));
                        break;
                    case PromptArguments prompt:
                        // A blank answer gives null, as Cancel does, and typed text is trimmed,
                        // unlike Android, where the OK button returns the field's text as entered,
                        // an empty string included.
                        Close(dialog, () => prompt.SetResult(text.Length > 0 ? text : null));
                        break;
                }
            });
            WaitIdle();
        }

        // Back on an open dialog: it closes as if cancelled.
        void Dismiss()
        {
            object dialog;
            lock (_dialogs)
                dialog = _dialogs.FirstOrDefault();
            switch (dialog)
            {
                case AlertArguments alert:
                    Close(dialog, () => alert.SetResult(false));
                    break;
                case ActionSheetArguments sheet:
                    Close(dialog, () => sheet.SetResult(sheet.Cancel));
                    break;
                case PromptArguments prompt:
                    Close(dialog, () => prompt.SetResult(null));
                    break;
            }
        }

        void NoDialog()
        {
            if (DialogCount > 0)
                throw new DeviceException("A dialog is open: answer it first (or back).");
        }

        void Close(object dialog, Action setResult)
        {
            lock (_dialogs)
                _dialogs.Remove(dialog);
            setResult();
        }

        static bool Same(string a, string b) => b != null && string.Equals(a, b.Trim(), StringComparison.OrdinalIgnoreCase);

        static IEnumerable<string> ButtonsOf(ActionSheetArguments sheet) =>
            (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null);

        static string DialogText(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    return $"*** ALERT \"{alert.Title}\": {alert.Message}  {Buttons(alert.Accept, alert.Cancel)}  (answer BUTTON)";
                case ActionSheetArguments sheet:
                    return $"*** CHOOSE \"{sheet.Title}\": {Buttons(ButtonsOf(sheet).ToArray())}  (answer BUTTON)";
                case PromptArguments prompt:
                    return $"*** PROMPT \"{prompt.Title}\": {prompt.Message}{(string.IsNullOrEmpty(prompt.Placeholder) ? "" : $" ({prompt.Placeholder})")}  {Buttons(prompt.Accept, prompt.Cancel)}  (answer TEXT = {prompt.Accept}, answer alone = {prompt.Cancel})";
            }
            return "";
        }

        static string Buttons(params string[] buttons) => string.Join(" ", buttons.Where(b => b != null).Select(b => $"[{b}]"));

        // The flyout: its visible items and menu items, numbered for Menu(number).
        public string Menu() => Loop.Invoke(() =>
        {
            if (!(Application.MainPage is Shell shell))
                throw new DeviceException("The app has no flyout.");
            NoDialog();
            if (FlyoutBehaviorOf(shell) == FlyoutBehavior.Disabled)
                throw new DeviceException("The flyout is disabled on this page.");
            shell.FlyoutIsPresented = true;
            return FlyoutText();
        });

        public void Menu(int number)
        {
            OnMain(() =>
            {
                NoDialog();
                var shell = (Shell)Application.MainPage;
                var items = FlyoutItems(shell);
                if (number < 1 || number > items.Count)
                    throw new DeviceException($"The flyout has items 1 to {items.Count}.");
                shell.FlyoutIsPresented = false;
                ((IShellController)shell).OnFlyoutItemSelected(items[number - 1]);
            });
            WaitIdle();
        }

        public int FindMenu(string text) => Loop.Invoke(() =>
        {
            var items = FlyoutItems((Shell)Application.MainPage);
            var index = items.FindIndex(e => TitleOf(e).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            if (index < 0)
                throw new DeviceException($"The flyout has no item \"{text}\".");
            return index + 1;
        });

        string FlyoutText()
        {
            var items = FlyoutItems((Shell)Application.MainPage);
            var text = new StringBuilder("flyout (menu N):");
            for (int i = 0; i < items.Count; i++)
                text.Append($"  <{i + 1}> {TitleOf(items[i])}");
            return text.ToString();
        }

        static List<Element> FlyoutItems(Shell shell) =>
            ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(group => group).ToList();

        static string TitleOf(Element element) =>
            element is BaseShellItem item ? item.Title : element is MenuItem menu ? menu.Text : element.ToString();

        // The flyout behaviour in force on the current page, as Shell works it out.
        static FlyoutBehavior FlyoutBehaviorOf(Shell shell)
        {
            for (Element element = shell.CurrentPage; element != null && element != shell; element = element.Parent)
            {
                if (element.IsSet(Shell.FlyoutBehaviorProperty))
                    return Shell.GetFlyoutBehavior(element);
            }
            return shell.FlyoutBehavior;
        }

        void Act(int number, string verb, string value)
        {
            OnMain(() =>
            {
                NoDialog();
                var targets = _screen?.Targets;
                if (targets == null || number < 1 || number > targets.Count)
                    throw new DeviceException($"There is no [{number}] on the screen.");
                Actions.Do(targets[number - 1], verb, value);
            });
            WaitIdle();
        }

        // One line command; returns the errors that it caused and the new screen (or the answer).
        public string Run(string line)
        {
            var parts = (line ?? "").Trim().Split(new[] { ' ' }, 2);
            var verb = parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            var args = rest.Split(new[] { ' ' }, 2);
            string output = null;
            try
            {
                switch (verb)
                {
                    case "":
                    case "#":
                        return "";
                    case "screen":
                        break;
                    case "tap":
                    case "tap2":
                    case "tab":
                    case "refresh":
                        Act(Number(args[0]), verb, null);
                        break;
                    case "type":
                    case "set":
                    case "pick":
                        Act(Number(args[0]), verb, args.Length > 1 ? args[1] : "");
                        break;
                    case "menu":
                        if (rest.Length == 0)
                            output = Menu() + Environment.NewLine;
                        else
                            Menu(Number(rest));
                        break;
                    case "go":
                        Go(rest);
                        break;
                    case "back":
                        Back();
                        break;
                    case "answer":
                        Answer(rest);
                        break;
                    case "wait":
                        if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                            throw new DeviceException($"\"{rest}\" is not a number of seconds.");
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
                        WaitIdle();
                        break;
                    case "quit":
                        Closed = true;
                        return "";
                    default:
                        if (verb.StartsWith("#"))
                            return "";
                        throw new DeviceException("Commands: tap N, tap2 N, type N TEXT, pick N INDEX, set N VALUE, tab N, refresh N, menu, menu N, go ROUTE, back, answer TEXT, wait SECONDS, screen, quit");
                }
            }
            catch (DeviceException e)
            {
                output = $"! {e.Message}{Environment.NewLine}";
            }
            return NewErrors() + (output ?? (Closed ? "(the app has closed)" + Environment.NewLine : Screen()));
        }

        static int Number(string text)
        {
            if (!int.TryParse(text, out var number))
                throw new DeviceException($"\"{text}\" is not a number.");
            return number;
        }

        string NewErrors()
        {
            var text = new StringBuilder();
            lock (_errors)
            {
                for (; _errorsShown < _errors.Count; _errorsShown++)
                {
                    var lines = _errors[_errorsShown].Split('\n');
                    text.AppendLine("! error: " + string.Join("\n    ", lines.Take(6).Select(l => l.TrimEnd())));
                }
            }
            return text.ToString();
        }
    }
}
