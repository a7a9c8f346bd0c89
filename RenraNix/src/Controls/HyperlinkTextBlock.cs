using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RenraNix.Controls;

public class HyperlinkTextBlock : TextBlock
{
    #region Dependency properties

    public static readonly DependencyProperty LinkableTextProperty =
        DependencyProperty.Register(nameof(LinkableText), typeof(string),
            typeof(HyperlinkTextBlock),
            new PropertyMetadata(null, OnLinkableTextChanged));

    /// <summary>
    /// Defaults to a percent sign; it may be several characters long, because it is escaped before
    /// it goes into the regex.
    /// </summary>
    public static readonly DependencyProperty DelimiterProperty =
        DependencyProperty.Register(nameof(Delimiter), typeof(string),
            typeof(HyperlinkTextBlock),
            new PropertyMetadata("%", OnDelimiterChanged));

    private static void OnLinkableTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // With a blank Delimiter, a text change leaves the existing inlines in place; a Delimiter
        // change always rebuilds.
        if (d is not HyperlinkTextBlock block || string.IsNullOrWhiteSpace(block.Delimiter)) return;
        block.RebuildInlines();
    }

    private static void OnDelimiterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not HyperlinkTextBlock block) return;
        block.RebuildInlines();
    }

    #endregion

    public string LinkableText
    {
        get => (string)GetValue(LinkableTextProperty);
        set => SetValue(LinkableTextProperty, value);
    }

    public string Delimiter
    {
        get => (string)GetValue(DelimiterProperty);
        set => SetValue(DelimiterProperty, value);
    }

    private void RebuildInlines()
    {
        Inlines.Clear();

        var text = LinkableText;
        if (string.IsNullOrWhiteSpace(text)) return;

        var delimiter = Delimiter;
        var escapedDelimiter = Regex.Escape(delimiter);
        // The lazy .*? pairs each opening delimiter with the next one, and because all three
        // groups capture, Regex.Split keeps them in the result. Example: "Mail %x% now" with "%"
        // splits into "Mail ", "%", "x", "%", " now", and only "x" has a delimiter on both sides.
        var pattern = $@"({escapedDelimiter})(.*?)({escapedDelimiter})";
        var segments = Regex.Split(text, pattern);

        for (var index = 0; index < segments.Length; index++)
        {
            var raw = segments[index];

            // Skip the delimiters themselves (they're captured by the pattern)
            if (raw == delimiter) continue;
            // Whitespace-only pieces are dropped, so the spaces between two adjacent links vanish;
            // a lone delimiter with no partner is not split out and stays inside plain text.
            if (string.IsNullOrWhiteSpace(raw)) continue;

            // A segment is a link if it is surrounded by delimiters
            var isLink = index > 0 && index < segments.Length - 1
                                   && segments[index - 1] == delimiter
                                   && segments[index + 1] == delimiter;

            if (isLink)
            {
                AddHyperlinkInline(raw);
            }
            else
            {
                Inlines.Add(new Run(raw));
            }
        }
    }

    private void AddHyperlinkInline(string link)
    {
        // The style is looked up by key in application resources; a missing key or a value that is
        // not a Style leaves it null.
        var hyperlink = new Hyperlink(new Run(link))
        {
            Style = Application.Current.Resources["HyperlinkDefault"] as Style
        };

        hyperlink.Click += Hyperlink_Click;
        Inlines.Add(hyperlink);
    }

    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Hyperlink { Inlines.FirstInline: Run run }
            || string.IsNullOrWhiteSpace(run.Text))
        {
            return;
        }

        var target = run.Text.Trim();

        try
        {
            if (target.Contains('@') && !target.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                target = "mailto:" + target;
            }
            else if (!target.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                     && !target.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                     && !target.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                target = "https://" + target;
            }

            // UseShellExecute hands the target to the system's default handler; any exception from
            // the launch is swallowed by the catch below.
            Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
        }
        catch
        {
            // Ignored — the URL or mail client could not be launched
        }
    }

    private void Textblock_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (sender is not TextBlock block) return;

        // Passes the block's whole Text to the shell unchanged, without the prefixing that
        // Hyperlink_Click applies.
        Process.Start(new ProcessStartInfo(block.Text) { UseShellExecute = true });
    }
}
