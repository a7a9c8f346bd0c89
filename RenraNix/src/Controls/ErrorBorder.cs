/*
 * Keeps a Border's BorderBrush in step with an error flag. HasError chooses between ErrorBrush and
 * OriginalBrush, and a change to either brush is applied only while that brush is the one
 * selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RenraNix.Controls;

public class ErrorBorder : Border
{
    #region Dependency properties

    /// <summary>
    /// No default is given, so the flag starts false.
    /// </summary>
    public static readonly DependencyProperty HasErrorProperty =
        DependencyProperty.Register(nameof(HasError), typeof(bool), typeof(ErrorBorder));

    public static readonly DependencyProperty ErrorBrushProperty =
        DependencyProperty.Register(nameof(ErrorBrush), typeof(Brush), typeof(ErrorBorder));

    public static readonly DependencyProperty OriginalBrushProperty =
        DependencyProperty.Register(nameof(OriginalBrush), typeof(Brush), typeof(ErrorBorder));

    #endregion

    public bool HasError
    {
        get => (bool)GetValue(HasErrorProperty);
        set => SetValue(HasErrorProperty, value);
    }

    public Brush ErrorBrush
    {
        get => (Brush)GetValue(ErrorBrushProperty);
        set => SetValue(ErrorBrushProperty, value);
    }

    public Brush OriginalBrush
    {
        get => (Brush)GetValue(OriginalBrushProperty);
        set => SetValue(OriginalBrushProperty, value);
    }

    /// <summary>
    /// BorderBrush is left as it is until one of the three properties changes. For example, with
    /// HasError false a new ErrorBrush is ignored; setting HasError to true then applies it, and
    /// setting it back to false restores OriginalBrush.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.Property.Name == nameof(HasError))
        {
            BorderBrush = HasError ? ErrorBrush : OriginalBrush;
        }
        else if (e.Property.Name == nameof(OriginalBrush))
        {
            if (HasError) return;
            BorderBrush = OriginalBrush;
        }
        else if (e.Property.Name == nameof(ErrorBrush))
        {
            if (!HasError) return;
            BorderBrush = ErrorBrush;
        }
    }
}
