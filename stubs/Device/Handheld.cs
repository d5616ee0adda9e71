// Part of the stand-in for the handheld (the host, not rebuilt): starts the app the way Android does, shows the
// current page as text and carries out the user's input. The console program and the tests both use it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace Device
{
    public sealed class Handheld : IDisposable
    {
        private readonly MainLoop _loop = new MainLoop();
        private readonly RetailPDA.Droid.MainActivity _activity;
        private List<Item> _items = new List<Item>();

        // one thing on the screen the user can read or touch
        private sealed class Item
        {
            public Element Element;
            public ListView List;
            public CollectionView Collection;
            public string Kind, Name, Text;
        }

        // Android starts the app: MainActivity.OnCreate on the main thread, with the app's saved properties in place
        public Handheld(IDictionary<string, string> properties = null)
        {
            // the handheld's locale: a shop in Ireland (dates day first, as WinRetail sends them; euro)
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-IE");
            _activity = _loop.Run(() =>
            {
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentCulture;
                Platform.Reset();
                lock (PropertyStore.Saved)
                {
                    PropertyStore.Saved.Clear();
                    foreach (var p in properties ?? new Dictionary<string, string>())
                        PropertyStore.Saved[p.Key] = p.Value;
                }
                var activity = new RetailPDA.Droid.MainActivity();
                activity.PerformCreate(null);
                return activity;
            });
            Settle();
        }

        public Page Page => _loop.Run(() => Platform.VisiblePage);

        public IReadOnlyList<Dialog> Dialogs => Xamarin.Forms.Internals.Dialogs.Pending;

        public T Run<T>(Func<T> func) => _loop.Run(func);

        public void Run(Action action) => _loop.Run(action);

        // waits until the app has had nothing to do for a while (replies from the server arrive within it)
        public void Settle(int quietMilliseconds = 250, int timeoutMilliseconds = 15000)
        {
            var end = Environment.TickCount64 + timeoutMilliseconds;
            while (_loop.IdleMilliseconds < quietMilliseconds && Environment.TickCount64 < end)
                Thread.Sleep(10);
        }

        public bool WaitFor(Func<bool> condition, int timeoutMilliseconds = 15000)
        {
            var end = Environment.TickCount64 + timeoutMilliseconds;
            while (Environment.TickCount64 < end)
            {
                if (_loop.Run(condition))
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }

        public string Screen() => _loop.Run(Render);

        // one line of input: the console's commands (see Help)
        public string Do(string line)
        {
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "";
            var verb = words[0].ToLowerInvariant();
            var rest = words.Length > 1 ? words[1].Trim() : "";
            string result = verb switch
            {
                "type" => Type(rest, false),
                "enter" => Type(rest, true),
                "complete" => _loop.Run(() => Complete(Find(rest, "entry"))),
                "tap" => _loop.Run(() => Tap(Find(rest, null))),
                "pick" => Pick(rest),
                "answer" => _loop.Run(() => Answer(rest)),
                "scan" => Scan(rest),
                "camera" => Camera(rest),
                "back" => _loop.Run(() => Platform.GoBack() ? "" : "nothing to go back to"),
                "menu" => _loop.Run(OpenMenu),
                "show" => "",
                _ => "unknown command: " + verb + "\n" + Help,
            };
            Settle();
            return result;
        }

        public const string Help =
            "commands: type <target> <text> | enter <target> <text> (type, then complete) | complete <target>\n" +
            "          tap <target> (button, tile, list row) | pick <target> <item> | answer <button>\n" +
            "          scan <code> (hardware scanner) | camera <code> (camera page) | back | menu | show | quit\n" +
            "a target is the number shown before it, its name, or its text; type <text> alone types into the focused entry";

        private string Type(string rest, bool complete)
        {
            var parts = rest.Split(' ', 2);
            return _loop.Run(() =>
            {
                Item item = parts.Length == 2 ? Find(parts[0], "entry", false) : null;
                string text = item == null ? rest : parts[1];
                item ??= _items.FirstOrDefault(i => i.Element is Entry e && e.IsFocused) ?? throw new ArgumentException("no entry has the focus");
                var entry = (Entry)item.Element;
                if (!entry.IsEnabled || entry.IsReadOnly)
                    return item.Name + " can't be typed into";
                entry.Focus();
                entry.Text = text;
                return complete ? Complete(item) : "";
            });
        }

        private static string Complete(Item item)
        {
            ((Entry)item.Element).SendCompleted();
            return "";
        }

        private string Tap(Item item)
        {
            if (item.List != null || item.Collection != null)
                return Select(item);
            var view = item.Element as VisualElement;
            for (var e = view; e != null; e = e.Parent as VisualElement)
                if (!e.IsEnabled)
                    return item.Name + " is disabled";
            if (item.Element is Button button)
            {
                button.SendPressed();
                button.SendClicked();
                return "";
            }
            for (Element e = item.Element; e != null; e = e.Parent)
            {
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped((View)e);
                    return "";
                }
                if (e is Cell)
                    break;
            }
            if (item.Element is Entry entry)
            {
                entry.Focus();
                return "";
            }
            if (item.Element is CheckBox box)
            {
                box.IsChecked = !box.IsChecked;
                return "";
            }
            var row = _items.FirstOrDefault(i => (i.List != null || i.Collection != null) && Contains(i.Element, item.Element));
            return row != null ? Select(row) : item.Name + " can't be tapped";
        }

        private static string Select(Item row)
        {
            object value = row.Element.BindingContext;
            if (row.List != null)
            {
                if (!row.List.IsEnabled)
                    return "the list is disabled";
                if (row.List.SelectedItem == value)
                    row.List.SelectedItem = null;
                row.List.SelectedItem = value;
            }
            else if (row.Collection.SelectionMode == SelectionMode.Multiple)
            {
                if (!row.Collection.SelectedItems.Remove(value))
                    row.Collection.SelectedItems.Add(value);
            }
            else if (row.Collection.SelectionMode == SelectionMode.None)
            {
                // nothing to select: the tap reaches the item's own tap gesture
                var target = Descendants(row.Element).OfType<View>().FirstOrDefault(Tappable);
                if (target == null)
                    return "the row can't be tapped";
                target.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(target);
            }
            else
            {
                row.Collection.SelectedItem = value;
            }
            return "";
        }

        private string Pick(string rest)
        {
            var parts = rest.Split(' ', 2);
            if (parts.Length < 2)
                return "pick <target> <item>";
            return _loop.Run(() =>
            {
                var picker = (Picker)Find(parts[0], "picker").Element;
                var items = picker.Items.ToList();
                int index = items.FindIndex(i => string.Equals(i, parts[1], StringComparison.OrdinalIgnoreCase));
                if (index < 0 && int.TryParse(parts[1], out var n) && n >= 1 && n <= items.Count)
                    index = n - 1;
                if (index < 0)
                    return "no item '" + parts[1] + "'; items: " + string.Join(", ", items);
                if (!picker.IsEnabled)
                    return "the picker is disabled";
                picker.SelectedIndex = index;
                return "";
            });
        }

        private string Answer(string button)
        {
            var dialog = Xamarin.Forms.Internals.Dialogs.Pending.LastOrDefault();
            if (dialog == null)
                return "no alert is open";
            var chosen = dialog.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
            if (chosen == null)
                return "buttons: " + string.Join(", ", dialog.Buttons);
            dialog.Answer(chosen);
            return "";
        }

        // the hardware scanner: DataWedge broadcasts the scan
        private string Scan(string code)
        {
            _activity.SendBroadcast(new Android.Content.Intent(RetailPDA.Droid.DataWedgeScanner.ScanAction)
                .PutExtra(RetailPDA.Droid.DataWedgeScanner.DataString, code));
            return "";
        }

        // the camera sees a Code 128 barcode of the code
        private string Camera(string code)
        {
            var writer = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions { Width = 480, Height = 120, Margin = 10 }
            };
            var frame = writer.Write(code);
            return _loop.Run(() =>
            {
                var page = Platform.VisiblePage;
                var view = page == null ? null : Descendants(page).OfType<ZXingScannerView>().FirstOrDefault();
                var result = page is ZXingScannerPage scanner ? scanner.ProcessFrame(frame.Pixels, frame.Width, frame.Height)
                    : view?.ProcessFrame(frame.Pixels, frame.Width, frame.Height);
                if (!(page is ZXingScannerPage) && view == null)
                    return "the camera page is not open";
                return result == null ? "no barcode seen" : "";
            });
        }

        private string OpenMenu()
        {
            var root = Application.Current?.MainPage as MasterDetailPage;
            if (root == null)
                return "this page has no menu";
            root.IsPresented = true;
            return "";
        }

        private Item Find(string target, string kind, bool required = true)
        {
            Render();
            var candidates = kind == null ? _items : _items.Where(i => i.Kind == kind).ToList();
            Item found = null;
            if (int.TryParse(target, out int n) && n >= 1 && n <= _items.Count && (kind == null || _items[n - 1].Kind == kind))
                found = _items[n - 1];
            found ??= candidates.FirstOrDefault(i => string.Equals(i.Name, target, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(i => string.Equals(i.Text, target, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(i => i.Text != null && i.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
            if (found == null && required)
                throw new ArgumentException("nothing on the screen is called '" + target + "'");
            return found;
        }

        private static bool Contains(Element outer, Element inner)
        {
            for (var e = inner; e != null; e = e.Parent)
                if (e == outer)
                    return true;
            return false;
        }

        private string Render()
        {
            _items = new List<Item>();
            var page = Platform.VisiblePage;
            var sb = new StringBuilder();
            if (page == null)
                return "(no page)\n";
            sb.Append("== ").Append(page.Title ?? page.GetType().Name).Append(" (").Append(page.GetType().Name).Append(") ==\n");
            if (page is ZXingScannerPage || Descendants(page).OfType<ZXingScannerView>().Any())
                sb.Append("  [camera: point it at a barcode with: camera <code>]\n");
            Walk(page, sb, "  ");
            foreach (var dialog in Xamarin.Forms.Internals.Dialogs.Pending)
            {
                sb.Append(dialog.IsActionSheet ? "** choose: " : "** alert: ").Append(dialog.Title);
                if (!string.IsNullOrEmpty(dialog.Message))
                    sb.Append(" - ").Append(dialog.Message);
                sb.Append("  ").Append(string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]"))).Append('\n');
            }
            return sb.ToString();
        }

        private void Walk(Element element, StringBuilder sb, string indent) => Walk(element.LogicalChildren, sb, indent);

        private void Walk(IEnumerable<Element> children, StringBuilder sb, string indent)
        {
            foreach (var child in children)
            {
                if (child is VisualElement v && !v.IsVisible)
                    continue;
                if (child is Page)
                    continue;
                switch (child)
                {
                    case Label label:
                        if (!string.IsNullOrEmpty(label.Text) && !Tappable(label))
                            Add(sb, indent, child, "label", label.Text);
                        else if (Tappable(label))
                            Add(sb, indent, child, "tile", label.Text);
                        continue;
                    case Entry entry:
                        Add(sb, indent, child, "entry", entry.Text, entry.Placeholder, entry.IsFocused ? " [focused]" : "");
                        continue;
                    case Button button:
                        Add(sb, indent, child, "button", button.Text);
                        continue;
                    case Picker picker:
                        var items = picker.Items.ToList();
                        Add(sb, indent, child, "picker", picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : null,
                            picker.Title, " of " + string.Join(" / ", items));
                        continue;
                    case CheckBox box:
                        Add(sb, indent, child, "checkbox", box.IsChecked ? "[x]" : "[ ]");
                        continue;
                    case ActivityIndicator busy:
                        if (busy.IsRunning)
                            sb.Append(indent).Append("(busy)\n");
                        continue;
                    case ListView list:
                        sb.Append(indent).Append("list ").Append(list.StyleId ?? list.AutomationId ?? "").Append(":\n");
                        foreach (var part in list.LogicalChildren)
                        {
                            if (part is Cell cell)
                                AddRow(sb, indent + "  ", cell, list, null);
                            else if (!(part is VisualElement pv) || pv.IsVisible)
                                Walk(new[] { part }, sb, indent + "  ");
                        }
                        continue;
                    case CollectionView collection:
                        sb.Append(indent).Append("list ").Append(collection.StyleId ?? collection.AutomationId ?? "").Append(":\n");
                        foreach (var part in collection.LogicalChildren)
                            AddRow(sb, indent + "  ", part, null, collection);
                        continue;
                }
                if (child is View view && Tappable(view))
                {
                    Add(sb, indent, child, "tile", string.Join(" | ", Texts(view)));
                    continue;
                }
                Walk(child, sb, indent);
            }
        }

        private void AddRow(StringBuilder sb, string indent, Element row, ListView list, CollectionView collection)
        {
            string text = row is TextCell tc ? string.Join(" | ", new[] { tc.Text, tc.Detail }.Where(t => !string.IsNullOrEmpty(t)))
                : string.Join(" | ", Texts(row));
            bool selected = list != null ? list.SelectedItem == row.BindingContext && row.BindingContext != null
                : collection.SelectedItem == row.BindingContext || (collection.SelectedItems?.Contains(row.BindingContext) ?? false);
            var item = new Item { Element = row, List = list, Collection = collection, Kind = "row", Name = row.StyleId ?? row.AutomationId, Text = text };
            _items.Add(item);
            sb.Append(indent).Append(_items.Count).Append(" row: ").Append(text).Append(selected ? "  [selected]" : "").Append('\n');
            foreach (var button in Descendants(row).OfType<Button>().Where(b => b.IsVisible))
                Add(sb, indent + "  ", button, "button", button.Text);
            foreach (var view in Descendants(row).OfType<View>().Where(v => !(v is Button) && Tappable(v)))
                Add(sb, indent + "  ", view, "tile", view is Image image ? "[" + image.Source + "]" : string.Join(" | ", Texts(view)));
        }

        private void Add(StringBuilder sb, string indent, Element element, string kind, string text, string placeholder = null, string extra = "")
        {
            var item = new Item { Element = element, Kind = kind, Name = element.StyleId ?? element.AutomationId, Text = text ?? placeholder };
            _items.Add(item);
            sb.Append(indent).Append(_items.Count).Append(' ').Append(kind);
            if (item.Name != null)
                sb.Append(' ').Append(item.Name);
            if (kind == "entry" || kind == "picker")
                sb.Append(" = \"").Append(text).Append('"').Append(placeholder != null ? " (" + placeholder + ")" : "");
            else
                sb.Append(": ").Append(text);
            sb.Append(extra);
            if (element is VisualElement v && !v.IsEnabled)
                sb.Append(" (disabled)");
            sb.Append('\n');
        }

        private static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        private static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in element.LogicalChildren)
            {
                if (child is VisualElement v && !v.IsVisible)
                    continue;
                yield return child;
                foreach (var d in Descendants(child))
                    yield return d;
            }
        }

        private static IEnumerable<string> Texts(Element element)
        {
            foreach (var e in Descendants(element))
            {
                if (e is Label l && !string.IsNullOrEmpty(l.Text))
                    yield return l.Text.Trim();
                else if (e is Image image && image.Source != null)
                    yield return "[" + image.Source + "]";
            }
        }

        public void Dispose()
        {
            _loop.Run(Platform.Reset);
            _loop.Dispose();
        }
    }
}
