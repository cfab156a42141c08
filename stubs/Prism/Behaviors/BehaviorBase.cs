// Stand-in for Prism.Forms (Prism.Behaviors): a behavior that keeps the element it is attached to.
using Xamarin.Forms;

namespace Prism.Behaviors
{
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            AssociatedObject = null;
        }
    }
}
