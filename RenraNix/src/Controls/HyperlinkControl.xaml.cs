/*
 * Shows Text, and on a left mouse button release it executes Command with UrlRedirectionTarget as
 * the argument.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenraNix.Controls;

public partial class HyperlinkControl : UserControl
{
    public HyperlinkControl()
    {
        InitializeComponent();
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public RedirectTarget UrlRedirectionTarget
    {
        get => (RedirectTarget)GetValue(UrlRedirectionTargetProperty);
        set => SetValue(UrlRedirectionTargetProperty, value);
    }

    /// <summary>
    /// The argument passed is UrlRedirectionTarget, not CommandParameter; this class stores
    /// CommandParameter but never reads it. With a null Command, the release does nothing.
    /// </summary>
    private void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        Command?.Execute(UrlRedirectionTarget);
    }

    public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.Register(nameof(CommandParameter), typeof(object),
            typeof(HyperlinkControl), new PropertyMetadata(null));

    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand),
            typeof(HyperlinkControl), new PropertyMetadata(null));

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string),
            typeof(HyperlinkControl), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Defaults to RedirectTarget.AccountSettings, so a control that sets only Command still passes
    /// that value on each release.
    /// </summary>
    public static readonly DependencyProperty UrlRedirectionTargetProperty =
        DependencyProperty.Register(nameof(UrlRedirectionTarget), typeof(RedirectTarget),
            typeof(HyperlinkControl), new PropertyMetadata(RedirectTarget.AccountSettings));
}
