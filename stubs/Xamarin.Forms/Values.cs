// Stand-in for Xamarin.Forms value types and enums (Color, Thickness, LayoutOptions, GridLength,
// Keyboard, Brush, text/layout enums, ContentPropertyAttribute) and the type conversion that XAML
// literals and bindings go through (Color names/hex, "10,20", "Auto"/"2*", named font sizes, ...).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public struct Color : IEquatable<Color>
    {
        public double R { get; } public double G { get; } public double B { get; } public double A { get; }
        readonly bool isSet;
        public Color(double r, double g, double b, double a) { R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a); isSet = true; }
        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double value) : this(value, value, value, 1) { }
        static double Clamp(double v) => Math.Min(1, Math.Max(0, v));
        public bool IsDefault => !isSet;

        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255d, g / 255d, b / 255d, a / 255d);
        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);
        public Color WithAlpha(double alpha) => new Color(R, G, B, alpha);

        public static Color FromHex(string hex)
        {
            hex = (hex ?? "").Trim().TrimStart('#');
            int P(int i, int len) { var s = hex.Substring(i, len); if (len == 1) s += s; return int.Parse(s, NumberStyles.HexNumber); }
            switch (hex.Length)
            {
                case 3: return FromRgb(P(0, 1), P(1, 1), P(2, 1));
                case 4: return FromRgba(P(1, 1), P(2, 1), P(3, 1), P(0, 1));
                case 6: return FromRgb(P(0, 2), P(2, 2), P(4, 2));
                case 8: return FromRgba(P(2, 2), P(4, 2), P(6, 2), P(0, 2));
                default: return Default;
            }
        }

        public string ToHex() => $"#{(int)(A * 255):X2}{(int)(R * 255):X2}{(int)(G * 255):X2}{(int)(B * 255):X2}";
        public override string ToString() => IsDefault ? "Default" : ToHex();
        public bool Equals(Color o) => isSet == o.isSet && R == o.R && G == o.G && B == o.B && A == o.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A, isSet);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);

        /// <summary>
        /// Default holds 0 in every channel because it is the struct's zero value, whereas
        /// Xamarin.Forms' Color.Default reports -1 for R, G, B and A.
        /// </summary>
        public static readonly Color Default = default;
        public static readonly Color Accent = FromHex("#3498DB");
        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        /// <summary>
        /// Only these named colors exist here, so FromString rejects names such as AliceBlue that
        /// Xamarin.Forms defines.
        /// </summary>
        public static readonly Color White = FromHex("#FFFFFF"), Black = FromHex("#000000"), Red = FromHex("#FF0000"), Green = FromHex("#008000"),
            Blue = FromHex("#0000FF"), Yellow = FromHex("#FFFF00"), Orange = FromHex("#FFA500"), Gray = FromHex("#808080"),
            LightGray = FromHex("#D3D3D3"), DarkGray = FromHex("#A9A9A9"), LightSlateGray = FromHex("#778899"), SlateGray = FromHex("#708090"),
            Silver = FromHex("#C0C0C0"), Purple = FromHex("#800080"), Pink = FromHex("#FFC0CB"), Brown = FromHex("#A52A2A"),
            Navy = FromHex("#000080"), Teal = FromHex("#008080"), LightBlue = FromHex("#ADD8E6"), DarkBlue = FromHex("#00008B"),
            LightGreen = FromHex("#90EE90"), DarkGreen = FromHex("#006400"), DarkRed = FromHex("#8B0000"), WhiteSmoke = FromHex("#F5F5F5"),
            Gainsboro = FromHex("#DCDCDC"), DimGray = FromHex("#696969"), Lime = FromHex("#00FF00"), Aqua = FromHex("#00FFFF");
    }

    public class Brush : BindableObject { public static implicit operator Brush(Color c) => new SolidColorBrush(c); }
    public class SolidColorBrush : Brush { public SolidColorBrush() { } public SolidColorBrush(Color c) { Color = c; } public Color Color { get; set; } }

    public struct Thickness : IEquatable<Thickness>
    {
        public double Left { get; set; } public double Top { get; set; } public double Right { get; set; } public double Bottom { get; set; }
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false), Center = new LayoutOptions(LayoutAlignment.Center, false),
            End = new LayoutOptions(LayoutAlignment.End, false), Fill = new LayoutOptions(LayoutAlignment.Fill, false),
            StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true), CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true),
            EndAndExpand = new LayoutOptions(LayoutAlignment.End, true), FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength : IEquatable<GridLength>
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        /// <summary>
        /// This stub accepts any value, while Xamarin.Forms' GridLength throws ArgumentException
        /// for a negative or NaN value.
        /// </summary>
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto), Star = new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
        public override string ToString() => IsAuto ? "Auto" : IsStar ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);

        internal static GridLength Parse(string s)
        {
            s = s.Trim();
            if (s.Equals("auto", StringComparison.OrdinalIgnoreCase)) return Auto;
            if (s.EndsWith("*")) return new GridLength(s.Length == 1 ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
        }
    }

    public class Keyboard
    {
        readonly string name;
        Keyboard(string name) { this.name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Url { get; } = new Keyboard("Url");
        public override string ToString() => name;
    }

    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum StackOrientation { Vertical, Horizontal }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum TextTransform { None, Default, Lowercase, Uppercase }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum ReturnType { Default, Done, Go, Next, Search, Send }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum SelectionMode { None, Single, Multiple }
    public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum EditorAutoSizeOption { Disabled, TextChanges }
    public enum FlyoutBehavior { Disabled, Flyout, Locked }
    public enum FlyoutDisplayOptions { AsSingleItem, AsMultipleItems }
    public enum ClearButtonVisibility { Never, WhileEditing }

    /// <summary>The value conversion that XAML literals, bindings and SetValue go through.</summary>
    public static class Conversion
    {
        public static bool TryTo(object value, Type type, out object result)
        {
            result = value;
            if (type == null || type == typeof(object)) return true;
            var under = Nullable.GetUnderlyingType(type);
            if (value == null) { if (type.IsValueType && under == null) result = Activator.CreateInstance(type); return true; }
            if (type.IsInstanceOfType(value)) return true;
            var target = under ?? type;
            try
            {
                if (value is string s) { result = FromString(s, target); return true; }
                if (target == typeof(string)) { result = Convert.ToString(value, CultureInfo.CurrentCulture); return true; }
                if (target.IsEnum && value is IConvertible) { result = Enum.ToObject(target, value); return true; }
                var op = Implicit(target, value.GetType());
                if (op != null) { result = op.Invoke(null, new[] { value }); return true; }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                { result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture); return true; }
                if (value is double d && Implicit(target, typeof(double)) is MethodInfo dop) { result = dop.Invoke(null, new object[] { d }); return true; }
                if (value is IConvertible && Implicit(target, typeof(double)) is MethodInfo dop2)
                { result = dop2.Invoke(null, new object[] { Convert.ToDouble(value, CultureInfo.InvariantCulture) }); return true; }
            }
            catch (Exception) { }
            result = value;
            return false;
        }

        static MethodInfo Implicit(Type target, Type from) =>
            target.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && target.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

        static double Number(string s) => double.Parse(s.Trim(), CultureInfo.InvariantCulture);

        /// <summary>Converts a XAML literal to the given type; throws when the literal does not fit it.</summary>
        public static object FromString(string s, Type type)
        {
            var under = Nullable.GetUnderlyingType(type);
            if (under != null) return string.IsNullOrWhiteSpace(s) || s == "null" ? null : FromString(s, under);
            if (type == typeof(string) || type == typeof(object)) return s;
            s = s.Trim();
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type == typeof(bool)) return bool.Parse(s);
            if (type == typeof(double))
            {
                // This stub always resolves a named size as for a Label, whatever element the
                // literal is for, whereas Xamarin.Forms' font size conversion uses the target
                // element's type.
                if (s.Length > 0 && char.IsLetter(s[0]) && Enum.TryParse<NamedSize>(s, true, out var named)) return Device.GetNamedSize(named, typeof(Label));
                return Number(s);
            }
            if (type == typeof(Color))
            {
                if (s.StartsWith("#")) return Color.FromHex(s);
                var f = typeof(Color).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (f == null) throw new FormatException($"Cannot convert \"{s}\" into Color");
                return f.GetValue(null);
            }
            if (type == typeof(Thickness))
            {
                if (!s.Contains(',') && s.Contains(' '))
                {   // CSS order: top right bottom left
                    var c = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
                    return c.Length == 2 ? new Thickness(c[1], c[0]) : c.Length == 3 ? new Thickness(c[1], c[0], c[1], c[2])
                        : c.Length == 4 ? new Thickness(c[3], c[0], c[1], c[2]) : throw new FormatException($"Cannot convert \"{s}\" into Thickness");
                }
                var n = s.Split(',').Select(Number).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : n.Length == 4 ? new Thickness(n[0], n[1], n[2], n[3])
                    : throw new FormatException($"Cannot convert \"{s}\" into Thickness");
            }
            if (type == typeof(LayoutOptions) || type == typeof(Keyboard) || type == typeof(Easing))
            {
                var m = (MemberInfo)type.GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)
                        ?? type.GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (m == null) throw new FormatException($"Cannot convert \"{s}\" into {type.Name}");
                return m is FieldInfo fi ? fi.GetValue(null) : ((PropertyInfo)m).GetValue(null);
            }
            if (type == typeof(GridLength)) return GridLength.Parse(s);
            if (type == typeof(RowDefinitionCollection))
            { var c = new RowDefinitionCollection(); foreach (var p in s.Split(',')) c.Add(new RowDefinition { Height = GridLength.Parse(p) }); return c; }
            if (type == typeof(ColumnDefinitionCollection))
            { var c = new ColumnDefinitionCollection(); foreach (var p in s.Split(',')) c.Add(new ColumnDefinition { Width = GridLength.Parse(p) }); return c; }
            if (typeof(ImageSource).IsAssignableFrom(type) || type == typeof(Brush))
                return type == typeof(Brush) ? (object)new SolidColorBrush((Color)FromString(s, typeof(Color))) : ImageSource.FromString(s);
            if (type == typeof(CornerRadius))
            {
                var n = s.Split(',').Select(Number).ToArray();
                // Any count other than four gives a uniform radius from the first value, so "1,2"
                // yields 1 on every corner, whereas Xamarin.Forms' corner radius conversion
                // accepts only one or four values and throws otherwise.
                return n.Length == 4 ? new CornerRadius(n[0], n[1], n[2], n[3]) : new CornerRadius(n[0]);
            }
            if (type == typeof(System.Collections.Generic.IList<string>)) return s.Split(',').Select(x => x.Trim()).ToList();
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(ShellNavigationState)) return new ShellNavigationState(s);
            if (typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
            var op = Implicit(type, typeof(string));
            if (op != null) return op.Invoke(null, new object[] { s });
            throw new FormatException($"Cannot convert \"{s}\" into {type.FullName}");
        }
    }
}
