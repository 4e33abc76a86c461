// The console host: runs a Xamarin.Forms Application as a phone would, with the terminal as its
// screen and its keyboard. Start sets up the console platform, creates the app, sends it Start,
// pumps its main loop and draws the screen; Execute runs one command line (tap, type, tab, menu,
// back, refresh, show, help, quit), pumps, and draws again. Showing a page sends it Appearing
// (and the pages that it replaces Disappearing), once per change of the shown page; showing a
// list row sends its ListView's ItemAppearing, so that lists that load more at their end do so.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace dalvetra.Host
{
    public sealed class ConsoleHost
    {
        /// <summary>
        /// Bounds Draw's settle loop. Since round starts at 0, at most 26 screens are read before
        /// the latest one is printed, even if pages or rows keep changing.
        /// </summary>
        private const int MaxSettleRounds = 25;

        public const string Help =
            "Commands (X is an element's number on the screen, or \"the start of its text\" in double quotes):\n" +
            "  tap X          tap a button, a list row, a switch, a checkbox or a tappable element\n" +
            "  type X text    type text into an entry, an editor or a search bar (a search bar also searches)\n" +
            "  tab X          select a tab by its number or its title\n" +
            "  menu           open the flyout menu\n" +
            "  back           the phone's back button\n" +
            "  refresh [X]    pull a list to refresh (the first list when X is left out)\n" +
            "  show           draw the screen again\n" +
            "  help           this text\n" +
            "  quit           end the app";

        private readonly TextWriter output;
        private readonly ScreenReader reader = new ScreenReader();
        private MainLoop loop;
        /// <summary>
        /// The chain of shown pages that last got Appearing, root first. It is compared with the
        /// newly shown chain to find what appeared and what left.
        /// </summary>
        private List<Page> appeared = new List<Page>();
        /// <summary>
        /// For each list, the items drawn last time with their cells. Items are keyed by reference,
        /// so two equal but separate items count as two rows.
        /// </summary>
        private Dictionary<ListView, Dictionary<object, Cell>> shownRows = new Dictionary<ListView, Dictionary<object, Cell>>();
        private Screen screen;
        private TimeSpan maxWait = TimeSpan.FromSeconds(30);

        public ConsoleHost(TextWriter output)
        {
            this.output = output ?? throw new ArgumentNullException(nameof(output));
        }

        /// <summary>The app that Start created.</summary>
        public Application App { get; private set; }

        /// <summary>The screen drawn last, as text.</summary>
        public string Screen => screen?.Text ?? "";

        /// <summary>True once quit was given.</summary>
        public bool HasQuit { get; private set; }

        /// <summary>How long one command may wait for the app's work in all (default 30 s).</summary>
        public TimeSpan MaxWait
        {
            get => maxWait;
            // Applies at once to a running loop. Before Start the value is kept, and Start passes
            // it to the new loop.
            set { maxWait = value; if (loop != null) loop.MaxPump = value; }
        }

        /// <summary>Sets up the platform, creates the app, sends it Start, pumps and draws.</summary>
        public void Start(Func<Application> createApp)
        {
            if (createApp == null)
            {
                throw new ArgumentNullException(nameof(createApp));
            }
            // The platform must be set up before the loop and the app are created. The loop is
            // stored on the platform, which holds one loop for the process.
            ConsolePlatform.Init();
            loop = new MainLoop(output) { MaxPump = maxWait };
            ConsolePlatform.Loop = loop;
            // Animations left over from an app started before in this process are ended.
            if (ConsolePlatform.Ticker.IsRunning)
            {
                // Runs inside the loop so animation completions fire as they would on the app's
                // own thread.
                loop.Run(() => ConsolePlatform.Ticker.FinishAll());
            }
            loop.Run(() =>
            {
                App = createApp();
                // Application.Current is set in the same step as creation, so code the app runs
                // when started or drawn finds it.
                Application.Current = App;
            }, catchErrors: false);
            // Start is sent only after creation has finished. Draw then sends the first Appearing.
            loop.Run(() => App.SendStart());
            Draw();
        }

        /// <summary>Runs one command line, then draws the screen again. False after quit.</summary>
        public bool Execute(string commandLine)
        {
            if (App == null)
            {
                throw new InvalidOperationException("Start the host first.");
            }
            if (HasQuit)
            {
                return false;
            }
            // The first word is the verb, lowercased, and the rest is trimmed. For example, "Tap
            // \"Sign in\"" gives "tap" and "\"Sign in\"".
            var line = (commandLine ?? "").Trim();
            if (line.Length == 0)
            {
                return true;
            }
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            // Re-pointed before each command, so the platform works through this host's loop even
            // if another host has replaced it since.
            ConsolePlatform.Loop = loop;
            Action action = null;
            switch (verb)
            {
                case "quit":
                case "exit":
                    HasQuit = true;
                    return false;
                case "help":
                case "?":
                    output.WriteLine(Help);
                    return true;
                case "show":
                    // An empty action still goes through the loop and Draw, so pending work is
                    // pumped and the screen is drawn again.
                    action = () => { };
                    break;
                case "tap":
                    // Each command builder checks its target now and returns null after printing
                    // why. It returns a deferred action only when something can be done.
                    action = Tap(rest);
                    break;
                case "type":
                    action = Type(rest);
                    break;
                case "tab":
                    action = SelectTab(rest);
                    break;
                case "menu":
                    action = OpenMenu();
                    break;
                case "back":
                    // A method group is never null, so back always runs and redraws.
                    action = Back;
                    break;
                case "refresh":
                    action = Refresh(rest);
                    break;
                default:
                    output.WriteLine("Unknown command: " + verb + " (help lists the commands)");
                    return true;
            }
            // No redraw after a refused command. The error line stands alone.
            if (action != null)
            {
                loop.Run(action);
                Draw();
            }
            return true;
        }

        // ---- drawing -------------------------------------------------------------------------

        /// <summary>
        /// Sends Appearing / Disappearing and ItemAppearing until the shown screen stays the same
        /// (bounded), pumping after each, then prints the screen.
        /// </summary>
        private void Draw()
        {
            // Each round sends page events, pumps the work they start, reads the screen, then
            // sends row events and pumps again. It stops when neither kind of event was sent, when
            // nothing could be read, or when the round bound is reached.
            for (var round = 0; ; round++)
            {
                var changed = loop.Call(UpdateAppearing);
                if (changed)
                {
                    // Pumping only after a change lets OnAppearing handlers, such as a first Load,
                    // finish before the screen is read.
                    loop.Pump();
                }
                var read = loop.Call(() => reader.Read(App));
                // A failed read keeps the previous screen, which is then printed.
                screen = read ?? screen;
                if (read == null || round >= MaxSettleRounds)
                {
                    break;
                }
                var rowsAppeared = loop.Call(() => UpdateRows(read));
                if (rowsAppeared)
                {
                    // Pumping here lets a list that loads more on its last row add that page,
                    // which the next round reads and draws.
                    loop.Pump();
                }
                if (!changed && !rowsAppeared)
                {
                    break;
                }
            }
            output.Write(screen?.Text ?? "(nothing to show)\n");
            output.Flush();
        }

        /// <summary>The pages left get Disappearing (top first), the pages shown Appearing (root first).</summary>
        private bool UpdateAppearing()
        {
            // Pages that stay in the shown chain get neither event. Only the difference between
            // the old chain and the new one is sent.
            var chain = ScreenReader.ShownChain(App, out _);
            if (chain.SequenceEqual(appeared))
            {
                return false;
            }
            var old = appeared;
            appeared = chain;
            // For example, old [Nav, A, B] and new [Nav, A, C] send Disappearing to B, then
            // Appearing to C. Leaving pages are walked from the top down, and arriving pages from
            // the root up.
            foreach (var page in Enumerable.Reverse(old).Where(p => !chain.Contains(p)))
            {
                page.SendDisappearing();
            }
            foreach (var page in chain.Where(p => !old.Contains(p)))
            {
                page.SendAppearing();
            }
            return true;
        }

        /// <summary>ItemAppearing for rows shown now and not before; ItemDisappearing for rows gone.</summary>
        private bool UpdateRows(Screen read)
        {
            // Rows without an item, such as headers, are ignored for both events.
            var now = new Dictionary<ListView, Dictionary<object, Cell>>();
            foreach (var row in read.Rows.Where(r => r.Item != null))
            {
                if (!now.TryGetValue(row.List, out var items))
                {
                    // Reference equality matches the rows by the same objects that shownRows
                    // tracks.
                    now[row.List] = items = new Dictionary<object, Cell>(ReferenceEqualityComparer.Instance);
                }
                items[row.Item] = row.Cell;
            }
            var before = shownRows;
            shownRows = now;
            foreach (var list in before)
            {
                // A row counts as gone when its list is no longer on screen at all, or when its
                // item is missing from that list's shown rows.
                foreach (var gone in list.Value.Where(r => !now.TryGetValue(list.Key, out var items) || !items.ContainsKey(r.Key)))
                {
                    list.Key.SendCellDisappearing(gone.Value);
                }
            }
            var appearedAny = false;
            foreach (var row in read.Rows.Where(r => r.Item != null))
            {
                // Each row is compared with the rows before, so rows that are still on screen get
                // no second ItemAppearing.
                if (!before.TryGetValue(row.List, out var items) || !items.ContainsKey(row.Item))
                {
                    row.List.SendCellAppearing(row.Cell);
                    appearedAny = true;
                }
            }
            return appearedAny;
        }

        // ---- finding elements ----------------------------------------------------------------

        /// <summary>
        /// The item that X names: its number, or "text" (the start of its shown text, ignoring
        /// case; an exact match first). Items that suit the command are preferred.
        /// </summary>
        private ScreenItem Find(string target, Func<ScreenItem, bool> suits, out string rest)
        {
            // rest returns whatever follows the element, such as the text for type.
            rest = "";
            target = (target ?? "").Trim();
            if (target.Length == 0 || screen == null)
            {
                output.WriteLine("Which element? Give its number or \"the start of its text\".");
                return null;
            }
            // For example, "\"sign in\" hello" gives the text "sign in" and the rest "hello".
            // Without a closing quote, everything after the opening quote is the text and rest is
            // empty.
            if (target[0] == '"')
            {
                var end = target.IndexOf('"', 1);
                var text = end < 0 ? target.Substring(1) : target.Substring(1, end - 1);
                rest = end < 0 ? "" : target.Substring(end + 1);
                rest = rest.StartsWith(" ") ? rest.Substring(1) : rest;
                // Elements that suit the command are tried first, then any element. So "tap
                // \"Save\"" prefers a Save button over a label that reads "Save changes".
                var found = Match(text, screen.Items.Where(suits)) ?? Match(text, screen.Items);
                if (found == null)
                {
                    output.WriteLine("Nothing on the screen starts with \"" + text + "\".");
                }
                return found;
            }
            var space = target.IndexOf(' ');
            var word = space < 0 ? target : target.Substring(0, space);
            rest = space < 0 ? "" : target.Substring(space + 1);
            // Numbers are 1-based, matching the numbers printed on the screen. Anything outside 1
            // to Count is rejected.
            if (int.TryParse(word, out var number) && number >= 1 && number <= screen.Items.Count)
            {
                return screen.Items[number - 1];
            }
            output.WriteLine("No element " + word + " on the screen (give its number, or \"the start of its text\" in quotes).");
            return null;
        }

        /// <summary>
        /// Each item can have several keys. An exact match, ignoring case, on any key wins over a
        /// prefix match. An empty text skips the exact matches on non-empty keys and matches the
        /// first item that has a non-empty key.
        /// </summary>
        private static ScreenItem Match(string text, IEnumerable<ScreenItem> items)
        {
            var list = items.ToList();
            text = text.Trim();
            return list.FirstOrDefault(i => i.Keys.Any(k => string.Equals(k, text, StringComparison.OrdinalIgnoreCase)))
                ?? list.FirstOrDefault(i => i.Keys.Any(k => k.Length > 0 && k.StartsWith(text, StringComparison.OrdinalIgnoreCase)));
        }

        internal static bool HasTapRecognizer(Element element) =>
            element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        /// <summary>The element itself or the nearest one around it that a tap reaches.</summary>
        internal static View FindTapRecognizer(Element element)
        {
            // The walk stops at the page, so a recognizer on the page itself is never used.
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (HasTapRecognizer(e))
                {
                    return (View)e;
                }
            }
            return null;
        }

        // ---- commands ------------------------------------------------------------------------

        private Action Tap(string target)
        {
            var item = Find(target, i => i.CanTap, out _);
            if (item == null)
            {
                return null;
            }
            var element = item.Target as Element;
            // && binds tighter than ||, so each test pairs one type with that element's IsEnabled.
            // A disabled button, cell or menu item is refused before any tap is built.
            if (element is VisualElement visual && !visual.IsEnabled || item.Target is Cell cell && !cell.IsEnabled
                || item.Target is MenuItem menuItem && !menuItem.IsEnabled)
            {
                output.WriteLine("Element " + item.Number + " is disabled.");
                return null;
            }
            // The order matters: SwitchCell and list rows must come before the plain Cell case,
            // which would otherwise catch them.
            switch (item.Target)
            {
                case Button button:
                    return () => button.SendClicked();
                case ImageButton imageButton:
                    return () => imageButton.SendClicked();
                case Switch toggle:
                    return () => toggle.IsToggled = !toggle.IsToggled;
                case CheckBox check:
                    return () => check.IsChecked = !check.IsChecked;
                case SwitchCell switchCell:
                    return () => switchCell.On = !switchCell.On;
                case ToolbarItem tool:
                    return () => ((IMenuItemController)tool).Activate();
                case Cell rowCell when item.Kind == ItemKind.Row:
                    // A list row is tapped through its ListView with its index, as a real touch
                    // would be. That selects the row and raises ItemTapped.
                    return () => item.List.NotifyRowTapped(item.RowIndex, rowCell);
                case Cell tableCell:
                    // A table cell has no public tap method, so its OnTapped is called through
                    // reflection.
                    return () => typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(tableCell, null);
            }
            // Other elements, such as labels and images, are tapped through the nearest tap
            // recognizer on them or on a parent.
            var tapped = FindTapRecognizer(element);
            if (tapped != null)
            {
                return () =>
                {
                    // Only single-tap recognizers fire. The list is copied first, so a handler
                    // that changes the recognizers does not break the loop.
                    foreach (var recognizer in tapped.GestureRecognizers.OfType<TapGestureRecognizer>().Where(r => r.NumberOfTapsRequired <= 1).ToList())
                    {
                        recognizer.SendTapped(tapped);
                    }
                };
            }
            if (item.Kind == ItemKind.Checkbox && element != null)
            {
                // Works on any element with an IsChecked property. An unknown state (null) becomes
                // checked, and only a checked state is cleared.
                return () => element.GetType().GetProperty("IsChecked").SetValue(element, ScreenReader.CheckedState(element) != true);
            }
            output.WriteLine("Element " + item.Number + " does nothing when tapped" + (item.CanType ? " (type into it with: type " + item.Number + " text)." : "."));
            return null;
        }

        private Action Type(string arguments)
        {
            var item = Find(arguments, i => i.CanType, out var text);
            if (item == null)
            {
                return null;
            }
            switch (item.Target)
            {
                // The search bar case comes first, so typing into one also presses its search
                // button instead of just setting the text.
                case SearchBar search when search.IsEnabled:
                    return () =>
                    {
                        search.Text = text;
                        search.OnSearchButtonPressed();
                    };
                case InputView input when input.IsEnabled && !input.IsReadOnly:
                    return () => input.Text = text;
                case EntryCell cell when cell.IsEnabled:
                    return () => cell.Text = text;
                // Entries that fail the enabled or read-only checks above reach this case. They
                // get an explanation instead of the generic message below.
                case InputView _:
                case EntryCell _:
                    output.WriteLine("Element " + item.Number + " takes no typing now (disabled or read-only).");
                    return null;
            }
            output.WriteLine("Element " + item.Number + " is not an entry, an editor or a search bar.");
            return null;
        }

        private Action SelectTab(string target)
        {
            var tabs = screen?.Tabs;
            // Tabs are hidden behind a modal page or an open flyout, so they cannot be chosen
            // then.
            if (tabs == null || screen.IsModal || (screen.Flyout?.IsPresented ?? false))
            {
                output.WriteLine("There are no tabs on this screen.");
                return null;
            }
            target = target.Trim().Trim('"');
            var children = tabs.Children.ToList();
            Page tab = null;
            // A number picks a tab by its position. Otherwise an exact title wins over a title
            // that starts with the text, both ignoring case.
            if (int.TryParse(target, out var number) && number >= 1 && number <= children.Count)
            {
                tab = children[number - 1];
            }
            tab = tab ?? children.FirstOrDefault(t => string.Equals(t.Title, target, StringComparison.OrdinalIgnoreCase))
                ?? children.FirstOrDefault(t => target.Length > 0 && (t.Title ?? "").StartsWith(target, StringComparison.OrdinalIgnoreCase));
            if (tab == null)
            {
                output.WriteLine("No tab " + target + " (tabs: " + string.Join(", ", children.Select(t => t.Title)) + ").");
                return null;
            }
            // Setting CurrentPage switches the tab. The next Draw sends the Appearing and
            // Disappearing events for the change.
            return () => tabs.CurrentPage = tab;
        }

        private Action OpenMenu()
        {
            var flyout = screen?.Flyout;
            if (flyout == null)
            {
                output.WriteLine("There is no menu on this screen.");
                return null;
            }
            return () => flyout.IsPresented = true;
        }

        /// <summary>Android's back button: the flyout closes; else the shown root handles it or pops.</summary>
        private void Back()
        {
            var main = App.MainPage;
            var modal = main?.Navigation.ModalStack.LastOrDefault();
            // An open flyout takes the press first, but only when no modal page covers it.
            if (modal == null && main is FlyoutPage flyout && flyout.IsPresented)
            {
                flyout.IsPresented = false;
                return;
            }
            var root = modal ?? main;
            // The top modal page, or else the main page, gets the press. False means no page
            // handled it.
            if (root != null && !root.SendBackButtonPressed())
            {
                output.WriteLine("(back: nothing to go back to; a phone would leave the app)");
            }
        }

        private Action Refresh(string target)
        {
            ListView list;
            if (target.Trim().Length == 0)
            {
                // Without a target, the first list on the screen is used.
                list = screen?.Items.Where(i => i.Kind == ItemKind.List).Select(i => i.List).FirstOrDefault();
            }
            else
            {
                list = Find(target, i => i.List != null, out _)?.List;
            }
            if (list == null)
            {
                output.WriteLine("There is no list to refresh there.");
                return null;
            }
            // Refused when the list has pull-to-refresh off, or when its command says it cannot
            // run now.
            if (!list.IsPullToRefreshEnabled || (list.RefreshCommand != null && !list.RefreshCommand.CanExecute(null)))
            {
                output.WriteLine("That list cannot be pulled to refresh.");
                return null;
            }
            // Starts the refresh the way a pull would, so the list's refresh command runs in the
            // loop.
            return () => list.BeginRefresh();
        }
    }
}
