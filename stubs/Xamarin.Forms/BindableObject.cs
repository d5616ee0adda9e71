// Part of the stand-in for Xamarin.Forms: bindable properties, the layered value store, binding context inheritance.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        internal readonly BindingPropertyChangedDelegate Changed;
        internal readonly BindingPropertyChangingDelegate Changing;
        internal readonly ValidateValueDelegate Validate;
        internal readonly CoerceValueDelegate Coerce;
        internal readonly CreateDefaultValueDelegate DefaultCreator;

        BindableProperty(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode,
            ValidateValueDelegate validate, BindingPropertyChangedDelegate changed, BindingPropertyChangingDelegate changing,
            CoerceValueDelegate coerce, CreateDefaultValueDelegate creator)
        {
            PropertyName = name ?? throw new ArgumentNullException(nameof(name));
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType;
            // callers pass null for value types: that means default(T)
            DefaultValue = ValueConverter.TryConvert(defaultValue, returnType, out object def) ? def : defaultValue;
            DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode;
            Validate = validate; Changed = changed; Changing = changing; Coerce = coerce; DefaultCreator = creator;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

        internal object Prepare(BindableObject owner, object value)
        {
            // A value that cannot be converted throws here; Forms instead logs a warning and
            // leaves the property unchanged.
            if (!ValueConverter.TryConvert(value, ReturnType, out object v))
                throw new ArgumentException($"Value {value} ({value?.GetType().Name}) is not valid for {PropertyName} ({ReturnType.Name})");
            // Coercion runs before validation in this stub, so the validator sees the coerced
            // value; Forms validates the converted value first and coerces afterwards.
            if (Coerce != null) v = Coerce(owner, v);
            if (Validate != null && !Validate(owner, v))
                throw new ArgumentException($"Value is an invalid value for {PropertyName}", nameof(value));
            return v;
        }

        public override string ToString() => (DeclaringType?.Name ?? "") + "." + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null);

        internal enum Layer { Local, Style, Trigger }

        sealed class Slot
        {
            public object Local, Style, Created;
            public bool HasLocal, HasStyle, HasCreated;
            public List<KeyValuePair<object, object>> Triggers;
            public BindingExpression Binding;
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        object _inheritedContext;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot GetSlot(BindableProperty p, bool create)
        {
            if (!_slots.TryGetValue(p, out Slot s) && create) _slots[p] = s = new Slot();
            return s;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            Slot s = GetSlot(property, false);
            if (s != null)
            {
                if (s.Triggers?.Count > 0) return s.Triggers[s.Triggers.Count - 1].Value;
                if (s.HasLocal) return s.Local;
                if (s.HasStyle) return s.Style;
            }
            if (property == BindingContextProperty) return _inheritedContext;
            if (property.DefaultCreator != null)
            {
                s = s ?? GetSlot(property, true);
                if (!s.HasCreated) { s.Created = property.DefaultCreator(this); s.HasCreated = true; }
                return s.Created;
            }
            return property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, Layer.Local, null, true);

        internal void SetValueFromBinding(BindableProperty p, object value) => SetValueCore(p, value, Layer.Local, null, false);

        internal void SetValueCore(BindableProperty property, object value, Layer layer, object triggerKey, bool pushToSource)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            value = property.Prepare(this, value);
            Slot s = GetSlot(property, true);
            Update(property, () =>
            {
                switch (layer)
                {
                    case Layer.Local: s.Local = value; s.HasLocal = true; break;
                    case Layer.Style: s.Style = value; s.HasStyle = true; break;
                    default:
                        (s.Triggers ??= new List<KeyValuePair<object, object>>()).RemoveAll(kv => kv.Key == triggerKey);
                        s.Triggers.Add(new KeyValuePair<object, object>(triggerKey, value));
                        break;
                }
            }, value, pushToSource && layer == Layer.Local);
        }

        internal void ClearLayer(BindableProperty property, Layer layer, object triggerKey)
        {
            Slot s = GetSlot(property, false);
            if (s == null) return;
            if (layer == Layer.Style && s.HasStyle) Update(property, () => { s.HasStyle = false; s.Style = null; }, null, false);
            if (layer == Layer.Trigger && s.Triggers != null && s.Triggers.Any(kv => kv.Key == triggerKey))
                Update(property, () => s.Triggers.RemoveAll(kv => kv.Key == triggerKey), null, false);
        }

        void Update(BindableProperty p, Action mutate, object incoming, bool pushToSource)
        {
            object old = GetValue(p);
            // Only the property's own changing callback runs here; this stub has no
            // PropertyChanging event, which Forms raises before each change.
            if (p.Changing != null && !Equals(old, incoming)) p.Changing(this, old, incoming);
            mutate();
            object now = GetValue(p);
            bool same = p == BindingContextProperty ? ReferenceEquals(old, now) : Equals(old, now);
            if (same) return;
            // as Forms: the source hears first, then the property's callback, then PropertyChanged
            if (pushToSource) GetSlot(p, false)?.Binding?.TargetChanged();
            p.Changed?.Invoke(this, old, now);
            if (p == BindingContextProperty) ContextChanged();
            OnPropertyChanged(p.PropertyName);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            Slot s = GetSlot(targetProperty, true);
            s.Binding?.Unapply();
            s.Binding = new BindingExpression(this, targetProperty, binding);
            s.Binding.Apply(targetProperty == BindingContextProperty ? _inheritedContext : BindingContext);
        }

        internal void RemoveBinding(BindableProperty p)
        {
            Slot s = GetSlot(p, false);
            s?.Binding?.Unapply();
            if (s != null) s.Binding = null;
        }

        internal void SetInheritedContext(object value)
        {
            Slot s = GetSlot(BindingContextProperty, false);
            if (s?.Binding != null) { _inheritedContext = value; s.Binding.Apply(value); return; }
            if (ReferenceEquals(_inheritedContext, value)) return;
            Update(BindingContextProperty, () => _inheritedContext = value, value, false);
        }

        void ContextChanged()
        {
            object ctx = BindingContext;
            foreach (var kv in _slots.ToList())
                if (kv.Value.Binding != null && kv.Key != BindingContextProperty) kv.Value.Binding.Apply(ctx);
            foreach (BindableObject child in ContextChildren.ToList()) child.SetInheritedContext(ctx);
            OnBindingContextChanged();
        }

        // Children that inherit this object's BindingContext.
        internal virtual IEnumerable<BindableObject> ContextChildren => Enumerable.Empty<BindableObject>();

        // Detaches the bindings of a discarded subtree (list cells that were replaced).
        internal void Unbind()
        {
            foreach (Slot s in _slots.Values) s.Binding?.Unapply();
            foreach (BindableObject child in ContextChildren.ToList()) child.Unbind();
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, null, stringFormat));
    }
}
