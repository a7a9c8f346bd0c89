/*
 * Walks WPF element trees to find descendants and ancestors by type or name, and adds small
 * helpers for rich text, bindings, sizes and clearing values. Child searches go depth-first
 * through VisualTreeHelper. For a ScrollViewer or Popup the type and name lookups follow Content
 * or Child instead, which reaches a Popup's contents even though they are not among its visual
 * children. FindParentOfType climbs the visual tree. HasParentWithName climbs logical parents and
 * falls back to templated parents. The rich text helpers work with CustomRichTextBox's
 * SettingTextInProgress flag and MaxLength.
 */
using Garlelio.Shared.Helpers;
using RenraNix.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace RenraNix.Extensions;

public static class DependencyObjectExtensions
{
    /// <summary>
    /// Returns the first match in depth-first pre-order, so a match nested under an early child
    /// wins over a later direct child. The root itself is never returned.
    /// </summary>
    public static T? GetChildOfType<T>(this DependencyObject? rootObject) where T : DependencyObject
    {
        if (rootObject is null) return null;

        switch (rootObject)
        {
            // Only the Content is searched here, not the template parts around it such as the
            // scroll bars.
            case ScrollViewer scrollViewer:
                return scrollViewer.Content is T ? (T)scrollViewer.Content : (scrollViewer.Content as DependencyObject)?.GetChildOfType<T>();
            case Popup popup:
                return popup.Child is T ? popup.Child as T : popup.Child?.GetChildOfType<T>();
        }

        var count = VisualTreeHelper.GetChildrenCount(rootObject);
        for (var i = 0; i < count; ++i)
        {
            var child = VisualTreeHelper.GetChild(rootObject, i);
            if (child is T e)
            {
                return e;
            }

            // Recurses into this child before moving on to its siblings.
            var visualChild = child as T ?? child.GetChildOfType<T>();
            if (visualChild is not null)
            {
                return visualChild;
            }
        }

        return null;
    }

