using System.Windows;
using Microsoft.Xaml.Behaviors;
using RenraNix.Extensions;

namespace RenraNix.Behaviors
{
    /// <summary>
    /// Takes the system caption and its buttons off the window; the window draws its own title bar.
    /// </summary>
    public class HideTitleBarBehavior : Behavior<Window>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.HideTitleBar();
        }
    }
}
