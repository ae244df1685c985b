// Stands in for the Android renderers that draw Xamarin.Forms views: walks the shown page's visual
// tree and turns it into the text screen's lines, numbering what a person can tap, type in, check or
// swipe; lists print one line per item, built from the item template with the item as binding context.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    sealed class ScreenRender
    {
        readonly StringBuilder text = new StringBuilder();
        readonly Dictionary<(Element, object, DataTemplate), View> oldViews;
        readonly Action<Question> ask;
        Element rowTarget;

        public readonly List<Target> Targets = new List<Target>();
        public readonly Dictionary<(Element, object, DataTemplate), View> NewViews = new Dictionary<(Element, object, DataTemplate), View>();
        public string Text => text.ToString();

        public ScreenRender(IReadOnlyList<Page> chain, Dictionary<(Element, object, DataTemplate), View> itemViews, Action<Question> ask)
        {
            oldViews = itemViews;
            this.ask = ask;
            var page = chain.LastOrDefault();
            if (page == null) { text.AppendLine("== (no page) =="); return; }
            string model = page.BindingContext == null ? "" : $" ({page.BindingContext.GetType().Name})";
            text.AppendLine($"== {page.GetType().Name}{model} ==");
            foreach (var container in chain)
            {
                if (container is TabbedPage tabs)
                    foreach (var tab in tabs.Children)
                        Line(0, $"Tab \"{OneLine(tab.Title)}\"" + (tab == tabs.CurrentPage ? " *" : ""), new Target { Element = tab, Tap = () => { tabs.CurrentPage = tab; return null; } });
                if (container is FlyoutPage flyout)
                    Line(0, flyout.IsPresented ? "Menu (open)" : "Menu", new Target { Element = flyout, Tap = () => { flyout.IsPresented = !flyout.IsPresented; return null; } });
            }
            foreach (var item in chain.SelectMany(p => p.ToolbarItems))
                Line(0, $"Toolbar \"{OneLine(item.Text)}\"" + (item.IsEnabled ? "" : " (disabled)"),
                    new Target { Element = item, Tap = () => item.IsEnabled ? Do(((IMenuItemController)item).Activate) : "?? it is disabled" });
            Walk(page, 0, false);
        }

        void Line(int level, string line, Target target = null)
        {
            string number = "";
            if (target != null) { Targets.Add(target); number = $"[{Targets.Count}]"; }
            text.Append(number.PadRight(5)).Append(' ', level * 2).AppendLine(line.TrimEnd());
        }

        // ---- the walk ----

        /// <summary>Prints e and what it holds; taken: the texts here are already on an enclosing line
        /// (a tappable container or a list item), so only what has its own number is printed.</summary>
        void Walk(Element e, int level, bool taken)
        {
            // Only IsVisible hides anything here. A view with Opacity 0, no size, or outside the
            // scrolled area is still printed, unlike on a real screen.
            if (e is VisualElement visual && !visual.IsVisible) return;
            if (e == rowTarget)
            {
                foreach (var child in Children(e)) Walk(child, level, true);
                return;
            }
            if (e is ListView list) { ListViewItems(list, level); return; }
            if (e is ItemsView items) { ItemsViewItems(items, level); return; }
            if (e is Layout layout && BindableLayout.GetItemsSource(layout) != null) { BindableItems(layout, level); return; }
            if (Control(e, level, taken)) return;

            var view = e as View;
            var source = ImageSourceOf(e);
            if (source != null)
            {
                if (view != null && HasTap(view)) Line(level, "Image " + source, TapTarget(view));
                else if (!taken) Line(level, "Image " + source);
                foreach (var child in Children(e)) Walk(child, level, true);
                return;
            }
            if (view != null && HasTap(view))
            {
                string words = Collect(view);
                Line(level, words.Length > 0 ? words : $"({view.GetType().Name})", TapTarget(view));
                foreach (var child in Children(e)) Walk(child, level + 1, true);
                return;
            }
            if (Marker(e, out string marker, out var target))
            {
                Line(level, marker, target);
                level++;
            }
            foreach (var child in Children(e)) Walk(child, level, taken);
        }

        /// <summary>The controls that make one line of their own; false if e is none of them.</summary>
        bool Control(Element e, int level, bool taken)
        {
            switch (e)
            {
                case Button b:
                    Line(level, $"Button \"{OneLine(Transform(b.Text, b.TextTransform))}\"" + Disabled(b), TapTarget(b));
                    return true;
                case ImageButton ib:
                    Line(level, "ImageButton " + (Source(ib.Source) ?? "") + Disabled(ib), TapTarget(ib));
                    return true;
                case Entry entry:
                    Line(level, $"Entry \"{OneLine(entry.Placeholder)}\": {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : OneLine(entry.Text))}" + Disabled(entry), TypeTarget(entry));
                    return true;
                case Editor editor:
                    Line(level, $"Editor \"{OneLine(editor.Placeholder)}\": {OneLine(editor.Text)}" + Disabled(editor), TypeTarget(editor));
                    return true;
                case SearchBar search:
                    Line(level, $"SearchBar \"{OneLine(search.Placeholder)}\": {OneLine(search.Text)}" + Disabled(search), TypeTarget(search));
                    return true;
                case Switch toggle:
                    Line(level, $"Switch [{(toggle.IsToggled ? "x" : " ")}]" + Disabled(toggle),
                        new Target { Element = toggle, Check = () => Enabled(toggle) ?? Do(() => toggle.IsToggled = !toggle.IsToggled) });
                    return true;
                case CheckBox box:
                    Line(level, $"CheckBox [{(box.IsChecked ? "x" : " ")}]" + Disabled(box),
                        new Target { Element = box, Check = () => Enabled(box) ?? Do(() => box.IsChecked = !box.IsChecked) });
                    return true;
                case Picker picker:
                    Line(level, $"Picker \"{OneLine(picker.Title)}\": {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")}" + Disabled(picker), PickerTarget(picker));
                    return true;
                case DatePicker date:
                    Line(level, $"DatePicker: {date.Date:yyyy-MM-dd}" + Disabled(date), new Target
                    {
                        Element = date,
                        Type = s => Enabled(date) ?? (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) || DateTime.TryParse(s, out d)
                            ? Do(() => date.Date = d.Date) : "?? not a date: " + s),
                    });
                    return true;
                case TimePicker time:
                    Line(level, $"TimePicker: {time.Time:hh\\:mm}" + Disabled(time), new Target
                    {
                        Element = time,
                        Type = s => Enabled(time) ?? (TimeSpan.TryParse(s, CultureInfo.InvariantCulture, out var t) ? Do(() => time.Time = t) : "?? not a time: " + s),
                    });
                    return true;
                case Slider slider:
                    Line(level, $"Slider: {slider.Value.ToString(CultureInfo.InvariantCulture)}" + Disabled(slider), NumberTarget(slider, v => slider.Value = v));
                    return true;
                case Stepper stepper:
                    Line(level, $"Stepper: {stepper.Value.ToString(CultureInfo.InvariantCulture)}" + Disabled(stepper), NumberTarget(stepper, v => stepper.Value = v));
                    return true;
                case Label label:
                    string words = LabelText(label);
                    if (words.Length > 0 && HasTap(label)) Line(level, words, TapTarget(label));
                    else if (words.Length > 0 && !taken) Line(level, words);
                    return true;
                case ActivityIndicator busy:
                    if (busy.IsRunning && !taken) Line(level, "(loading)");
                    return true;
                case ProgressBar progress:
                    if (!taken) Line(level, $"ProgressBar {progress.Progress.ToString("P0", CultureInfo.InvariantCulture)}");
                    return true;
                case WebView web:
                    if (!taken && web.Source is HtmlWebViewSource html)
                    {
                        // an HTML page shows as its text, a line per paragraph, heading or list item
                        Line(level, "WebView");
                        foreach (var paragraph in HtmlText(html.Html)) Line(level + 1, paragraph);
                    }
                    else if (!taken) Line(level, "WebView " + (web.Source is UrlWebViewSource url ? url.Url : ""));
                    return true;
                case BoxView _:
                    return true;
            }
            return false;
        }

        /// <summary>A line that marks what can be swiped: SwipeView, swipe gestures, pull to refresh.</summary>
        bool Marker(Element e, out string marker, out Target target)
        {
            marker = null;
            target = null;
            if (e is SwipeView swipeView)
            {
                var sides = new[] { ("left", swipeView.LeftItems), ("right", swipeView.RightItems), ("up", swipeView.TopItems), ("down", swipeView.BottomItems) }
                    .Select(side => (side.Item1, Items: side.Item2?.Where(i => i.IsVisible).ToList()))
                    .Where(side => side.Items?.Count > 0)
                    .Select(side => side.Item1 + ": " + string.Join(", ", side.Items.Select(SwipeItemText)));
                marker = $"(swipe {string.Join("; ", sides)})";
                target = new Target { Element = swipeView, Swipe = (direction, which) => SwipeViewInvoke(swipeView, direction, which) };
            }
            else if (e is RefreshView refresh)
            {
                marker = refresh.IsRefreshing ? "(refreshing)" : "(pull to refresh: swipe down)";
                target = new Target
                {
                    Element = refresh,
                    Swipe = (direction, which) => direction != "down" ? "?? pull down to refresh"
                        : Enabled(refresh) ?? (refresh.IsRefreshing ? "?? already refreshing" : Do(() => refresh.IsRefreshing = true)),
                };
            }
            else if (e is View view && view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any())
            {
                marker = $"(swipe {string.Join(", ", view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Select(g => g.Direction.ToString().ToLowerInvariant()))})";
                target = new Target { Element = view, Swipe = (direction, which) => SwipeGesture(view, direction) };
            }
            return marker != null;
        }

        static IEnumerable<Element> Children(Element e)
        {
            IEnumerable<Element> children = e is SwipeView swipe ? new Element[] { swipe.Content }
                : e is ScrollView scroll ? new Element[] { scroll.Content }
                : e.LogicalChildren;
            children = children.Where(c => c is View);
            if (e is Grid) children = children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c));
            return children.ToList();
        }

        static bool IsList(Element e) =>
            e is ItemsView || e is ListView || (e is Layout layout && BindableLayout.GetItemsSource(layout) != null);

        static bool IsControl(Element e) =>
            e is Button || e is ImageButton || e is InputView || e is Switch || e is CheckBox || e is Picker
            || e is DatePicker || e is TimePicker || e is Slider || e is Stepper || e is WebView;

        /// <summary>Gets a line of its own (so its texts are not gathered into an enclosing line).</summary>
        bool OwnLine(Element e) => e != rowTarget && (IsList(e) || IsControl(e) || (e is View v && HasTap(v)));

        /// <summary>The texts of a tappable container or list item, as one line (images if no text).</summary>
        string Collect(View root)
        {
            var texts = new List<string>();
            var images = new List<string>();
            void Gather(Element e, bool isRoot)
            {
                if (e is VisualElement visual && !visual.IsVisible) return;
                if (!isRoot && OwnLine(e)) return;
                if (e is Label label) { string s = LabelText(label); if (s.Length > 0) texts.Add(s); return; }
                if (e is ActivityIndicator busy && busy.IsRunning) texts.Add("(loading)");
                if (ImageSourceOf(e) is string image) images.Add(image);
                foreach (var child in Children(e)) Gather(child, false);
            }
            Gather(root, true);
            return texts.Count > 0 ? string.Join(" | ", texts) : images.Count > 0 ? "Image " + string.Join(" | ", images) : "";
        }

        // ---- lists ----

        void ItemsViewItems(ItemsView list, int level)
        {
            var structured = list as StructuredItemsView;
            if (structured != null) Extra(list, structured.Header, structured.HeaderTemplate, level);
            var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (items.Count == 0) Extra(list, list.EmptyView, list.EmptyViewTemplate, level);
            else if (list is CarouselView carousel && carousel.CurrentItem == null)   // as the carousel shows its first page
                carousel.CurrentItem = items[Math.Max(0, Math.Min(carousel.Position, items.Count - 1))];
            var groups = list as GroupableItemsView;
            foreach (var item in items)
            {
                if (groups != null && groups.IsGrouped && item is IEnumerable group && !(item is string))
                {
                    if (groups.GroupHeaderTemplate != null) Extra(list, item, groups.GroupHeaderTemplate, level);
                    foreach (var member in group) Item(list, member, level + 1);
                    if (groups.GroupFooterTemplate != null) Extra(list, item, groups.GroupFooterTemplate, level);
                }
                else Item(list, item, level);
            }
            if (structured != null) Extra(list, structured.Footer, structured.FooterTemplate, level);
        }

        /// <summary>A header, footer, empty view or group header: a view, a template, or a text.</summary>
        void Extra(Element owner, object content, DataTemplate template, int level)
        {
            if (content is View view)
            {
                if (view.Parent == null) view.Parent = owner;
                Walk(view, level, false);
            }
            else if (template != null) Walk(ViewFor(owner, content, Select(template, content, owner)), level, false);
            else if (content != null) Line(level, OneLine(content.ToString()));
        }

        void Item(ItemsView list, object item, int level)
        {
            var view = ViewFor(list, item, Select(list.ItemTemplate, item, list));
            if (!view.IsVisible) return;
            var selectable = list as SelectableItemsView;
            var mode = selectable?.SelectionMode ?? SelectionMode.None;
            string mark = mode == SelectionMode.Single && Equals(selectable.SelectedItem, item) || mode == SelectionMode.Multiple && selectable.SelectedItems.Contains(item) ? "  (selected)"
                : list is CarouselView carousel && Equals(carousel.CurrentItem, item) ? "  (current)" : "";
            Row(view, level, mark, mode != SelectionMode.None || list is CarouselView, target => () =>
            {
                if (mode == SelectionMode.Single) selectable.SelectedItem = item;
                else if (mode == SelectionMode.Multiple && !selectable.SelectedItems.Remove(item)) selectable.SelectedItems.Add(item);
                if (list is CarouselView carouselView) carouselView.CurrentItem = item;
                return target == null ? null : Tap(target);
            }, OneLine(item?.ToString()));
        }

        void BindableItems(Layout layout, int level)
        {
            foreach (var child in Children(layout))
            {
                if (child is VisualElement visual && !visual.IsVisible) continue;
                if (IsControl(child) || child is Label || IsList(child)) { Walk(child, level, false); continue; }
                Row((View)child, level, "", false, target => target == null ? null : (Func<string>)(() => Tap(target)), "(item)");
            }
        }

        /// <summary>One list row: its texts on one numbered line (when it does something: selection, a tap
        /// inside the template, a SwipeView), then what inside it has a number of its own.</summary>
        void Row(View view, int level, string mark, bool selectable, Func<View, Func<string>> tap, string fallback)
        {
            var saved = rowTarget;
            View target = FindRowTarget(view);
            rowTarget = target;
            string words = Collect(view);
            var swipe = Descend(view).OfType<SwipeView>().FirstOrDefault();
            var line = target != null || selectable || swipe != null ? new Target
            {
                Element = view,
                Tap = tap(target),
                Swipe = swipe == null ? null : (Func<string, int, string>)((direction, which) => SwipeViewInvoke(swipe, direction, which)),
            } : null;
            Line(level, "• " + (words.Length > 0 ? words : fallback) + mark, line);
            Walk(view, level + 1, true);
            rowTarget = saved;
        }

        void ListViewItems(ListView list, int level)
        {
            Extra(list, list.Header, list.HeaderTemplate, level);
            var cells = list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < cells.Count; g++)
                {
                    var group = ((ITemplatedItemsList<Cell>)cells).GetGroup(g);
                    if (group.HeaderContent is TextCell header) Line(level, OneLine(header.Text));
                    for (int i = 0; i < group.Count; i++) Cell(list, group[i], g, i, level + 1);
                }
            }
            else
                for (int i = 0; i < cells.Count; i++) Cell(list, cells[i], -1, i, level);
            Extra(list, list.Footer, list.FooterTemplate, level);
        }

        void Cell(ListView list, Cell cell, int group, int index, int level)
        {
            string mark = list.SelectedItem != null && Equals(list.SelectedItem, cell.BindingContext) ? "  (selected)" : "";
            Func<string> rowTap = () =>
            {
                if (group >= 0) list.NotifyRowTapped(group, index, cell);
                else list.NotifyRowTapped(index, cell);
                return null;
            };
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    Row(viewCell.View, level, mark, true, target => () => rowTap() ?? (target == null ? null : Tap(target)), OneLine(cell.BindingContext?.ToString()));
                    return;
                case SwitchCell switchCell:
                    // The switch flips even when the cell's IsEnabled is false, whereas the
                    // Android cell renderer disables its switch then.
                    Line(level, $"• {OneLine(switchCell.Text)} [{(switchCell.On ? "x" : " ")}]", new Target { Element = cell, Tap = rowTap, Check = () => Do(() => switchCell.On = !switchCell.On) });
                    return;
                case EntryCell entryCell:
                    // Typing here also ignores the cell's IsEnabled, while on the device a
                    // disabled EntryCell takes no text.
                    Line(level, $"• {OneLine(entryCell.Label)} \"{OneLine(entryCell.Placeholder)}\": {OneLine(entryCell.Text)}", new Target { Element = cell, Tap = rowTap, Type = s => Do(() => entryCell.Text = s) });
                    return;
                case TextCell textCell:
                    var words = new[] { textCell.Text, textCell.Detail, cell is ImageCell image ? Source(image.ImageSource) : null }.Where(s => !string.IsNullOrEmpty(s)).Select(OneLine);
                    Line(level, "• " + string.Join(" | ", words) + mark, new Target { Element = cell, Tap = rowTap });
                    return;
            }
        }

        static DataTemplate Select(DataTemplate template, object item, BindableObject container) =>
            template is DataTemplateSelector selector ? selector.SelectTemplate(item, container) : template;

        /// <summary>The view of an item (kept between screens while the item stays), made from its template.</summary>
        View ViewFor(Element owner, object item, DataTemplate template)
        {
            var key = (owner, item, template);
            if (!oldViews.TryGetValue(key, out var view) && !NewViews.TryGetValue(key, out view))
            {
                var content = template?.CreateContent() ?? new Label { Text = item?.ToString() };
                if (content is ViewCell cell)
                {
                    cell.BindingContext = item;
                    cell.Parent = owner;
                    view = cell.View;
                }
                else
                {
                    view = content as View ?? throw new InvalidOperationException($"the item template of {owner.GetType().Name} makes a {content.GetType().Name}, not a View");
                    view.BindingContext = item;
                    view.Parent = owner;
                }
            }
            NewViews[key] = view;
            return view;
        }

        /// <summary>Where a finger on the middle of the row lands: the outermost tappable view in it.</summary>
        static View FindRowTarget(View root)
        {
            var queue = new Queue<Element>(new[] { root });
            while (queue.Count > 0)
            {
                var e = queue.Dequeue();
                if (e is VisualElement visual && !visual.IsVisible || IsControl(e) || (e != root && IsList(e))) continue;
                if (e is View view && HasTap(view)) return view;
                foreach (var child in Children(e)) queue.Enqueue(child);
            }
            return null;
        }

        static IEnumerable<Element> Descend(Element e) =>
            new[] { e }.Concat(IsList(e) && !(e is Layout) ? Enumerable.Empty<Element>() : Children(e).SelectMany(Descend));

        // ---- what a finger does ----

        static string Do(Action action)
        {
            action();
            return null;
        }

        static string Enabled(VisualElement e) => e.IsEnabled ? null : "?? it is disabled";
        static string Disabled(VisualElement e) => e.IsEnabled ? "" : " (disabled)";

        static Target TapTarget(View view) => new Target
        {
            Element = view,
            Tap = () => Tap(view),
            Swipe = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any() ? (direction, which) => SwipeGesture(view, direction) : (Func<string, int, string>)null,
        };

        static Target TypeTarget(InputView input) => new Target
        {
            Element = input,
            Type = s =>
            {
                if (Enabled(input) is string problem) return problem;
                if (input.IsReadOnly) return "?? it is read-only";
                input.Text = input.MaxLength >= 0 && s.Length > input.MaxLength ? s.Substring(0, input.MaxLength) : s;
                return null;
            },
            Enter = () => Enabled(input) ?? Do(() =>
            {
                if (input is Entry entry) entry.SendCompleted();
                else if (input is Editor editor) editor.SendCompleted();
                else if (input is SearchBar search) search.OnSearchButtonPressed();
            }),
        };

        static Target NumberTarget(VisualElement element, Action<double> set) => new Target
        {
            Element = element,
            Type = s => Enabled(element) ?? (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? Do(() => set(v)) : "?? not a number: " + s),
        };

        Target PickerTarget(Picker picker)
        {
            string Choose(string s)
            {
                int index = int.TryParse(s, out int n) && n >= 1 && n <= picker.Items.Count ? n - 1
                    : picker.Items.ToList().FindIndex(i => string.Equals(i, s, StringComparison.OrdinalIgnoreCase));
                if (index < 0) return $"?? choose one of: {string.Join(", ", picker.Items)}";
                picker.SelectedIndex = index;
                return null;
            }
            return new Target
            {
                Element = picker,
                Type = s => Enabled(picker) ?? Choose(s),
                Tap = () => Enabled(picker) ?? Do(() => ask(new Question
                {
                    Lines = new[] { $"!! PICK {OneLine(picker.Title)}:".Replace(" :", ":") }
                        .Concat(picker.Items.Select((item, i) => $"[{i + 1}]".PadRight(5) + item)).ToList(),
                    Answer = s => s.Length == 0 ? null : Choose(s),
                })),
            };
        }

        /// <summary>A tap on a view: its tap/click gestures, else the Command of its behaviors or of an
        /// attached property (TouchEffect-like); buttons are clicked.</summary>
        static string Tap(View view)
        {
            // Only IsEnabled is checked. A view with InputTransparent set still gets the tap here,
            // while on the device the touch passes through it to what lies beneath.
            if (Enabled(view) is string problem) return problem;
            if (view is Button button)
            {
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
                return null;
            }
            if (view is ImageButton imageButton)
            {
                imageButton.SendPressed();
                imageButton.SendReleased();
                imageButton.SendClicked();
                return null;
            }
            var gestures = view.GestureRecognizers.Where(g => g is TapGestureRecognizer || g is ClickGestureRecognizer).ToList();
            foreach (var gesture in gestures)
            {
                // NumberOfTapsRequired is ignored: every tap recognizer fires once, so one that
                // needs a double tap fires on a single tap here, unlike on the device.
                if (gesture is TapGestureRecognizer tap) tap.SendTapped(view);
                else ((ClickGestureRecognizer)gesture).SendClicked(view, ButtonsMask.Primary);
            }
            if (gestures.Count > 0) return null;
            var commands = Commands(view).ToList();
            foreach (var (command, parameter) in commands)
                if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
            return commands.Count > 0 ? null : "?? nothing happens";
        }

        static bool HasTap(View view) =>
            view.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is ClickGestureRecognizer) || Commands(view).Any();

        /// <summary>Commands a tap runs without a gesture recognizer: behaviors with a Command (not the
        /// event-to-command kind, which has an EventName) and attached Command properties.</summary>
        static IEnumerable<(ICommand, object)> Commands(View view)
        {
            foreach (var behavior in view.Behaviors)
            {
                var properties = behavior.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                var command = properties.FirstOrDefault(p => p.Name == "Command" && typeof(ICommand).IsAssignableFrom(p.PropertyType));
                if (command == null || properties.Any(p => p.Name == "EventName")) continue;
                yield return ((ICommand)command.GetValue(behavior), properties.FirstOrDefault(p => p.Name == "CommandParameter")?.GetValue(behavior));
            }
            foreach (var (command, parameter) in AttachedCommands())
                if (view.IsSet(command))
                    yield return (view.GetValue(command) as ICommand, parameter == null ? null : view.GetValue(parameter));
        }

        static readonly List<(BindableProperty, BindableProperty)> attached = new List<(BindableProperty, BindableProperty)>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
        static readonly string[] frameworkAssemblies = { "Xamarin.Forms.Core", "Xamarin.Forms.Xaml", "Xamarin.Forms.Platform", "Xamarin.Forms.Platform.Android", "Mono.Android", "mscorlib", "netstandard" };

        /// <summary>Attached "Command" properties (as TouchEffect.Command) of the loaded assemblies.</summary>
        static List<(BindableProperty, BindableProperty)> AttachedCommands()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!scanned.Add(assembly)) continue;
                string name = assembly.GetName().Name;
                if (assembly.IsDynamic || frameworkAssemblies.Contains(name) || name.StartsWith("System") || name.StartsWith("Microsoft")) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => !typeof(BindableObject).IsAssignableFrom(t)))
                {
                    var command = type.GetField("CommandProperty", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as BindableProperty;
                    if (command != null)
                        attached.Add((command, type.GetField("CommandParameterProperty", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as BindableProperty));
                }
            }
            return attached;
        }

        static string SwipeGesture(View view, string direction)
        {
            var wanted = (SwipeDirection)Enum.Parse(typeof(SwipeDirection), direction, true);
            var gestures = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(g => g.Direction.HasFlag(wanted)).ToList();
            if (gestures.Count == 0) return $"?? nothing to swipe {direction} there";
            // One swipe in a direction fires every recognizer whose Direction includes it; the
            // Threshold distance plays no part here.
            foreach (var gesture in gestures) gesture.SendSwiped(view, wanted);
            return null;
        }

        /// <summary>Runs the swipe item of that side of a SwipeView (LeftItems for "left"...).</summary>
        static string SwipeViewInvoke(SwipeView view, string direction, int which)
        {
            var side = direction == "left" ? view.LeftItems : direction == "right" ? view.RightItems : direction == "up" ? view.TopItems : view.BottomItems;
            var items = side?.Where(i => i.IsVisible).ToList() ?? new List<ISwipeItem>();
            if (items.Count == 0) return $"?? no swipe items on the {direction}";
            if (which < 1 || which > items.Count) return $"?? there are {items.Count} swipe items on the {direction}";
            // Only the chosen item's OnInvoked runs; SwipeView itself is not opened or closed, so
            // no SwipeStarted, SwipeChanging or SwipeEnded events are raised as they would be on
            // the device.
            items[which - 1].OnInvoked();
            return null;
        }

        static string SwipeItemText(ISwipeItem item) =>
            item is SwipeItem swipeItem ? OneLine(swipeItem.Text)
            : item is SwipeItemView itemView && itemView.Content != null ? new ScreenRender(new List<Page>(), new Dictionary<(Element, object, DataTemplate), View>(), null).Collect(itemView.Content)
            : item.GetType().Name;

        // ---- texts ----

        public static string OneLine(string s) =>
            s == null ? "" : string.Join(" / ", s.Replace("\r\n", "\n").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));

        static IEnumerable<string> HtmlText(string html)
        {
            string text = Regex.Replace(html ?? "", "<(script|style|head)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<br\\s*/?>|</?(p|div|h[1-6]|li|tr|ul|ol|table|form)\\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            return text.Split('\n').Select(l => Regex.Replace(l, "\\s+", " ").Trim()).Where(l => l.Length > 0);
        }

        static string Cut(string s, int length) => s.Length <= length ? s : s.Substring(0, length) + "…";

        static string Transform(string s, TextTransform transform) =>
            s == null ? "" : transform == TextTransform.Uppercase ? s.ToUpperInvariant() : transform == TextTransform.Lowercase ? s.ToLowerInvariant() : s;

        static string LabelText(Label label) =>
            OneLine(Transform(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text, label.TextTransform));

        /// <summary>The source of an Image, or of any view with a Source property of an image kind
        /// (the stood-in image libraries); null if e shows none.</summary>
        static string ImageSourceOf(Element e)
        {
            if (e is Image image) return Source(image.Source);
            if (!(e is View) || e is ImageButton || e is WebView) return null;
            var property = e.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == "Source"
                && (typeof(ImageSource).IsAssignableFrom(p.PropertyType) || p.PropertyType == typeof(string) || p.PropertyType == typeof(Uri)));
            return property == null ? null : Source(property.GetValue(e));
        }

        /// <summary>ImageSource.FromResource keeps the resource name in the closure of its stream function.</summary>
        static string ResourceName(Delegate function, int depth)
        {
            var values = function?.Target?.GetType().GetFields().Select(f => f.GetValue(function.Target)).ToList();
            return values == null || depth == 0 ? null
                : values.OfType<string>().FirstOrDefault() ?? values.OfType<Delegate>().Select(d => ResourceName(d, depth - 1)).FirstOrDefault(n => n != null);
        }

        static string Source(object source)
        {
            switch (source)
            {
                case null: return null;
                case string s: return s;
                case Uri uri: return uri.OriginalString;
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.OriginalString;
                case FontImageSource font:
                    return "glyph " + string.Concat((font.Glyph ?? "").Select(c => c > 32 && c < 127 ? c.ToString() : $"\\u{(int)c:X4}"));
                case StreamImageSource stream:
                    return ResourceName(stream.Stream, 3) is string resource ? "resource " + resource : "(stream)";
            }
            foreach (var name in new[] { "File", "Uri", "Path", "ResourceName", "Resource", "Source" })
            {
                var value = source.GetType().GetProperty(name)?.GetValue(source);
                if (value != null && !(value is ImageSource)) return value is Uri uri ? uri.OriginalString : value.ToString();
            }
            return source.GetType().Name;
        }
    }
}
