// Stand-in for Xamarin.Forms bindings and commands: Binding (Path with dots and indexers, ".",
// Mode, Converter/ConverterParameter, Source, StringFormat), the expression that keeps a target
// property and its source in step through INotifyPropertyChanged, IValueConverter, Command/Command<T>.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }
        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    /// <summary>One live binding of a target property to its source path.</summary>
    internal sealed class BindingExpression
    {
        readonly BindableObject target; readonly BindableProperty property;
        public readonly Binding Binding;
        readonly List<(string name, string index)> parts = new List<(string, string)>();
        readonly List<(INotifyPropertyChanged npc, PropertyChangedEventHandler handler)> subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object source; bool updating;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            this.target = target; this.property = property;
            // Any BindingBase other than Binding throws NotSupportedException here. Xamarin.Forms
            // also accepts TemplateBinding and MultiBinding.
            Binding = binding as Binding ?? throw new NotSupportedException("Only Binding is supported: " + binding);
            foreach (var raw in (Binding.Path ?? ".").Trim().Split('.'))
            {
                var p = raw.Trim();
                if (p.Length == 0) continue;
                int b = p.IndexOf('[');
                if (b < 0) { parts.Add((p, null)); continue; }
                if (b > 0) parts.Add((p.Substring(0, b), null));
                foreach (var idx in p.Substring(b).Split(new[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries)) parts.Add((null, idx));
            }
        }

        public BindingMode Mode(BindableProperty p) => Binding.Mode == BindingMode.Default ? p.DefaultBindingMode : Binding.Mode;

        public void Apply(object context)
        {
            source = Binding.Source ?? context;
            var mode = Mode(property);
            if (mode == BindingMode.OneWayToSource) { Subscribe(); PushToSource(); return; }
            if (mode != BindingMode.OneTime) Subscribe();
            UpdateTarget();
        }

        public void Detach() { foreach (var (npc, h) in subscriptions) npc.PropertyChanged -= h; subscriptions.Clear(); }

        void Subscribe()
        {
            Detach();
            object current = source;
            for (int i = 0; i < parts.Count && current != null; i++)
            {
                var (name, index) = parts[i];
                if (current is INotifyPropertyChanged npc)
                {
                    PropertyChangedEventHandler h = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || (name == null && e.PropertyName.StartsWith("Item")))
                        { Subscribe(); if (Mode(property) != BindingMode.OneWayToSource) UpdateTarget(); }
                    };
                    npc.PropertyChanged += h; subscriptions.Add((npc, h));
                }
                if (!Step(current, name, index, out current)) break;
            }
        }

        static bool Step(object obj, string name, string index, out object value)
        {
            value = null;
            if (obj == null) return false;
            var t = obj.GetType();
            if (name != null)
            {
                var pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
                         ?? t.GetProperties().FirstOrDefault(p => p.Name == name);
                if (pi == null || pi.GetIndexParameters().Length > 0) return false;
                value = pi.GetValue(obj); return true;
            }
            if (obj is Array arr) { value = arr.GetValue(int.Parse(index)); return true; }
            foreach (var pi in t.GetProperties().Where(p => p.GetIndexParameters().Length == 1))
            {
                var pt = pi.GetIndexParameters()[0].ParameterType;
                object key;
                try { key = pt == typeof(string) ? index : System.Convert.ChangeType(index, pt, CultureInfo.InvariantCulture); } catch { continue; }
                try { value = pi.GetValue(obj, new[] { key }); return true; } catch (TargetInvocationException) { return false; }
            }
            return false;
        }

        bool Resolve(out object value)
        {
            value = source;
            foreach (var (name, index) in parts)
                if (!Step(value, name, index, out value)) return false;
            return true;
        }

        public void UpdateTarget()
        {
            if (updating) return;
            object value;
            if (!Resolve(out value)) value = Binding.FallbackValue ?? property.DefaultValue;
            else
            {
                if (Binding.Converter != null)
                    value = Binding.Converter.Convert(value, property.ReturnType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
                if (value == null && Binding.TargetNullValue != null) value = Binding.TargetNullValue;
                if (Binding.StringFormat != null && value != null) value = string.Format(Binding.StringFormat, value);
            }
            if (!Conversion.TryTo(value, property.ReturnType, out value)) return;
            updating = true;
            try { target.SetValueCore(property, value, fromBinding: true); }
            finally { updating = false; }
        }

        public void PushToSource()
        {
            var mode = Mode(property);
            if (updating || (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource) || parts.Count == 0) return;
            object owner = source;
            for (int i = 0; i < parts.Count - 1; i++)
                if (!Step(owner, parts[i].name, parts[i].index, out owner)) return;
            if (owner == null) return;
            var (name, index) = parts[parts.Count - 1];
            var value = target.GetValue(property);
            var t = owner.GetType();
            PropertyInfo pi = name != null ? t.GetProperty(name) : t.GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1);
            if (pi == null || !pi.CanWrite) return;
            if (Binding.Converter != null)
                value = Binding.Converter.ConvertBack(value, pi.PropertyType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (!Conversion.TryTo(value, pi.PropertyType, out value)) return;
            updating = true;
            try
            {
                if (name != null) pi.SetValue(owner, value);
                else pi.SetValue(owner, value, new[] { System.Convert.ChangeType(index, pi.GetIndexParameters()[0].ParameterType, CultureInfo.InvariantCulture) });
            }
            finally { updating = false; }
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute; readonly Func<object, bool> canExecute;
        public event EventHandler CanExecuteChanged;

        public Command(Action<object> execute) { this.execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        /// <summary>
        /// Here and in the next constructor, a null canExecute leaves the command always
        /// executable. Xamarin.Forms throws ArgumentNullException for a null canExecute in both.
        /// </summary>
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { this.canExecute = canExecute; }
        public Command(Action execute, Func<bool> canExecute) : this(execute) { if (canExecute != null) this.canExecute = o => canExecute(); }

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);
        public void Execute(object parameter) => execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        /// <summary>
        /// A null execute is not checked here and fails only when the command runs. Xamarin.Forms
        /// throws ArgumentNullException at construction, for a null canExecute as well.
        /// </summary>
        public Command(Action<T> execute) : base(o => execute(Cast(o))) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o))) { }
        /// <summary>
        /// A parameter that is not a T and does not convert to one makes this cast throw
        /// InvalidCastException. Xamarin.Forms checks the parameter type first: Execute then does
        /// nothing, and CanExecute gives false without calling canExecute.
        /// </summary>
        static T Cast(object o) => o == null ? default : (T)(Conversion.TryTo(o, typeof(T), out var v) ? v : o);
    }
}
