/*
 * Behavior base that remembers the view it is attached to and keeps its own BindingContext equal
 * to that view's. Bindings set on the behavior therefore resolve against the same view model as
 * the view.
 */
using System;
using Xamarin.Forms;

namespace SmartCheck.Behaviors
{
    /* Behavior que toma el BindingContext del control al que se asocia */
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            // Unhooking the handler stops later context changes from reaching a detached behavior
            // and lets the view be released.
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
