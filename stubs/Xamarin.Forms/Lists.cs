// Part of the stand-in for Xamarin.Forms: templates, cells, ListView and CollectionView (one realized cell/view per item).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        readonly Func<object> _load;
        public DataTemplate(Func<object> loadTemplate) { _load = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }
        public DataTemplate(Type type) : this(() => Activator.CreateInstance(type)) { }
        public object CreateContent() => _load();
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);
        public double Height { get; set; } = -1;
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        View _view;
        public View View
        {
            get => _view;
            set { if (_view == value) return; RemoveLogical(_view); _view = value; AddLogical(value); OnPropertyChanged(); }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item) { Group = group; Item = item; }
        public object Group { get; }
        public object Item { get; }
    }

    // Watches an items source (and, for grouped lists, each group) and calls back on any change.
    internal sealed class ItemsWatcher
    {
        readonly Action _changed;
        readonly List<INotifyCollectionChanged> _watched = new List<INotifyCollectionChanged>();
        public ItemsWatcher(Action changed) { _changed = changed; }
        public void Watch(IEnumerable source, bool grouped)
        {
            foreach (INotifyCollectionChanged n in _watched) n.CollectionChanged -= OnChanged;
            _watched.Clear();
            if (source == null) return;
            var all = new List<object> { source };
            if (grouped) all.AddRange(source.Cast<object>());
            foreach (INotifyCollectionChanged n in all.OfType<INotifyCollectionChanged>()) { n.CollectionChanged += OnChanged; _watched.Add(n); }
        }
        void OnChanged(object sender, NotifyCollectionChangedEventArgs e) => _changed();
    }

    // ListView's base: pages built in code bind ItemsView<Cell>.ItemsSourceProperty
    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).ItemsSourceChanged());
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        internal abstract void ItemsSourceChanged();
    }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView), null, propertyChanged: Rebuild);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null, propertyChanged: (b, o, n) => ((ListView)b).Reframe(true));
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(ListView), null, propertyChanged: (b, o, n) => ((ListView)b).Reframe(true));
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null, propertyChanged: (b, o, n) => ((ListView)b).Reframe(false));
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(ListView), null, propertyChanged: (b, o, n) => ((ListView)b).Reframe(false));
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false, propertyChanged: Rebuild);
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView), null, propertyChanged: Rebuild);
        // Host input: setting SelectedItem is the user's tap on a row.
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).SelectionChanged(n));
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);

        readonly ItemsWatcher _watcher;
        BindingBase _groupDisplayBinding;
        List<(object group, object item)> _rows = new List<(object, object)>();
        List<Cell> _cells = new List<Cell>();
        View _header, _footer;

        public ListView() { _watcher = new ItemsWatcher(Realize); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public BindingBase GroupDisplayBinding { get => _groupDisplayBinding; set { _groupDisplayBinding = value; Realize(); } }
        public BindingBase GroupShortNameBinding { get; set; }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        static void Rebuild(BindableObject b, object o, object n) => ((ListView)b).Realize();
        internal override void ItemsSourceChanged() => Realize();

        void Reframe(bool header)
        {
            if (header) { _header?.Unbind(); _header = HeaderOrFooter(Header, HeaderTemplate); }
            else { _footer?.Unbind(); _footer = HeaderOrFooter(Footer, FooterTemplate); }
            Relink();
        }

        // Logical children: header, cells, footer.
        void Relink()
        {
            ClearLogical();
            AddLogical(_header);
            foreach (Cell c in _cells) AddLogical(c);
            AddLogical(_footer);
        }

        void SelectionChanged(object item)
        {
            int index = _rows.FindIndex(r => Equals(r.item, item));
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, item == null ? -1 : index));
            // ItemTapped fires here on every change of SelectedItem to a non-null value; in
            // Xamarin.Forms it comes from the platform's row tap, and setting SelectedItem in code
            // raises only ItemSelected.
            if (item != null) ItemTapped?.Invoke(this, new ItemTappedEventArgs(index >= 0 ? _rows[index].group : null, item));
        }

        // One cell per item (grouped: a header cell per group, then its items).
        void Realize()
        {
            foreach (Cell c in _cells) c.Unbind();
            _cells = new List<Cell>();
            _rows = new List<(object, object)>();
            IEnumerable source = ItemsSource;
            bool grouped = IsGroupingEnabled;
            _watcher.Watch(source, grouped);
            if (source != null)
                foreach (object entry in source.Cast<object>().ToList())
                {
                    if (!grouped) { AddCell(ItemTemplate, entry, null); continue; }
                    if (GroupHeaderTemplate != null) AddCell(GroupHeaderTemplate, entry, null, false);
                    else if (_groupDisplayBinding != null)
                    {
                        var header = new TextCell { BindingContext = entry };
                        header.SetBinding(TextCell.TextProperty, _groupDisplayBinding);
                        _cells.Add(header);
                    }
                    if (entry is IEnumerable items && !(entry is string))
                        foreach (object item in items.Cast<object>().ToList()) AddCell(ItemTemplate, item, entry);
                }
            Relink();
        }

        void AddCell(DataTemplate template, object item, object group, bool isRow = true)
        {
            object content = null;
            // A template that throws is logged to standard error here, and the row falls back to a
            // TextCell with the item's text; in Xamarin.Forms the exception propagates.
            try { content = template?.CreateContent(); }
            catch (Exception e) { Console.Error.WriteLine($"ListView: template for {item} failed: {e.Message}"); }
            // A View from the template is wrapped in a ViewCell here, where the ListView in
            // Xamarin.Forms expects its item template to produce a Cell.
            Cell cell = content as Cell ?? (content is View v ? new ViewCell { View = v } : new TextCell { Text = item?.ToString() });
            cell.BindingContext = item;
            if (isRow) _rows.Add((group, item));
            _cells.Add(cell);
        }

        // A View header is shown as is; a template gets the Header object as its context, except a plain value
        // (pages set Header="") where the header keeps the list's own context.
        static View HeaderOrFooter(object value, DataTemplate template)
        {
            if (value == null) return null;
            if (value is View view) return view;
            if (template == null) return value is string s && s.Length > 0 ? new Label { Text = s } : null;
            View made = null;
            // A header or footer template that throws is logged here and leaves no header or
            // footer, instead of throwing as in Xamarin.Forms.
            try { made = template.CreateContent() as View; }
            catch (Exception e) { Console.Error.WriteLine($"ListView: header/footer template failed: {e.Message}"); }
            if (made != null && !(value is IConvertible)) made.BindingContext = value;
            return made;
        }
    }

    public abstract class ItemsLayout : BindableObject
    {
        internal ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; }
    }

    public class GridItemsLayout : ItemsLayout
    {
        /// <summary>
        /// This stub does not check the value, while Xamarin.Forms rejects a span below 1.
        /// </summary>
        public static readonly BindableProperty SpanProperty = BindableProperty.Create(nameof(Span), typeof(int), typeof(GridItemsLayout), 1);
        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public int Span { get => (int)GetValue(SpanProperty); set => SetValue(SpanProperty, value); }
    }

    public class CollectionView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CollectionView), null,
            propertyChanged: (b, o, n) => ((CollectionView)b).Realize());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CollectionView), null,
            propertyChanged: (b, o, n) => ((CollectionView)b).Realize());
        /// <summary>
        /// The default here is null, while Xamarin.Forms gives a vertical linear layout when none
        /// is set.
        /// </summary>
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(ItemsLayout), typeof(CollectionView), null);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(CollectionView), SelectionMode.None);
        // Host input: SelectedItem (single) or adding to SelectedItems (multiple) is the user's selection.
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CollectionView), null, BindingMode.TwoWay);
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(IList<object>), typeof(CollectionView), null, BindingMode.OneWay,
            defaultValueCreator: b => new ObservableCollection<object>());

        readonly ItemsWatcher _watcher;
        public CollectionView() { _watcher = new ItemsWatcher(Realize); }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public ItemsLayout ItemsLayout { get => (ItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList<object> SelectedItems { get => (IList<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }

        void Realize()
        {
            foreach (Element e in LogicalChildren.ToList()) { e.Unbind(); RemoveLogical(e); }
            IEnumerable source = ItemsSource;
            _watcher.Watch(source, false);
            if (source == null) return;
            foreach (object item in source.Cast<object>().ToList())
            {
                object content = null;
                // As in ListView, a template that throws is logged here and replaced by a Label
                // with the item's text rather than rethrown as in Xamarin.Forms.
                try { content = ItemTemplate?.CreateContent(); }
                catch (Exception e) { Console.Error.WriteLine($"CollectionView: template for {item} failed: {e.Message}"); }
                View view = content as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                AddLogical(view);
            }
        }
    }
}
