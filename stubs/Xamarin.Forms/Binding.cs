// Part of the stand-in for Xamarin.Forms: Binding, value converters and the live binding expression.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        internal BindingBase() { }
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter;
            StringFormat = stringFormat; Source = source;
        }
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    // What {RelativeSource Self} gives as a Binding.Source.
    internal sealed class RelativeBindingSource
    {
        public static readonly RelativeBindingSource Self = new RelativeBindingSource();
    }

    internal sealed class BindingExpression
    {
        readonly BindableObject _target;
        readonly BindableProperty _property;
        readonly Binding _binding;
        readonly string[] _parts;
        readonly List<(INotifyPropertyChanged obj, PropertyChangedEventHandler handler)> _subs = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object _root;
        bool _applied, _pushing;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            _target = target;
            _property = property;
            // Other BindingBase kinds, such as Forms' TemplateBinding, are refused here with
            // NotSupportedException, while Forms accepts them.
            _binding = binding as Binding ?? throw new NotSupportedException("Only Binding is supported");
            string path = (_binding.Path ?? ".").Trim();
            // The path splits on dots only, so an indexer step such as Items[0], which Forms
            // resolves, is looked up as a plain property name and fails to resolve.
            _parts = path == "." || path.Length == 0 ? new string[0] : path.Split('.');
        }

        BindingMode Mode => _binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode;

        public void Apply(object context)
        {
            _root = _binding.Source is RelativeBindingSource ? _target : _binding.Source ?? context;
            _applied = true;
            Subscribe();
            if (Mode == BindingMode.OneWayToSource) TargetChanged();
            else UpdateTarget();
        }

        public void Unapply()
        {
            Unsubscribe();
            _applied = false;
            _root = null;
        }

        void Unsubscribe()
        {
            foreach (var (obj, handler) in _subs) obj.PropertyChanged -= handler;
            _subs.Clear();
        }

        void Subscribe()
        {
            Unsubscribe();
            if (Mode == BindingMode.OneTime) return;
            object cur = _root;
            for (int i = 0; i < _parts.Length && cur != null; i++)
            {
                if (cur is INotifyPropertyChanged npc)
                {
                    string name = _parts[i];
                    PropertyChangedEventHandler h = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) SourceChanged();
                    };
                    npc.PropertyChanged += h;
                    _subs.Add((npc, h));
                }
                if (i < _parts.Length - 1 && !TryGet(cur, _parts[i], out cur)) break;
            }
        }

        void SourceChanged()
        {
            if (_pushing || !_applied) return;
            Subscribe();
            if (Mode == BindingMode.OneWay || Mode == BindingMode.TwoWay) UpdateTarget();
        }

        static PropertyInfo FindProperty(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static bool TryGet(object obj, string name, out object value)
        {
            value = null;
            if (obj == null) return false;
            PropertyInfo p = FindProperty(obj.GetType(), name);
            if (p == null || p.GetMethod == null) return false;
            value = p.GetValue(obj);
            return true;
        }

        bool TryResolve(int count, out object value)
        {
            value = _root;
            for (int i = 0; i < count; i++)
                if (!TryGet(value, _parts[i], out value)) return false;
            return count > 0 || _root != null || _parts.Length == 0;
        }

        // Converter, then StringFormat, as a source value is turned into a target value.
        internal static object ToTarget(Binding b, object value, Type targetType)
        {
            if (b.Converter != null) value = b.Converter.Convert(value, targetType, b.ConverterParameter, CultureInfo.CurrentUICulture);
            if (b.StringFormat != null) value = string.Format(CultureInfo.CurrentCulture, b.StringFormat, value);
            return value;
        }

        // One-shot evaluation against a source object (Picker.ItemDisplayBinding, ListView.GroupDisplayBinding).
        internal static object Evaluate(BindingBase binding, object source)
        {
            if (!(binding is Binding b)) return source;
            object value = source;
            string path = (b.Path ?? ".").Trim();
            if (path != "." && path.Length > 0)
                foreach (string part in path.Split('.'))
                    if (!TryGet(value, part, out value)) return null;
            return ToTarget(b, value, typeof(string));
        }

        void UpdateTarget()
        {
            if (!_applied) return;
            object value;
            if (!TryResolve(_parts.Length, out value))
            {
                // Forms would use the binding's FallbackValue here when it has one; this stub has
                // no FallbackValue and always falls back to the property's default.
                _target.SetValueFromBinding(_property, _property.DefaultValue);
                return;
            }
            value = ToTarget(_binding, value, _property.ReturnType);
            // as Forms: a null is not given to a property of a value type (it keeps its value)
            if (value == null && _property.ReturnType.IsValueType && Nullable.GetUnderlyingType(_property.ReturnType) == null) return;
            if (ValueConverter.TryConvert(value, _property.ReturnType, out object converted))
                _target.SetValueFromBinding(_property, converted);
        }

        // The target's value changed: write it back for TwoWay / OneWayToSource.
        public void TargetChanged()
        {
            BindingMode mode = Mode;
            if (!_applied || _parts.Length == 0 || (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource)) return;
            if (!TryResolve(_parts.Length - 1, out object holder) || holder == null) return;
            PropertyInfo p = FindProperty(holder.GetType(), _parts[_parts.Length - 1]);
            if (p == null || p.SetMethod == null || !p.SetMethod.IsPublic) return;
            object value = _target.GetValue(_property);
            if (_binding.Converter != null)
                value = _binding.Converter.ConvertBack(value, p.PropertyType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (!ValueConverter.TryConvert(value, p.PropertyType, out object converted, strict: true)) return;
            _pushing = true;
            try { p.SetValue(holder, converted); }
            finally { _pushing = false; }
            // the source may have adjusted what it was given: show that, but leave an equal value as typed
            if (mode == BindingMode.TwoWay && TryResolve(_parts.Length, out object now) && !Equals(now, converted)) UpdateTarget();
        }
    }
}
