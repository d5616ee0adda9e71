// Part of the stand-in for Xamarin.Forms: styles, setters, data triggers, behaviours and resource dictionaries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal void Apply(BindableObject target, BindableObject.Layer layer, object key)
        {
            if (Property == null) return;
            try { target.SetValueCore(Property, Value, layer, key, false); }
            catch (ArgumentException e) { Console.Error.WriteLine($"Setter {Property}: {e.Message}"); }
        }
    }

    /// <summary>
    /// Has no BasedOn, Triggers or Behaviors, which Xamarin.Forms styles support, so only Setters
    /// are applied.
    /// </summary>
    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType)); }
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void Apply(BindableObject target)
        {
            foreach (Setter s in Setters) s.Apply(target, BindableObject.Layer.Style, this);
        }

        internal void Unapply(BindableObject target)
        {
            foreach (Setter s in Setters)
                if (s.Property != null) target.ClearLayer(s.Property, BindableObject.Layer.Style, null);
        }
    }

    [ContentProperty(nameof(Setters))]
    public abstract class TriggerBase
    {
        internal TriggerBase(Type targetType) { TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType)); }
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        internal abstract void Attach(BindableObject target);
        internal abstract void Detach(BindableObject target);
    }

    public sealed class DataTrigger : TriggerBase
    {
        readonly ConditionalWeakTable<BindableObject, BindableProperty> _watchers = new ConditionalWeakTable<BindableObject, BindableProperty>();

        readonly List<BindableObject> _targets = new List<BindableObject>();
        BindingBase _binding;

        public DataTrigger(Type targetType) : base(targetType) { }
        public object Value { get; set; }

        // The XAML may give the binding after the trigger is attached (an x:Reference to a later element).
        public BindingBase Binding
        {
            get => _binding;
            set
            {
                _binding = value;
                foreach (BindableObject t in _targets.ToList()) { Detach(t); Attach(t); }
            }
        }

        internal override void Attach(BindableObject target)
        {
            if (!_targets.Contains(target)) _targets.Add(target);
            if (Binding == null) return;
            // a private property per target carries the bound value; its changes re-evaluate the trigger
            var watcher = BindableProperty.CreateAttached("DataTriggerValue", typeof(object), typeof(DataTrigger), null,
                propertyChanged: (b, o, n) => Evaluate(b, n));
            _watchers.AddOrUpdate(target, watcher);
            target.SetBinding(watcher, Binding);
            Evaluate(target, target.GetValue(watcher));
        }

        internal override void Detach(BindableObject target)
        {
            _targets.Remove(target);
            if (!_watchers.TryGetValue(target, out BindableProperty watcher)) return;
            target.RemoveBinding(watcher);
            _watchers.Remove(target);
            Evaluate(target, new object());
        }

        void Evaluate(BindableObject target, object value)
        {
            bool on = Matches(value);
            foreach (Setter s in Setters)
            {
                if (s.Property == null) continue;
                if (on) s.Apply(target, BindableObject.Layer.Trigger, this);
                else target.ClearLayer(s.Property, BindableObject.Layer.Trigger, this);
            }
        }

        bool Matches(object value)
        {
            if (Equals(value, Value)) return true;
            if (value == null || Value == null) return false;
            return ValueConverter.TryConvert(Value, value.GetType(), out object v) && Equals(v, value);
        }
    }

    public abstract class Behavior : BindableObject
    {
        internal Behavior() { }
        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
        internal void AttachTo(BindableObject bindable) => OnAttachedTo(bindable);
        internal void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() { }
        /// <summary>
        /// A target that is not a T fails with InvalidCastException from these casts. Xamarin.Forms
        /// checks AssociatedType first and throws InvalidOperationException.
        /// </summary>
        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    /// <summary>
    /// Has no MergedDictionaries or Source, so lookups see only keys added directly, unlike the
    /// Xamarin.Forms dictionary.
    /// </summary>
    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Add(string key, object value)
        {
            if (_values.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            _values.Add(key, value);
        }

        public object this[string key]
        {
            get => _values.TryGetValue(key, out object v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => _values[key] = value;
        }

        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public bool TryGetValue(string key, out object value) => _values.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Which property takes an element's XAML children.
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
