// Stands in for the phone's screen and the person using it: shows the current page as numbered lines,
// takes commands (tap, type, check, swipe, back, scan...) and answers to alerts from the input, and
// runs the app's main loop until the input ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class TextScreen
    {
        static TextReader input;
        static TextWriter output;
        static MainLoop prepared;
        static SynchronizationContext previousContext;

        /// <summary>Where commands come from (default Console.In); read when LoadApplication starts.</summary>
        public static TextReader In { get => input ?? Console.In; set => input = value; }
        /// <summary>Where the screen is printed (default Console.Out).</summary>
        public static TextWriter Out { get => output ?? Console.Out; set => output = value; }
        /// <summary>How long the app's queue must stay empty before the next command is taken.</summary>
        public static TimeSpan SettleTime { get; set; } = TimeSpan.FromMilliseconds(250);
        /// <summary>How long to wait for async void work (Task.Delay, retries) that shows no activity.</summary>
        public static TimeSpan BusyWait { get; set; } = TimeSpan.FromSeconds(3);
        /// <summary>A Device.StartTimer timer due within this is waited for (its first tick).</summary>
        public static TimeSpan TimerWindow { get; set; } = TimeSpan.FromSeconds(5);
        /// <summary>The longest wait for quiet after a command; then the next command is taken anyway.</summary>
        public static TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(60);

        internal static Session Current { get; private set; }

        /// <summary>Forms.Init: a new main loop on this thread, current from now on.</summary>
        internal static MainLoop Prepare()
        {
            prepared?.Stop();
            if (!(SynchronizationContext.Current is MainLoop)) previousContext = SynchronizationContext.Current;
            prepared = new MainLoop();
            SynchronizationContext.SetSynchronizationContext(prepared);
            return prepared;
        }

        internal static void Run(Activity activity, Application application)
        {
            var loop = prepared != null && prepared.Thread == Thread.CurrentThread && !prepared.Stopped ? prepared : Prepare();
            var session = new Session(loop, activity, application, In, Out);
            Current = session;
            try
            {
                session.Run();
            }
            finally
            {
                session.Dispose();
                Current = null;
                prepared = null;
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
            session.Crash?.Throw();
        }

        /// <summary>A line from the device (an opened link...), printed where the screen is.</summary>
        internal static void Notice(string line)
        {
            if (Current != null) Current.Write(line);
            else lock (Out) Out.WriteLine(line);
        }
    }

    /// <summary>A numbered line of the screen and what a person can do to it.</summary>
    sealed class Target
    {
        public Element Element;
        public Func<string> Tap, Check, Enter;      // each returns null, or what went wrong
        public Func<string, string> Type;
        public Func<string, int, string> Swipe;     // direction, which item of that side (1...)
    }

    /// <summary>A question the screen asks (alert, action sheet, prompt, picker), answered by a line.</summary>
    sealed class Question
    {
        public List<string> Lines;
        public Func<string, string> Answer;          // null when taken, else why the answer won't do
        public bool Printed;
    }

    sealed class Session : IDisposable
    {
        const string Help = "commands: tap N | type N text | check N | enter N | swipe N left|right|up|down [K] | back | scan TEXT | screen | wait MS | quit";

        readonly MainLoop loop;
        readonly Activity activity;
        readonly Application app;
        readonly TextWriter output;
        readonly InputPump input;
        readonly bool interactive;
        readonly Queue<Question> questions = new Queue<Question>();
        List<Page> shown = new List<Page>();
        Dictionary<(Element, object, DataTemplate), View> itemViews = new Dictionary<(Element, object, DataTemplate), View>();
        ScreenRender screen;
        string lastPrinted;
        bool needPrint = true, forcePrint, dirty = true, closing, prompted, warned;
        long commandStart = MainLoop.Now, waitUntil;
        int asyncBaseline;

        public ExceptionDispatchInfo Crash { get; private set; }

        public Session(MainLoop loop, Activity activity, Application app, TextReader reader, TextWriter output)
        {
            this.loop = loop;
            this.activity = activity;
            this.app = app;
            this.output = output;
            interactive = reader == Console.In && !Console.IsInputRedirected;
            input = InputPump.For(reader);
            input.Listener = loop;
            HttpWatch.Start();
            HttpWatch.Listener = loop;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) => Ask(AlertQuestion(a)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) => Ask(SheetQuestion(a)));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) => Ask(PromptQuestion(a)));
            // what the device's stand-ins hand to other apps (browser, settings) is printed
            MessagingCenter.Subscribe<object, string>(this, NoticeSignalName, (sender, line) => Write(line));
        }

        /// <summary>The message (sender object, a line) that the device's stand-ins send to be printed.</summary>
        public const string NoticeSignalName = "MelroNex.TextScreen.Notice";

        public void Dispose()
        {
            loop.Stop();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            MessagingCenter.Unsubscribe<object, string>(this, NoticeSignalName);
            if (input.Listener == loop) input.Listener = null;
            if (HttpWatch.Listener == loop) HttpWatch.Listener = null;
        }

        public void Run()
        {
            loop.Enqueue(app.SendStart);   // as the activity's OnStart
            try
            {
                while (!loop.Stopped && !closing)
                {
                    if (loop.RunOne()) { AfterWork(); continue; }
                    long now = MainLoop.Now;
                    bool quiet = IsQuiet(now);
                    if (quiet || now - commandStart > (long)TextScreen.MaxWait.TotalMilliseconds)
                    {
                        if (!quiet && !warned) Write("(the app is still busy)");
                        warned = !quiet;
                        if (OnQuiet()) continue;
                        loop.Wait(500);
                    }
                    else loop.Wait(20);
                }
            }
            catch (Exception e)
            {
                Write("!! CRASH " + e);
                Crash = ExceptionDispatchInfo.Capture(e);
            }
        }

        public void Write(string line)
        {
            lock (output)
            {
                output.WriteLine(line);
                output.Flush();
            }
        }

        /// <summary>The app closes (Application.Quit, the activity finishing).</summary>
        public void Close()
        {
            if (closing) return;
            closing = true;
            Write("== closed ==");
        }

        void AfterWork()
        {
            dirty = true;
            if (activity.IsFinishing) Close();
            else UpdateShownPage();
        }

        bool IsQuiet(long now)
        {
            if (loop.HasWork) return false;
            long last = Math.Max(loop.LastActivity, HttpWatch.LastChange);
            if (now - last < (long)TextScreen.SettleTime.TotalMilliseconds || now < waitUntil) return false;
            if (HttpWatch.Busy((long)TextScreen.MaxWait.TotalMilliseconds / 2)) return false;
            if (loop.FirstTickDueWithin((long)TextScreen.TimerWindow.TotalMilliseconds)) return false;
            if (questions.Count > 0) return true;
            return loop.AsyncOperations <= asyncBaseline || now - last >= (long)TextScreen.BusyWait.TotalMilliseconds;
        }

        /// <summary>The app is quiet: print what changed, then take one line. False when there is none yet.</summary>
        bool OnQuiet()
        {
            UpdateShownPage();
            if (closing || loop.HasWork) return true;   // pages that appeared have work to do first
            if (WebViewLoader.Load(shown.LastOrDefault())) { AfterWork(); return true; }
            if (needPrint) Print();
            var question = questions.Count > 0 ? questions.Peek() : null;
            if (question != null && !question.Printed)
            {
                question.Lines.ForEach(Write);
                question.Printed = true;
            }
            if (!input.TryTake(out var line, out bool atEnd))
            {
                if (atEnd) closing = true;
                else if (interactive && !prompted) { lock (output) { output.Write("> "); output.Flush(); } prompted = true; }
                return atEnd;
            }
            prompted = false;
            string text = line.Trim();
            if (text.StartsWith("#")) return true;
            if (question != null)
            {
                Echo(text);
                string problem = question.Answer(text);
                if (problem != null) Write(problem);
                else { questions.Dequeue(); Started(keepBaseline: true); }
                return true;
            }
            if (text.Length == 0) return true;
            if (dirty)
            {
                // the app changed the screen since it was printed: show what the numbers now mean
                var now = Render();
                if (screen == null || !now.Targets.Select(t => t.Element).SequenceEqual(screen.Targets.Select(t => t.Element))) Show(now);
                else screen = now;
            }
            Echo(text);
            Started();
            string error = Execute(text);
            if (error != null) { Write(error); needPrint = false; }
            loop.LastActivity = MainLoop.Now;
            AfterWork();
            return true;
        }

        /// <summary>A command or answer starts the app's work; async void methods running before a
        /// command (not an answer, which their awaits may wait for) are not waited for.</summary>
        void Started(bool keepBaseline = false)
        {
            needPrint = true;
            commandStart = loop.LastActivity = MainLoop.Now;
            if (!keepBaseline) asyncBaseline = loop.AsyncOperations;
        }

        void Echo(string text)
        {
            if (!interactive) Write("> " + text);
        }

        ScreenRender Render()
        {
            var render = new ScreenRender(shown, itemViews, Ask);
            itemViews = render.NewViews;
            dirty = false;
            return render;
        }

        void Print()
        {
            var render = Render();
            if (!forcePrint && render.Text == lastPrinted) { screen = render; Write("(screen unchanged)"); }
            else Show(render);
            needPrint = forcePrint = false;
        }

        void Show(ScreenRender render)
        {
            screen = render;
            lastPrinted = render.Text;
            lock (output)
            {
                output.Write(render.Text);
                output.Flush();
            }
        }

        // ---- commands ----

        string Execute(string text)
        {
            var parts = text.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0].ToLowerInvariant())
            {
                case "tap": return On(rest, out var t, out _) ?? (t.Tap == null ? $"?? [{rest}] can't be tapped" : t.Tap());
                case "check": return On(rest, out t, out _) ?? (t.Check == null ? $"?? [{rest}] can't be checked" : t.Check());
                case "enter": return On(rest, out t, out _) ?? (t.Enter == null ? $"?? [{rest}] takes no enter" : t.Enter());
                case "type":
                    return On(rest, out t, out string typed) ?? (t.Type == null ? $"?? [{rest.Split(' ')[0]}] can't be typed in" : t.Type(typed));
                case "swipe":
                    {
                        if (On(rest, out t, out string how) is string error) return error;
                        var words = how.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (words.Length == 0 || !new[] { "left", "right", "up", "down" }.Contains(words[0])) return "?? swipe N left|right|up|down [K]";
                        int which = words.Length > 1 && int.TryParse(words[1], out int k) ? k : 1;
                        return t.Swipe == null ? $"?? [{rest.Split(' ')[0]}] can't be swiped" : t.Swipe(words[0], which);
                    }
                case "back":
                    activity.OnBackPressed();
                    return null;
                case "scan": return Scan(rest);
                case "screen":
                    forcePrint = true;
                    return null;
                case "wait":
                    if (!int.TryParse(rest, out int ms)) return "?? wait MS";
                    waitUntil = MainLoop.Now + ms;
                    return null;
                case "quit":
                case "exit":
                    closing = true;
                    return null;
                case "help":
                    Write(Help);
                    needPrint = false;
                    return null;
                default:
                    return "?? unknown command; " + Help;
            }
        }

        /// <summary>Finds the numbered line of "N rest..."; null, or what went wrong.</summary>
        string On(string args, out Target target, out string rest)
        {
            var parts = args.Split(new[] { ' ' }, 2);
            rest = parts.Length > 1 ? parts[1] : "";
            target = null;
            if (!int.TryParse(parts[0], out int n)) return "?? which number?";
            if (screen == null || n < 1 || n > screen.Targets.Count) return $"?? no [{n}] on the screen";
            target = screen.Targets[n - 1];
            return null;
        }

        string Scan(string text)
        {
            var page = shown.LastOrDefault();
            foreach (var element in page == null ? Enumerable.Empty<Element>() : new[] { (Element)page }.Concat(page.Descendants()))
            {
                var scan = element.GetType().GetMethod("Scan", BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(string) }, null);
                if (scan != null && scan.ReturnType == typeof(void) && (!(element is VisualElement v) || v.IsVisible))
                {
                    scan.Invoke(element, new object[] { text });
                    return null;
                }
            }
            return "?? nothing on this screen scans";
        }

        // ---- pages ----

        List<Page> Chain()
        {
            var chain = new List<Page>();
            var page = app.MainPage;
            if (page == null) return chain;
            var modals = page.Navigation.ModalStack;
            if (modals.Count > 0) page = modals[modals.Count - 1];
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = page is NavigationPage n ? n.CurrentPage
                    : page is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail)
                    : page is TabbedPage t ? t.CurrentPage
                    : page is CarouselPage c ? c.CurrentPage
                    : (Page)null;
            }
            return chain;
        }

        /// <summary>Appearing/Disappearing as the phone sends them when the page on the screen changes.</summary>
        void UpdateShownPage()
        {
            for (int round = 0; round < 10; round++)
            {
                var chain = Chain();
                if (chain.SequenceEqual(shown)) return;
                foreach (var page in chain) page.IsPlatformEnabled = true;
                var gone = shown.Where(p => !chain.Contains(p)).Reverse().ToList();
                var fresh = chain.Where(p => !shown.Contains(p)).ToList();
                shown = chain;
                needPrint = dirty = true;
                foreach (var page in gone) page.SendDisappearing();
                foreach (var page in fresh) page.SendAppearing();
            }
        }

        /// <summary>Hardware back, as the activity sends it to the pages; false if nobody took it.</summary>
        public bool SendBackToPages()
        {
            var root = Chain().FirstOrDefault();
            return root != null && root.SendBackButtonPressed();
        }

        // ---- alerts, action sheets, prompts ----

        void Ask(Question question)
        {
            if (Thread.CurrentThread != loop.Thread) { loop.Enqueue(() => Ask(question)); return; }
            questions.Enqueue(question);
        }

        static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b, StringComparison.OrdinalIgnoreCase);

        static Question AlertQuestion(AlertArguments a)
        {
            string buttons = a.Accept != null ? $"[{a.Accept}/{a.Cancel}]" : $"[{a.Cancel}]";
            string title = string.IsNullOrEmpty(a.Title) ? "" : ScreenRender.OneLine(a.Title) + ": ";
            return new Question
            {
                Lines = new List<string> { $"!! ALERT {title}{ScreenRender.OneLine(a.Message)} {buttons}" },
                Answer = s =>
                {
                    bool? yes = a.Accept == null || s.Length == 0 ? false
                        : Same(a.Accept, s) ? true : Same(a.Cancel, s) ? false
                        : new[] { "yes", "y", "si", "sì", "ok", "1", "true" }.Contains(s.ToLowerInvariant()) ? true
                        : new[] { "no", "n", "2", "false", "cancel" }.Contains(s.ToLowerInvariant()) ? false
                        : (bool?)null;
                    if (yes == null) return $"?? answer yes ({a.Accept}) or no ({a.Cancel})";
                    a.SetResult(yes.Value);
                    return null;
                },
            };
        }

        static Question SheetQuestion(ActionSheetArguments a)
        {
            var options = (a.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
            if (a.Destruction != null) options.Add(a.Destruction);
            if (a.Cancel != null) options.Add(a.Cancel);
            var lines = new List<string> { "!! ACTION SHEET" + (string.IsNullOrEmpty(a.Title) ? ":" : " " + ScreenRender.OneLine(a.Title) + ":") };
            for (int i = 0; i < options.Count; i++)
                lines.Add($"[{i + 1}]".PadRight(5) + options[i]
                    + (i == options.Count - 1 && a.Cancel != null ? " (cancel)" : options[i] == a.Destruction ? " (destructive)" : ""));
            return new Question
            {
                Lines = lines,
                Answer = s =>
                {
                    string choice = s.Length == 0 ? a.Cancel
                        : int.TryParse(s, out int n) && n >= 1 && n <= options.Count ? options[n - 1]
                        : options.FirstOrDefault(o => Same(o, s));
                    if (choice == null && s.Length > 0) return "?? answer with a number from the list (or an empty line to cancel)";
                    a.SetResult(choice);
                    return null;
                },
            };
        }

        static Question PromptQuestion(PromptArguments a)
        {
            string title = string.IsNullOrEmpty(a.Title) ? "" : ScreenRender.OneLine(a.Title) + ": ";
            string hint = (string.IsNullOrEmpty(a.Placeholder) ? "" : $" (\"{a.Placeholder}\")")
                + (string.IsNullOrEmpty(a.InitialValue) ? "" : $" = \"{a.InitialValue}\"");
            return new Question
            {
                Lines = new List<string> { $"!! PROMPT {title}{ScreenRender.OneLine(a.Message)}{hint} [{a.Accept}/{a.Cancel}]" },
                Answer = s =>
                {
                    // An empty line is the only way to cancel this prompt here, and it gives null.
                    // So an empty text can never be accepted, whereas on Android the accept button
                    // returns the field's text, which may be empty, and only the cancel button
                    // gives null.
                    a.SetResult(s.Length == 0 ? null : a.MaxLength > 0 && s.Length > a.MaxLength ? s.Substring(0, a.MaxLength) : s);
                    return null;
                },
            };
        }
    }
}
