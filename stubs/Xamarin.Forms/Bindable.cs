// Stand-in for Xamarin.Forms BindableObject / BindableProperty: a property store with defaults,
// per-property default binding modes, propertyChanged callbacks, INotifyPropertyChanged, bindings,
// and BindingContext inheritance (carried on by Element).
using System;
using System.Collections.Generic;
using System.ComponentModel;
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

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        /// <summary>
        /// Fixed to false in this stub, and there is no CreateReadOnly or BindablePropertyKey here.
        /// In Xamarin.Forms this is true for a property made with CreateReadOnly, and SetValue on
        /// such a property is refused without the key.
        /// </summary>
        public bool IsReadOnly => false;
        internal BindingPropertyChangedDelegate Changed;
        internal BindingPropertyChangingDelegate Changing;
        internal ValidateValueDelegate Validate;
        internal CoerceValueDelegate Coerce;
        internal CreateDefaultValueDelegate Creator;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            if ((defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null) || (defaultValue != null && !returnType.IsInstanceOfType(defaultValue)))
                if (!Conversion.TryTo(defaultValue, returnType, out defaultValue))
                    throw new ArgumentException($"Default value did not match return type. Property: {returnType} {declaringType?.Name}.{propertyName}", nameof(defaultValue));
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                Validate = validateValue, Changed = propertyChanged, Changing = propertyChanging, Coerce = coerceValue, Creator = defaultValueCreator
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null) =>
            Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged);

        /// <summary>Compact form for the stand-in's own properties.</summary>
        internal static BindableProperty Of<TOwner, T>(string name, object def = null, BindingMode mode = BindingMode.OneWay,
            BindingPropertyChangedDelegate changed = null) => Create(name, typeof(T), typeof(TOwner), def, mode, null, changed);

        public override string ToString() => DeclaringType?.Name + "." + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        internal sealed class Slot
        {
            public object Value; public bool IsSet; public bool FromStyle; public BindingExpression Binding;
        }

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();
        internal bool contextSetLocally;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create("BindingContext", typeof(object),
            typeof(BindableObject), null, propertyChanged: (b, o, n) => b.BindingContextDidChange());

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot Get(BindableProperty p, bool create)
        {
            lock (slots)
            {
                if (!slots.TryGetValue(p, out var s) && create) slots[p] = s = new Slot();
                return s;
            }
        }

        public object GetValue(BindableProperty property)
        {
            var s = Get(property, false);
            if (s != null && s.IsSet) return s.Value;
            if (property.Creator != null)
            {
                s = Get(property, true);
                s.Value = property.Creator(this); s.IsSet = true;
                return s.Value;
            }
            return property.DefaultValue;
        }

        public bool IsSet(BindableProperty property) => Get(property, false)?.IsSet == true;

        public void SetValue(BindableProperty property, object value)
        {
            if (property == BindingContextProperty) contextSetLocally = true;
            var s = Get(property, false);
            var mode = s?.Binding?.Mode(property);
            if (s?.Binding != null && (mode == BindingMode.OneWay || mode == BindingMode.OneTime)) RemoveBinding(property);
            SetValueCore(property, value, fromBinding: false);
        }

        internal void SetValueFromStyle(BindableProperty property, object value)
        {
            var s = Get(property, false);
            if (s != null && s.IsSet && !s.FromStyle) return;
            SetValueCore(property, value, false);
            Get(property, true).FromStyle = true;
        }

        internal void SetValueCore(BindableProperty property, object value, bool fromBinding)
        {
            if (!Conversion.TryTo(value, property.ReturnType, out value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.Validate != null && !property.Validate(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.Coerce != null) value = property.Coerce(this, value);
            var s = Get(property, true);
            var old = s.IsSet ? s.Value : property.DefaultValue;
            s.FromStyle = false;
            bool same = (s.IsSet || fromBinding) && Equals(old, value); // as Xamarin.Forms, a binding that gives the default value raises nothing
            if (same) { s.IsSet = true; return; }
            property.Changing?.Invoke(this, old, value);
            OnPropertyChanging(property.PropertyName);
            s.Value = value; s.IsSet = true;
            if (!fromBinding) s.Binding?.PushToSource();
            OnPropertyChanged(property.PropertyName);
            property.Changed?.Invoke(this, old, value);
        }

        public void ClearValue(BindableProperty property)
        {
            var s = Get(property, false);
            if (s == null || !s.IsSet) return;
            var old = s.Value;
            s.IsSet = false; s.Value = null;
            // Only PropertyChanged and the propertyChanged callback are raised here. Unlike
            // Xamarin.Forms, clearing raises neither PropertyChanging nor the property's
            // propertyChanging callback before the value goes back to the default.
            if (!Equals(old, property.DefaultValue))
            {
                OnPropertyChanged(property.PropertyName);
                property.Changed?.Invoke(this, old, property.DefaultValue);
            }
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            RemoveBinding(targetProperty);
            var expr = new BindingExpression(this, targetProperty, binding);
            Get(targetProperty, true).Binding = expr;
            if (targetProperty == BindingContextProperty) contextSetLocally = true;
            expr.Apply(GetBindingSourceContext(targetProperty));
        }

        public void RemoveBinding(BindableProperty property)
        {
            var s = Get(property, false);
            if (s?.Binding == null) return;
            s.Binding.Detach(); s.Binding = null;
        }

        internal BindingBase GetBinding(BindableProperty property) => Get(property, false)?.Binding?.Binding;

        object GetBindingSourceContext(BindableProperty property) =>
            property == BindingContextProperty ? (this as Element)?.Parent?.BindingContext : BindingContext;

        internal void ReapplyBindings()
        {
            List<KeyValuePair<BindableProperty, Slot>> list;
            lock (slots) list = new List<KeyValuePair<BindableProperty, Slot>>(slots);
            foreach (var kv in list)
                if (kv.Value.Binding != null && kv.Key != BindingContextProperty) kv.Value.Binding.Apply(BindingContext);
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null || bindable.contextSetLocally) return;
            bindable.SetValueCore(BindingContextProperty, value, true);
        }

        void BindingContextDidChange()
        {
            ReapplyBindings();
            PropagateBindingContext();
            OnBindingContextChanged();
        }

        internal virtual void PropagateBindingContext() { }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) =>
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        protected void ApplyBindings() => ReapplyBindings();
        /// <summary>
        /// Empty in this stub, so every binding stays attached and keeps listening to its source.
        /// In Xamarin.Forms this unapplies each binding on the object.
        /// </summary>
        protected void UnapplyBindings() { }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null) =>
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
