// Stand-in for Microsoft.Xaml.Behaviors.Behavior / Behavior<T> (not served here): a piece of
// behaviour attached to one element through Interaction.GetBehaviors.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public abstract class Behavior
{
    public DependencyObject AssociatedObject { get; private set; }

    public void Attach(DependencyObject dependencyObject)
    {
        AssociatedObject = dependencyObject;
        OnAttached();
    }

    public void Detach()
    {
        if (AssociatedObject == null)
        {
            return;
        }

        OnDetaching();
        AssociatedObject = null;
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }
}

/// <summary>
/// A behaviour for elements of type T.
/// </summary>
public abstract class Behavior<T> : Behavior where T : DependencyObject
{
    public new T AssociatedObject => (T)base.AssociatedObject;
}