    /// <summary>
    /// Yields every match in depth-first pre-order, including matches nested inside other matches.
    /// There is no ScrollViewer or Popup case, so only visual children are walked. Being an
    /// iterator, nothing runs, not even the null check, until the result is enumerated.
    /// </summary>
    public static IEnumerable<T> GetChildrenOfType<T>(this DependencyObject depObj) where T : DependencyObject
    {
        if (depObj is null) yield break;

        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
            if (child is T item)
            {
                yield return item;
            }

            foreach (var childOfChild in child.GetChildrenOfType<T>())
            {
                yield return childOfChild;
            }
        }
    }

    /// <summary>
    /// Returns the Name of a FrameworkElement or FrameworkContentElement. Null or any other type
    /// gives an empty string.
    /// </summary>
    public static string GetName(this DependencyObject? dependencyObject)
    {
        if (dependencyObject is FrameworkElement frameworkElement)
        {
            return frameworkElement.Name;
        }
        else if (dependencyObject is FrameworkContentElement frameworkContentElement)
        {
            return frameworkContentElement.Name;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns the logical parent, not the visual one. Null or any other type gives null.
    /// </summary>
    public static DependencyObject? GetParent(this DependencyObject? dependencyObject)
    {
        if (dependencyObject is FrameworkElement frameworkElement)
        {
            return frameworkElement.Parent;
        }
        else if (dependencyObject is FrameworkContentElement frameworkContentElement)
        {
            return frameworkContentElement.Parent;
        }

        return null;
    }

    /// <summary>
    /// Returns the element whose template created this one, or null.
    /// </summary>
    public static DependencyObject? GetTemplatedParent(this DependencyObject? dependencyObject)
    {
        if (dependencyObject is FrameworkElement frameworkElement)
        {
            return frameworkElement.TemplatedParent;
        }
        else if (dependencyObject is FrameworkContentElement frameworkContentElement)
        {
            return frameworkContentElement.TemplatedParent;
        }

        return null;
    }

    /// <summary>
    /// Recurses up the visual tree and returns the nearest ancestor of type T, never the element
    /// itself. It returns null once the top of the tree is passed.
    /// </summary>
    public static T? FindParentOfType<T>(this DependencyObject? child) where T : DependencyObject
    {
        var parentObject = VisualTreeHelper.GetParent(child);
        if (parentObject is null) return null;

        if (parentObject is T requiredParent)
        {
            return requiredParent;
        }
        else
        {
            return parentObject.FindParentOfType<T>();
        }
    }

    /// <summary>
    /// Only ancestors are checked, starting with the parent of rootObject. The walk stops at the
    /// first one whose name equals parentName exactly, compared ordinally and case-sensitively.
    /// </summary>
    public static bool HasParentWithName(this DependencyObject? rootObject, string parentName, out DependencyObject? parent)
    {
        parent = null;

        var current = rootObject;
        while (current is not null)
        {
            var visualParent = current.GetParent();
            if (visualParent is not null && visualParent.GetName() == parentName)
            {
                parent = visualParent;
                return true;
            }

            // When there is no logical parent, the walk moves to the templated parent, so names
            // outside a control template can still be found. The loop ends when both are null.
            current = visualParent ?? current.GetTemplatedParent();
        }

        return false;
    }

    /// <summary>
    /// Depth-first search for the first descendant FrameworkElement with a matching Name.
    /// FrameworkContentElement names are not checked here, although GetName reads them.
    /// </summary>
    public static DependencyObject? GetChildByName(this DependencyObject? rootObject, string childName)
    {
        if (rootObject is null) return null;

        var count = VisualTreeHelper.GetChildrenCount(rootObject);

        switch (rootObject)
        {
            // As in GetChildOfType, a ScrollViewer contributes only its Content and a Popup only
            // its Child.
            case ScrollViewer scrollViewer:
                return ((scrollViewer.Content as FrameworkElement)?.Name) == childName ? scrollViewer.Content as FrameworkElement :
                    (scrollViewer.Content as DependencyObject)?.GetChildByName(childName);
            case Popup popup:
                return ((popup.Child as FrameworkElement)?.Name) == childName ? popup.Child as FrameworkElement :
                    popup.Child?.GetChildByName(childName);
        }

        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(rootObject, i);
            if ((child as FrameworkElement)?.Name == childName)
            {
                return child as FrameworkElement;
            }
            else
            {
                var result = child.GetChildByName(childName);
                if(result is not null) return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Measures the candidate, or the TextBlock's own Text when the candidate is null or empty,
    /// using the block's font, size and current DPI. No maximum width is set, so the width is that
    /// of the unwrapped text. The brush has no effect on the size.
    /// </summary>
    public static Size MeasureString(this TextBlock textBlock, string? candidate = null)
    {
        var formattedText = new FormattedText(
            string.IsNullOrEmpty(candidate) ? textBlock.Text : candidate,
            AppCulture.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
            textBlock.FontSize,
            Brushes.Black,
            new NumberSubstitution(),
            VisualTreeHelper.GetDpi(textBlock).PixelsPerDip
        );

        return new Size(formattedText.Width, formattedText.Height);
    }

    /// <summary>
    /// SettingTextInProgress is true only while the old blocks are cleared. It is false again by
    /// the time the new single paragraph holding the text is added.
    /// </summary>
    public static void SetText(this RichTextBox richTextBox, string text)
    {
        if (richTextBox is CustomRichTextBox customRichTextBox)
        {
            customRichTextBox.SettingTextInProgress = true;
        }

        richTextBox.Document.Blocks.Clear();
        if (richTextBox is CustomRichTextBox customRichTextBox2)
        {
            customRichTextBox2.SettingTextInProgress = false;
        }

        richTextBox.Document.Blocks.Add(new Paragraph(new Run(text)));
    }

    /// <summary>
    /// Returns the plain text of the whole document, which ends with the line break of the last
    /// paragraph.
    /// </summary>
    public static string GetText(this RichTextBox richTextBox)
    {
        return new TextRange(
            richTextBox.Document.ContentStart,
            richTextBox.Document.ContentEnd).Text;
    }

    /// <summary>
    /// True only when the text, with trailing CR and LF removed, is longer than MaxLength. With
    /// MaxLength 10, eleven characters give true and exactly ten give false. A null MaxLength or
    /// whitespace-only text always gives false.
    /// </summary>
    public static bool ReachedMaxChars(this CustomRichTextBox customRichTextBox)
    {
        if (customRichTextBox.MaxLength == null) return false;

        var currentText = customRichTextBox.GetText().TrimEnd(new[] { '\r', '\n' });

        if (string.IsNullOrWhiteSpace(currentText))
        {
            return false;
        }

        return currentText.Length > customRichTextBox.MaxLength;
    }

    /// <summary>
    /// The Source is fixed to the DataContext as it is at call time, so a later DataContext change
    /// does not move the binding.
    /// </summary>
    public static void SetBinding(this FrameworkElement frameworkElement, DependencyProperty dp, string binidngPath, BindingMode mode)
    {
        Binding binding = new()
        {
            Source = frameworkElement.DataContext,
            Path = new PropertyPath(binidngPath),
            Mode = mode,
        };

        frameworkElement.SetBinding(dp, binding);
    }

    
    /// <summary>
    /// ActualWidth is preferred once layout has given it a positive value. Otherwise the explicit
    /// Width is used unless it is NaN (Auto) or not positive, and 0 is the last resort.
    /// GetValidHeight follows the same order.
    /// </summary>
    public static double GetValidWidth(this FrameworkElement frameworkElement)
    {
        if (!double.IsNaN(frameworkElement.ActualWidth) && frameworkElement.ActualWidth > 0)
        {
            return frameworkElement.ActualWidth;
        }

        if (!double.IsNaN(frameworkElement.Width) && frameworkElement.Width > 0)
        {
            return frameworkElement.Width;
        }

        return 0;
    }

    public static double GetValidHeight(this FrameworkElement frameworkElement)
    {
        if (!double.IsNaN(frameworkElement.ActualHeight) && frameworkElement.ActualHeight > 0)
        {
            return frameworkElement.ActualHeight;
        }

        if (!double.IsNaN(frameworkElement.Height) && frameworkElement.Height > 0)
        {
            return frameworkElement.Height;
        }

        return 0;
    }

    /// <summary>
    /// ClearValue is tried first, with BindingOperations.ClearBinding as the fallback if it throws.
    /// A failure of the fallback is swallowed, so no exception leaves this method.
    /// </summary>
    public static void ClearValueSafe(this DependencyObject dependencyObject, DependencyProperty property)
    {
        try
        {
            dependencyObject.ClearValue(property);
        }
        catch
        {
            try
            {
                BindingOperations.ClearBinding(dependencyObject, property);
            }
            catch { }
        }
    }

    
}
