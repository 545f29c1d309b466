using Xamarin.Forms;

namespace Lorveza.Com.THS.Behaviors
{
    /// <remarks>
    /// Extends the base behavior class to share the BindingContext of the associated object, for MVVM bindings.
    /// </remarks>
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {

        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;

            // Join the BindingContext of the BehaviorBase and its Associated Object
            if (bindable.BindingContext != null)
            {
                // Take the host's existing context now. Later changes arrive through the handler
                // subscribed below.
                this.BindingContext = bindable.BindingContext;
            }

            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            // Unsubscribe before AssociatedObject is cleared. Otherwise a later context change
            // would dereference null in OnBindingContextChanged.
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
        }

        private void OnBindingContextChanged(object sender, System.EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Valid only while attached. This always mirrors the host's current context, including
            // null.
            this.BindingContext = AssociatedObject.BindingContext;
        }

    }
}
