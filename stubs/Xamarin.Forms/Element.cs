// Stand-in for Xamarin.Forms Element, NavigableElement, VisualElement and View: the element tree
// (Parent, LogicalChildren, name scopes, BindingContext inheritance), visual properties that only
// store values, gestures, behaviors, triggers, styles, visual states and the animation extensions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        internal NameScope ParentScope;
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope));
        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
        public object FindByName(string name) => names.TryGetValue(name, out var o) ? o : ParentScope?.FindByName(name);
        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            names[name] = scopedElement;
        }
    }
}

namespace Xamarin.Forms
{
    public class Element : BindableObject
    {
        readonly List<Element> logicalChildren = new List<Element>();
        Element parent;

        public string AutomationId { get; set; }
        public string ClassId { get; set; }
        public string StyleId { get; set; }

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value) return;
                OnPropertyChanging(nameof(Parent));
                parent = value;
                if (value != null) SetInheritedBindingContext(this, value.BindingContext);
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        public IReadOnlyList<Element> LogicalChildren => logicalChildren.AsReadOnly();

        /// <summary>Every element below this one in the logical tree, depth first (as XF's internal Descendants).</summary>
        public IEnumerable<Element> Descendants()
        {
            foreach (var c in LogicalChildren.ToList())
            {
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }

        internal void AddLogical(Element child)
        {
            if (child == null) return;
            if (!logicalChildren.Contains(child)) logicalChildren.Add(child);
            child.Parent = this;
        }

        internal void RemoveLogical(Element child)
        {
            if (child == null) return;
            logicalChildren.Remove(child);
            if (child.Parent == this) child.Parent = null;
        }

        /// <summary>Objects that take this element's BindingContext besides the logical children.</summary>
        internal virtual IEnumerable<BindableObject> ContextChildren => Enumerable.Empty<BindableObject>();

        internal override void PropagateBindingContext()
        {
            foreach (var c in logicalChildren.ToList()) SetInheritedBindingContext(c, BindingContext);
            foreach (var c in ContextChildren.ToList()) SetInheritedBindingContext(c, BindingContext);
        }

        protected virtual void OnParentSet() { }
        /// <summary>
        /// Never called in this stub, because AddLogical and RemoveLogical skip OnChildAdded and
        /// OnChildRemoved. Xamarin.Forms calls them as logical children are added and removed, and
        /// also raises ChildAdded and ChildRemoved.
        /// </summary>
        protected virtual void OnChildAdded(Element child) { }
        protected virtual void OnChildRemoved(Element child) { }

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null) return scope.FindByName(name);
            }
            return null;
        }

        internal T FindAncestor<T>() where T : class
        {
            for (var e = Parent; e != null; e = e.Parent) if (e is T t) return t;
            return null;
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    public class NavigableElement : Element
    {
        INavigation navigation;
        public INavigation Navigation { get => navigation ??= new NavigationProxy(this); internal set => navigation = value; }
        /// <summary>
        /// A new Style's setters are applied over the earlier style's values without undoing them.
        /// Xamarin.Forms unapplies the old style first, so a property the new style leaves out goes
        /// back to its local or default value.
        /// </summary>
        public static readonly BindableProperty StyleProperty = BindableProperty.Of<NavigableElement, Style>("Style", null, BindingMode.OneWay,
            (b, o, n) => ((Style)n)?.ApplyTo(b));
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        /// <summary>
        /// Only stored: no style is looked up or applied for these class names, unlike
        /// Xamarin.Forms.
        /// </summary>
        public IList<string> StyleClass { get; set; } = new List<string>();
    }

    /// <summary>A collection whose items are attached to (and detached from) an owner as they come and go.</summary>
    public class OwnedCollection<T> : ObservableCollection<T>
    {
        readonly Action<T> added, removed;
        public OwnedCollection(Action<T> added, Action<T> removed) { this.added = added; this.removed = removed; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); added?.Invoke(item); }
        protected override void SetItem(int index, T item) { removed?.Invoke(this[index]); base.SetItem(index, item); added?.Invoke(item); }
        protected override void RemoveItem(int index) { var old = this[index]; base.RemoveItem(index); removed?.Invoke(old); }
        protected override void ClearItems() { var old = this.ToList(); base.ClearItems(); foreach (var o in old) removed?.Invoke(o); }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : NavigableElement, IResourcesProvider
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Of<VisualElement, bool>("IsVisible", true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Of<VisualElement, bool>("IsEnabled", true);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Of<VisualElement, bool>("InputTransparent");
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Of<VisualElement, Color>("BackgroundColor", Color.Default);
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Of<VisualElement, Brush>("Background");
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Of<VisualElement, double>("WidthRequest", -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Of<VisualElement, double>("HeightRequest", -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Of<VisualElement, double>("MinimumWidthRequest", -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Of<VisualElement, double>("MinimumHeightRequest", -1d);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Of<VisualElement, double>("Opacity", 1d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Of<VisualElement, double>("Scale", 1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Of<VisualElement, double>("Rotation");
        public static readonly BindableProperty RotationXProperty = BindableProperty.Of<VisualElement, double>("RotationX");
        public static readonly BindableProperty RotationYProperty = BindableProperty.Of<VisualElement, double>("RotationY");
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Of<VisualElement, double>("TranslationX");
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Of<VisualElement, double>("TranslationY");
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Of<VisualElement, bool>("IsFocused");
        public static readonly BindableProperty FlowDirectionProperty = BindableProperty.Of<VisualElement, FlowDirection>("FlowDirection");

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double RotationX { get => (double)GetValue(RotationXProperty); set => SetValue(RotationXProperty, value); }
        public double RotationY { get => (double)GetValue(RotationYProperty); set => SetValue(RotationYProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public FlowDirection FlowDirection { get => (FlowDirection)GetValue(FlowDirectionProperty); set => SetValue(FlowDirectionProperty, value); }

        /// <summary>No layout pass runs: Width/Height are the requested sizes (or -1).</summary>
        public double Width => WidthRequest;
        public double Height => HeightRequest;
        /// <summary>
        /// Always 0, since no layout runs here. In Xamarin.Forms, X and Y are the position that
        /// layout gives the element within its parent.
        /// </summary>
        public double X => 0;
        public double Y => 0;

        ResourceDictionary resources;
        public ResourceDictionary Resources { get => resources ??= new ResourceDictionary(); set => resources = value; }
        internal bool HasResources => resources != null;
        public bool IsResourcesCreated => resources != null;

        public IList<Behavior> Behaviors { get; }
        public IList<TriggerBase> Triggers { get; }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;

        public VisualElement()
        {
            Behaviors = new OwnedCollection<Behavior>(b => b.AttachTo(this), b => b.DetachFrom(this));
            Triggers = new OwnedCollection<TriggerBase>(t => t.AttachTo(this), t => t.DetachFrom(this));
        }

        /// <summary>
        /// Sets IsFocused itself and always returns true. In Xamarin.Forms the request goes to the
        /// platform, which sets IsFocused, and the result tells whether focus was taken.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused) return true;
            // one focused element per page, as on a phone
            var root = (Element)this; while (root.Parent != null && !(root is Page)) root = root.Parent;
            foreach (var other in root.Descendants().OfType<VisualElement>().Where(v => v != this && v.IsFocused)) other.Unfocus();
            SetValueCore(IsFocusedProperty, true, false);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            SetValueCore(IsFocusedProperty, false, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Width and Height mirror the requests here, so SizeChanged fires on every change of
            // either request. Xamarin.Forms raises it when layout changes the actual Width or
            // Height.
            if (propertyName == "WidthRequest" || propertyName == "HeightRequest") SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        internal override IEnumerable<BindableObject> ContextChildren => Triggers.Cast<BindableObject>();
    }

    public enum FlowDirection { MatchParent, LeftToRight, RightToLeft }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Of<View, Thickness>("Margin");
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Of<View, LayoutOptions>("HorizontalOptions", LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Of<View, LayoutOptions>("VerticalOptions", LayoutOptions.Fill);
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers { get; }

        public View()
        {
            GestureRecognizers = new OwnedCollection<IGestureRecognizer>(g => { if (g is Element e) { e.Parent = this; } },
                g => { if (g is Element e && e.Parent == this) e.Parent = null; });
        }

        internal override IEnumerable<BindableObject> ContextChildren => base.ContextChildren.Concat(GestureRecognizers.OfType<BindableObject>());
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Of<TapGestureRecognizer, System.Windows.Input.ICommand>("Command");
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Of<TapGestureRecognizer, object>("CommandParameter");
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Of<TapGestureRecognizer, int>("NumberOfTapsRequired", 1);
        public System.Windows.Input.ICommand Command { get => (System.Windows.Input.ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public event EventHandler Tapped;

        /// <summary>A tap on the view this recognizer is attached to: runs the command and the Tapped event.</summary>
        public void SendTapped(View sender)
        {
            var p = CommandParameter;
            if (Command != null && Command.CanExecute(p)) Command.Execute(p);
            Tapped?.Invoke(sender ?? Parent, new TappedEventArgs(p));
        }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public abstract class Behavior : BindableObject
    {
        public BindableObject AssociatedObject { get; private set; }
        internal void AttachTo(BindableObject b) { AssociatedObject = b; OnAttachedTo(b); }
        internal void DetachFrom(BindableObject b) { OnDetachingFrom(b); AssociatedObject = null; }
        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
        protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public string Class { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void ApplyTo(BindableObject target)
        {
            // Neither TargetType nor ApplyToDerivedTypes is checked here. Xamarin.Forms throws
            // InvalidOperationException when the style's TargetType does not fit the element.
            BasedOn?.ApplyTo(target);
            foreach (var s in Setters) target.SetValueFromStyle(s.Property, s.Value);
        }
    }

    /// <summary>Base of triggers: each trigger's state is evaluated against its element's BindingContext.</summary>
    public abstract class TriggerBase : BindableObject
    {
        protected TriggerBase(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        internal VisualElement Element;
        readonly Dictionary<BindableProperty, object> saved = new Dictionary<BindableProperty, object>();
        bool active;

        internal virtual void AttachTo(VisualElement e) { Element = e; SetInheritedBindingContext(this, e.BindingContext); }
        internal virtual void DetachFrom(VisualElement e) { SetActive(false); Element = null; }

        internal void SetActive(bool on)
        {
            if (Element == null || on == active) return;
            active = on;
            foreach (var s in Setters)
            {
                // set as a local value would be: a TwoWay binding hands it on to its source; turning off gives the
                // saved value back only while the property still holds this setter's value
                if (on) { saved[s.Property] = Element.GetValue(s.Property); Element.SetValueCore(s.Property, s.Value, false); }
                else if (saved.TryGetValue(s.Property, out var old) && Equals(Element.GetValue(s.Property), s.Value)) Element.SetValueCore(s.Property, old, false);
            }
        }
    }

    [ContentProperty("Setters")]
    public sealed class DataTrigger : TriggerBase
    {
        static readonly BindableProperty ObservedProperty = BindableProperty.Create("Observed", typeof(object), typeof(DataTrigger), null,
            propertyChanged: (b, o, n) => ((DataTrigger)b).Evaluate());
        public DataTrigger(Type targetType) : base(targetType) { }
        BindingBase binding;
        public BindingBase Binding { get => binding; set { binding = value; if (value != null) SetBinding(ObservedProperty, value); } }
        public object Value { get; set; }

        internal override void AttachTo(VisualElement e) { base.AttachTo(e); Evaluate(); }

        void Evaluate()
        {
            var v = GetValue(ObservedProperty);
            SetActive(Equals(v, Value) || (v != null && Value != null && string.Equals(v.ToString(), Value.ToString(), StringComparison.OrdinalIgnoreCase)));
        }
    }

    public sealed class VisualStateManager
    {
        public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.Create("VisualStateGroups", typeof(IList<VisualStateGroup>),
            typeof(VisualElement), null, defaultValueCreator: b => new VisualStateGroupList());
        public static IList<VisualStateGroup> GetVisualStateGroups(VisualElement e) => (IList<VisualStateGroup>)e.GetValue(VisualStateGroupsProperty);
        public static void SetVisualStateGroups(VisualElement e, IList<VisualStateGroup> value) => e.SetValue(VisualStateGroupsProperty, value);

        public static bool GoToState(VisualElement e, string name)
        {
            var state = GetVisualStateGroups(e).SelectMany(g => g.States).FirstOrDefault(s => s.Name == name);
            if (state == null) return false;
            // Setters of the state the element was in before are not undone. A setter's TargetName
            // is ignored, so every value lands on this element. Xamarin.Forms unapplies the
            // group's current state first and sets named targets.
            foreach (var s in state.Setters) e.SetValueCore(s.Property, s.Value, true);
            return true;
        }

        public class CommonStates { public const string Normal = "Normal", Disabled = "Disabled", Focused = "Focused"; }
    }

    public sealed class VisualStateGroupList : List<VisualStateGroup> { }

    [ContentProperty("States")]
    public sealed class VisualStateGroup
    {
        public string Name { get; set; }
        public IList<VisualState> States { get; } = new List<VisualState>();
    }

    [ContentProperty("Setters")]
    public sealed class VisualState
    {
        public string Name { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public Type TargetType { get; set; }
    }

    public enum AnimationEasing { Linear }

    public class Easing
    {
        readonly Func<double, double> f;
        public Easing(Func<double, double> f) { this.f = f; }
        public double Ease(double v) => f(v);
        /// <summary>
        /// Only Linear and CubicIn follow their curves here; every other easing returns its input
        /// unchanged. Xamarin.Forms gives each easing its own curve.
        /// </summary>
        public static readonly Easing Linear = new Easing(x => x), SinIn = new Easing(x => x), SinOut = new Easing(x => x), SinInOut = new Easing(x => x),
            CubicIn = new Easing(x => x * x * x), CubicOut = new Easing(x => x), CubicInOut = new Easing(x => x), BounceIn = new Easing(x => x),
            BounceOut = new Easing(x => x), SpringIn = new Easing(x => x), SpringOut = new Easing(x => x);
    }

    /// <summary>Animations have no frames to draw: each sets its end value at once.</summary>
    public static class ViewExtensions
    {
        static Task<bool> Done(Action set) { set(); return Task.FromResult(true); }
        public static Task<bool> ScaleTo(this VisualElement v, double scale, uint length = 250, Easing easing = null) => Done(() => v.Scale = scale);
        public static Task<bool> RotateTo(this VisualElement v, double rotation, uint length = 250, Easing easing = null) => Done(() => v.Rotation = rotation);
        public static Task<bool> RotateXTo(this VisualElement v, double rotation, uint length = 250, Easing easing = null) => Done(() => v.RotationX = rotation);
        public static Task<bool> RotateYTo(this VisualElement v, double rotation, uint length = 250, Easing easing = null) => Done(() => v.RotationY = rotation);
        public static Task<bool> FadeTo(this VisualElement v, double opacity, uint length = 250, Easing easing = null) => Done(() => v.Opacity = opacity);
        public static Task<bool> TranslateTo(this VisualElement v, double x, double y, uint length = 250, Easing easing = null) =>
            Done(() => { v.TranslationX = x; v.TranslationY = y; });
        /// <summary>
        /// Empty, since no animation ever runs here. Xamarin.Forms aborts the element's running
        /// animations.
        /// </summary>
        public static void CancelAnimations(VisualElement v) { }
    }
}
