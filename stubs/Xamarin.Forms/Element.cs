// Part of the stand-in for Xamarin.Forms: the element tree, name scopes, VisualElement (focus, styles, triggers) and View.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);

        readonly List<Element> _logical = new List<Element>();
        Element _parent;
        internal NameScope NameScope;

        public string AutomationId
        {
            get => (string)GetValue(AutomationIdProperty);
            set => SetValue(AutomationIdProperty, value);
        }

        // Host-facing: the x:Name the XAML gave this element.
        public string StyleId { get; set; }

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                _parent = value;
                OnPropertyChanged();
                if (value != null) SetInheritedContext(value.BindingContext);
            }
        }

        // Host-facing: what this element shows, in order (content, children, list header/cells/footer...).
        public IEnumerable<Element> LogicalChildren => _logical.AsReadOnly();

        internal void AddLogical(Element e, int index = -1)
        {
            if (e == null) return;
            if (index < 0 || index > _logical.Count) _logical.Add(e); else _logical.Insert(index, e);
            e.Parent = this;
        }

        internal void RemoveLogical(Element e)
        {
            if (e != null && _logical.Remove(e) && e.Parent == this) e.Parent = null;
        }

        internal void ClearLogical()
        {
            foreach (Element e in _logical.ToList()) RemoveLogical(e);
        }

        internal override IEnumerable<BindableObject> ContextChildren => _logical;

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e.NameScope != null && e.NameScope.TryFind(name, out object found)) return found;
            return null;
        }

        // Pages call this unqualified (FindByName<View>("x")) as well as through the extension.
        public T FindByName<T>(string name) => (T)FindByName(name);
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    // A collection whose items become logical children of an element.
    public class ElementCollection<T> : Collection<T> where T : Element
    {
        readonly Element _owner;
        internal ElementCollection(Element owner) { _owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); _owner.AddLogical(item, index); }
        protected override void RemoveItem(int index) { T old = this[index]; base.RemoveItem(index); _owner.RemoveLogical(old); }
        protected override void SetItem(int index, T item) { RemoveItem(index); InsertItem(index, item); }
        protected override void ClearItems() { foreach (T item in this.ToList()) _owner.RemoveLogical(item); base.ClearItems(); }
    }

    // A collection that tells its owner when items come and go (behaviours, triggers, gesture recognizers).
    internal sealed class AttachedCollection<T> : Collection<T>
    {
        readonly Action<T> _added, _removed;
        public AttachedCollection(Action<T> added, Action<T> removed) { _added = added; _removed = removed; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); _added(item); }
        protected override void RemoveItem(int index) { T old = this[index]; base.RemoveItem(index); _removed(old); }
        protected override void SetItem(int index, T item) { RemoveItem(index); InsertItem(index, item); }
        protected override void ClearItems() { foreach (T item in this.ToList()) _removed(item); base.ClearItems(); }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => { ((Style)o)?.Unapply(b); ((Style)n)?.Apply(b); });

        static VisualElement s_focused;
        ResourceDictionary _resources;
        INavigation _navigation;

        public VisualElement()
        {
            Behaviors = new AttachedCollection<Behavior>(b => b.AttachTo(this), b => b.DetachFrom(this));
            Triggers = new AttachedCollection<TriggerBase>(t => t.Attach(this), t => t.Detach(this));
        }

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty) && IsEnabledCore; set => SetValue(IsEnabledProperty, value); }
        internal virtual bool IsEnabledCore => true;
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public double Width => (double)GetValue(WidthProperty);
        public double Height => (double)GetValue(HeightProperty);
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public IList<string> StyleClass { get; set; }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        public ResourceDictionary Resources { get => _resources ??= new ResourceDictionary(); set => _resources = value; }
        internal ResourceDictionary ResourcesIfAny => _resources;

        public IList<Behavior> Behaviors { get; }
        public IList<TriggerBase> Triggers { get; }

        public INavigation Navigation => _navigation ??= new NavigationProxy(this);

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// Focus is granted at once and true is returned, with the one focused element held in a
        /// static field shared by all instances; Xamarin.Forms instead raises a focus request for
        /// the platform renderer and returns its result, which is false when nothing handles the
        /// request.
        /// </summary>
        public bool Focus()
        {
            if (s_focused == this) return true;
            s_focused?.LoseFocus();
            s_focused = this;
            SetValueCore(IsFocusedProperty, true, Layer.Local, null, false);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        /// <summary>
        /// Focus is cleared directly here, while Xamarin.Forms passes the unfocus on as a request
        /// to the platform.
        /// </summary>
        public void Unfocus()
        {
            if (s_focused == this) LoseFocus();
        }

        void LoseFocus()
        {
            if (s_focused == this) s_focused = null;
            SetValueCore(IsFocusedProperty, false, Layer.Local, null, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        internal static void ResetFocus() => s_focused = null;

        internal void RaiseIsEnabledChanged() => OnPropertyChanged(nameof(IsEnabled));

        protected virtual void OnSizeAllocated(double width, double height) { }

        public class VisibilityConverter : TypeConverter
        {
            public override object ConvertFromInvariantString(string value)
            {
                string v = value?.Trim() ?? "";
                if (v.Equals("Visible", StringComparison.OrdinalIgnoreCase)) return true;
                if (v.Equals("Hidden", StringComparison.OrdinalIgnoreCase) || v.Equals("Collapsed", StringComparison.OrdinalIgnoreCase)) return false;
                return To(v, typeof(bool));
            }
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public View()
        {
            GestureRecognizers = new AttachedCollection<GestureRecognizer>(g => g.Parent = this, g => { if (g.Parent == this) g.Parent = null; });
        }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        // Host-facing as well: the device taps through these.
        public IList<GestureRecognizer> GestureRecognizers { get; }

        internal override IEnumerable<BindableObject> ContextChildren => base.ContextChildren.Concat(GestureRecognizers);
    }
}

namespace Xamarin.Forms.Internals
{
    // The x:Name table of a XAML root (or of one instance of a XAML DataTemplate).
    internal sealed class NameScope
    {
        readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        internal NameScope Outer;
        /// <summary>
        /// A repeated name returns false and keeps the first value here, where a Xamarin.Forms
        /// NameScope throws ArgumentException when a duplicate name is registered.
        /// </summary>
        internal bool Register(string name, object value)
        {
            if (_names.ContainsKey(name)) return false;
            _names[name] = value;
            return true;
        }
        /// <summary>
        /// Lookup here goes on through the Outer scopes, while a Xamarin.Forms NameScope searches
        /// only its own names.
        /// </summary>
        internal bool TryFind(string name, out object value)
        {
            for (NameScope s = this; s != null; s = s.Outer)
                if (s._names.TryGetValue(name, out value)) return true;
            value = null;
            return false;
        }
    }
}
