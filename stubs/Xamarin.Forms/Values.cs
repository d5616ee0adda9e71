// Part of the stand-in for Xamarin.Forms: plain value types, enums and type converters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public enum TextAlignment { Start, Center, End }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum NamedSize { Default, Micro, Small, Medium, Large }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum StackOrientation { Vertical, Horizontal }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = 15 }
    public enum GridUnitType { Absolute, Star, Auto }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum SeparatorVisibility { Default, None }
    public enum SelectionMode { None, Single, Multiple }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }
    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct Color
    {
        readonly bool _isDefault;
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
            _isDefault = false;
        }
        Color(bool isDefault) { R = G = B = A = -1; _isDefault = isDefault; }
        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public static readonly Color Default = new Color(true);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color Yellow = FromRgb(255, 255, 0);
        public static readonly Color DarkBlue = FromRgb(0, 0, 139);

        static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        public static Color FromHex(string hex)
        {
            string h = (hex ?? "").Trim().TrimStart('#');
            int D(int i) => Convert.ToInt32(h.Substring(i, 1) + h.Substring(i, 1), 16);
            int P(int i) => Convert.ToInt32(h.Substring(i, 2), 16);
            switch (h.Length)
            {
                case 3: return FromRgba(D(0), D(1), D(2), 255);
                case 4: return FromRgba(D(1), D(2), D(3), D(0));
                case 6: return FromRgba(P(0), P(2), P(4), 255);
                case 8: return FromRgba(P(2), P(4), P(6), P(0));
                default: return Default;
            }
        }

        internal static bool TryParse(string s, out Color c)
        {
            s = s.Trim();
            c = Default;
            if (s.StartsWith("#")) { try { c = FromHex(s); return true; } catch (FormatException) { return false; } }
            if (s.Equals("Default", StringComparison.OrdinalIgnoreCase)) return true;
            var k = System.Drawing.Color.FromName(s);
            if (!k.IsKnownColor || k.IsSystemColor) return false;
            c = FromRgba(k.R, k.G, k.B, k.A);
            return true;
        }

        /// <summary>
        /// Gives #AARRGGBB hex or Default. Xamarin.Forms instead formats the colour as "[Color:
        /// A=…, R=…, G=…, B=…, Hue=…, …]".
        /// </summary>
        public override string ToString() => _isDefault ? "Default"
            : $"#{(int)Math.Round(A * 255):X2}{(int)Math.Round(R * 255):X2}{(int)Math.Round(G * 255):X2}{(int)Math.Round(B * 255):X2}";
    }

    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        /// <summary>
        /// Accepts negative and NaN values, which the Xamarin.Forms constructor rejects with
        /// ArgumentException.
        /// </summary>
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public override string ToString() => GridUnitType == GridUnitType.Auto ? "Auto"
            : GridUnitType == GridUnitType.Star ? Value.ToString(CultureInfo.InvariantCulture) + "*" : Value.ToString(CultureInfo.InvariantCulture);
    }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
        public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
    }

    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public override string ToString() => FormattableString.Invariant($"{X},{Y},{Width},{Height}");
    }

    /// <summary>
    /// Only Default, Numeric and Text exist here. Xamarin.Forms also has Chat, Email, Plain,
    /// Telephone, Url and Keyboard.Create.
    /// </summary>
    public class Keyboard
    {
        readonly string _name;
        Keyboard(string name) { _name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public override string ToString() => _name;
    }

    /// <summary>
    /// Carries no curve and offers only Linear, while the Xamarin.Forms Easing wraps a function and
    /// has many presets.
    /// </summary>
    public class Easing
    {
        Easing() { }
        public static readonly Easing Linear = new Easing();
    }

    // The type converters the generated-looking code in the app calls directly.
    public abstract class TypeConverter
    {
        public abstract object ConvertFromInvariantString(string value);
        internal static object To(string value, Type type) =>
            ValueConverter.TryConvert(value, type, out object r) ? r : throw new InvalidOperationException($"Cannot convert \"{value}\" into {type.Name}");
    }
    public class GridLengthTypeConverter : TypeConverter { public override object ConvertFromInvariantString(string value) => To(value, typeof(GridLength)); }
    public class TextAlignmentConverter : TypeConverter { public override object ConvertFromInvariantString(string value) => To(value, typeof(TextAlignment)); }
    public class ThicknessTypeConverter : TypeConverter { public override object ConvertFromInvariantString(string value) => To(value, typeof(Thickness)); }
    public class FontSizeConverter : TypeConverter { public override object ConvertFromInvariantString(string value) => To(value, typeof(double)); }
    public class KeyboardTypeConverter : TypeConverter { public override object ConvertFromInvariantString(string value) => To(value, typeof(Keyboard)); }
    public class FontAttributesConverter : TypeConverter { public override object ConvertFromInvariantString(string value) => To(value, typeof(FontAttributes)); }

    // Conversions used by SetValue, bindings and the XAML loader.
    internal static class ValueConverter
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static bool TryConvert(object value, Type target, out object result, bool strict = false)
        {
            result = value;
            if (target == typeof(object)) return true;
            Type under = Nullable.GetUnderlyingType(target);
            if (value == null || (under != null && value is string e && e.Trim().Length == 0))
            {
                if (under != null || !target.IsValueType) { result = null; return true; }
                result = Activator.CreateInstance(target);
                return !strict;
            }
            if (under != null) target = under;
            if (target.IsInstanceOfType(value)) return true;
            if (target == typeof(string))
            {
                result = value is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
                return true;
            }
            if (value is string s && TryFromString(s, target, out result)) return true;
            MethodInfo op = FindImplicit(value.GetType(), target);
            if (op != null) { result = op.Invoke(null, new[] { value }); return true; }
            if (target.IsEnum && value is IConvertible && !(value is string))
            {
                try { result = Enum.ToObject(target, value); return true; } catch (ArgumentException) { }
            }
            if (value is IConvertible && !(value is string) && typeof(IConvertible).IsAssignableFrom(target) && !target.IsEnum)
            {
                try { result = Convert.ChangeType(value, target, Inv); return true; } catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException) { }
            }
            result = null;
            return false;
        }

        static MethodInfo FindImplicit(Type from, Type to)
        {
            foreach (Type t in new[] { to, from })
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if (m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from))
                        return m;
            return null;
        }

        static bool TryFromString(string s, Type t, out object r)
        {
            r = null;
            string v = s.Trim();
            const NumberStyles num = NumberStyles.Float | NumberStyles.AllowThousands;
            if (t == typeof(bool)) { if (bool.TryParse(v, out bool b)) r = b; }
            else if (t.IsEnum) { if (Enum.TryParse(t, v.Replace('|', ','), true, out object o)) r = o; }
            else if (t == typeof(double))
            {
                if (double.TryParse(v, num, Inv, out double d)) r = d;
                else if (Enum.TryParse(v, true, out NamedSize ns)) r = Device.GetNamedSize(ns, typeof(Label));
            }
            else if (t == typeof(int)) { if (int.TryParse(v, num & ~NumberStyles.AllowDecimalPoint & ~NumberStyles.AllowExponent, Inv, out int i)) r = i; }
            else if (t == typeof(float)) { if (float.TryParse(v, num, Inv, out float f)) r = f; }
            else if (t == typeof(decimal)) { if (decimal.TryParse(v, num, Inv, out decimal m)) r = m; }
            else if (t == typeof(long)) { if (long.TryParse(v, NumberStyles.Integer | NumberStyles.AllowThousands, Inv, out long l)) r = l; }
            else if (t == typeof(uint) || t == typeof(short) || t == typeof(byte))
            {
                try { r = Convert.ChangeType(v, t, Inv); } catch (Exception ex) when (ex is FormatException || ex is OverflowException) { }
            }
            else if (t == typeof(Color)) { if (Color.TryParse(v, out Color c)) r = c; }
            else if (t == typeof(Thickness))
            {
                double[] p = Numbers(v);
                if (p?.Length == 1) r = new Thickness(p[0]);
                else if (p?.Length == 2) r = new Thickness(p[0], p[1]);
                else if (p?.Length == 4) r = new Thickness(p[0], p[1], p[2], p[3]);
            }
            else if (t == typeof(GridLength))
            {
                if (v.Equals("auto", StringComparison.OrdinalIgnoreCase)) r = GridLength.Auto;
                else if (v == "*") r = GridLength.Star;
                else if (v.EndsWith("*") && double.TryParse(v.TrimEnd('*'), NumberStyles.Float, Inv, out double st)) r = new GridLength(st, GridUnitType.Star);
                else if (double.TryParse(v, NumberStyles.Float, Inv, out double ab)) r = new GridLength(ab);
            }
            else if (t == typeof(LayoutOptions) || t == typeof(Keyboard))
            {
                MemberInfo m = t.GetMember(v, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).FirstOrDefault();
                r = m is FieldInfo fi ? fi.GetValue(null) : (m as PropertyInfo)?.GetValue(null);
            }
            else if (t == typeof(Rectangle))
            {
                double[] p = Numbers(v);
                if (p?.Length == 4) r = new Rectangle(p[0], p[1], p[2], p[3]);
            }
            else if (t.IsAssignableFrom(typeof(FileImageSource))) r = v.Length == 0 ? null : ImageSource.FromFile(v);
            else if (t.IsAssignableFrom(typeof(List<string>))) r = v.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            return r != null;
        }

        static double[] Numbers(string v)
        {
            string[] parts = v.Split(',');
            var res = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, Inv, out res[i])) return null;
            return res;
        }
    }
}
