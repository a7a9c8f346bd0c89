// Stand-in for Microsoft.Xaml.Behaviors.Interaction and BehaviorCollection (not served here):
// each element keeps its own list of behaviours, which are attached when added and detached when
// removed.
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public static class Interaction
{
    private static readonly DependencyProperty BehaviorsProperty =
        DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

    /// <summary>
    /// Returns the element's behaviours, made on first use.
    /// </summary>
    public static BehaviorCollection GetBehaviors(DependencyObject obj)
    {
        if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
        {
            behaviors = new BehaviorCollection(obj);
            obj.SetValue(BehaviorsProperty, behaviors);
        }

        return behaviors;
    }
}

public class BehaviorCollection : Collection<Behavior>
{
    private readonly DependencyObject _owner;

    internal BehaviorCollection(DependencyObject owner)
    {
        _owner = owner;
    }

    protected override void InsertItem(int index, Behavior item)
    {
        item.Attach(_owner);
        base.InsertItem(index, item);
    }

    protected override void SetItem(int index, Behavior item)
    {
        this[index].Detach();
        item.Attach(_owner);
        base.SetItem(index, item);
    }

    protected override void RemoveItem(int index)
    {
        this[index].Detach();
        base.RemoveItem(index);
    }

    protected override void ClearItems()
    {
        foreach (var behavior in this)
        {
            behavior.Detach();
        }

        base.ClearItems();
    }
}
