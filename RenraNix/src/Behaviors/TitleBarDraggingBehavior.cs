using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace RenraNix.Behaviors
{
    /// <summary>
    /// Moves the window while the left mouse button is held down on the element it is attached to.
    /// </summary>
    public class TitleBarDraggingBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The window that is moved; nothing moves while it is null.
        /// </summary>
        public Window Window { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            base.OnDetaching();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the button is still pressed.
            if (Window is not null && e.LeftButton == MouseButtonState.Pressed)
            {
                Window.DragMove();
            }
        }
    }
}
