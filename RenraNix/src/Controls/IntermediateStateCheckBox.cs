/*
 * A check box that keeps its own three-valued State, separate from IsChecked, and cycles it on
 * mouse release only when ShouldHandleMouseEvent is true. CHECKED becomes UNCHECKED and UNCHECKED
 * becomes CHECKED. INTERMEDIATE becomes UNCHECKED when ClickOnIntermediateWillUncheck is set and
 * CHECKED otherwise. The constructor applies a style taken from the application resources.
 */
using Garlelio.Shared.Enums;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenraNix.Controls
{
    public class IntermediateStateCheckBox : CheckBox
    {
        public static readonly DependencyProperty ClickOnIntermediateWillUncheckProperty = DependencyProperty.Register(nameof(ClickOnIntermediateWillUncheck),
            typeof(bool),
            typeof(IntermediateStateCheckBox),
            new PropertyMetadata(true));

        public static readonly DependencyProperty ShouldHandleMouseEventProperty = DependencyProperty.Register(nameof(ShouldHandleMouseEvent),
          typeof(bool),
          typeof(IntermediateStateCheckBox),
          new PropertyMetadata(false));

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(nameof(State),
            typeof(CheckBoxState),
            typeof(IntermediateStateCheckBox),
            new PropertyMetadata(CheckBoxState.UNCHECKED));

        public bool ClickOnIntermediateWillUncheck
        {
            get { return (bool)GetValue(ClickOnIntermediateWillUncheckProperty); }
            set { SetValue(ClickOnIntermediateWillUncheckProperty, value); }
        }

        public bool ShouldHandleMouseEvent
        {
            get { return (bool)GetValue(ShouldHandleMouseEventProperty); }
            set { SetValue(ShouldHandleMouseEventProperty, value); }
        }

        public CheckBoxState State
        {
            get { return (CheckBoxState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public IntermediateStateCheckBox()
        {
            // The `as` cast leaves Style null if the resource is absent or isn't a Style.
            this.Style = Application.Current.Resources["IntermediateStateCheckBoxStyle"] as Style;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (!ShouldHandleMouseEvent) // since user control base script is for all checkboxes we can't store mouse up with handled bool = true;
                return;

            // Base handling runs before State changes, and only when ShouldHandleMouseEvent passed
            // the check above.
            base.OnMouseUp(e);

            if (State == CheckBoxState.CHECKED)
            {
                State = CheckBoxState.UNCHECKED;
                return;
            }
            else if (State == CheckBoxState.UNCHECKED) // from OFF state change to ON
            {
                State = CheckBoxState.CHECKED;
                return;
            }
            else if (State == CheckBoxState.INTERMEDIATE && ClickOnIntermediateWillUncheck) // intermediate = on && clickonintermedaiewilluncheck => OFF
            {
                State = CheckBoxState.UNCHECKED;
                return;
            }

            // Reached for INTERMEDIATE when ClickOnIntermediateWillUncheck is false, and for any
            // other CheckBoxState value.
            State = CheckBoxState.CHECKED;
            return;
        }
    }
}
