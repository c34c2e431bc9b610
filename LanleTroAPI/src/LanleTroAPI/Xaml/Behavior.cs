using System.Windows;

namespace ModPlus.Xaml.Behaviors
{
    /// <summary>
    /// Adds a behaviour to an object: <see cref="OnAttached"/> runs when it is attached, <see cref="OnDetaching"/> when
    /// it is taken away
    /// </summary>
    /// <typeparam name="T">Type of the object</typeparam>
    public abstract class Behavior<T> : DependencyObject
        where T : DependencyObject
    {
        /// <summary>
        /// The object the behaviour is attached to
        /// </summary>
        protected T AssociatedObject { get; private set; }

        /// <summary>
        /// Attach the behaviour to an object
        /// </summary>
        public void Attach(T associatedObject)
        {
            AssociatedObject = associatedObject;
            OnAttached();
        }

        /// <summary>
        /// Take the behaviour away from its object
        /// </summary>
        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        /// <summary>
        /// Called after the behaviour is attached
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the behaviour is taken away
        /// </summary>
        protected virtual void OnDetaching()
        {
        }
    }
}
