/*
 * Spinner-style input whose inner NumericTextBox shows either the numeric Value or the time part
 * of DateValue, as chosen by Mode. Up/Down key releases and the increase/decrease mouse handlers
 * step the value; they hand off to IncreaseCommand or DecreaseCommand when those can execute, and
 * otherwise Number/Decimal change Value by 1 while Minute/Hour shift DateValue. Typed text is
 * committed only when the inner box loses focus: it is parsed for the current mode and either
 * stored in Value/DateValue or replaced with the current display. Changes to Value, DateValue,
 * Mode, FormatDateMethod and UpdateDisplayTrigger all rewrite the text, and MaxLength sets the
 * private upper bound MaxValue.
 */
using RenraNix.AutomationPeers;
using RenraNix.Behaviors;
using RenraNix.Controls.Base;
using RenraNix.ViewModels.Base;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Extensions;
using Garlelio.Shared.Helpers;
using Microsoft.Xaml.Behaviors;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenraNix.Controls
{
    public partial class NumberBox : Border, INumberBoxControl
    {
        /// <summary>
        /// Defaults to Minute, so a fresh control shows a time. Changing it re-renders the current
        /// value in the new mode's format.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(InputType), typeof(NumberBox), new PropertyMetadata(InputType.Minute, OnModeChanged));

        /// <summary>
        /// Two-way by default with a default of 0.0. Its change callback writes the text directly
        /// and formats it only in Decimal mode.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double?), typeof(NumberBox), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        /// <summary>
        /// Defaults to 1.0. Stepping down stops at this bound, and in Number mode a smaller typed
        /// value is rejected on focus loss.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double?), typeof(NumberBox), new PropertyMetadata(1.0));

        public static readonly DependencyProperty LostFocusCommandProperty =
            DependencyProperty.Register("LostFocusCommand", typeof(ICommand), typeof(NumberBox));

        public static readonly DependencyProperty IncreaseCommandProperty =
            DependencyProperty.Register("IncreaseCommand", typeof(ICommand), typeof(NumberBox));

        public static readonly DependencyProperty DecreaseCommandProperty =
            DependencyProperty.Register("DecreaseCommand", typeof(ICommand), typeof(NumberBox));

        /// <summary>
        /// Toggling this adds or removes a SelectAllTextBehavior on the inner text box.
        /// </summary>
        public static readonly DependencyProperty SelectAllTextOnFocusProperty =
            DependencyProperty.Register("SelectAllTextOnFocus", typeof(bool), typeof(NumberBox), new PropertyMetadata(OnSelectAllTextOnFocusChanged));

        public static readonly DependencyProperty DateValueProperty =
            DependencyProperty.Register("DateValue", typeof(DateTime), typeof(NumberBox), new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDateValueChanged));

        public static readonly DependencyProperty NumericTextBoxStyleProperty =
            DependencyProperty.Register("NumericTextBoxStyle", typeof(Style), typeof(NumberBox));

        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.Register("Placeholder", typeof(string), typeof(NumberBox));

        /// <summary>
        /// Passed to NumberFormatUtil.FormatNumber whenever a Decimal value is displayed.
        /// </summary>
        public static readonly DependencyProperty DecimalPlacesProperty =
            DependencyProperty.Register("DecimalPlaces", typeof(int?), typeof(NumberBox), new PropertyMetadata(2));

        /// <summary>
        /// When set, it replaces the TimeZoneUtil.TimeFormat formatting of DateValue for every time
        /// mode.
        /// </summary>
        public static readonly DependencyProperty FormatDateMethodProperty =
            DependencyProperty.Register("FormatDateMethod", typeof(Func<DateTime, string>), typeof(NumberBox));

        /// <summary>
        /// Zero or less means no upper bound; a positive count of digits becomes MaxValue in
        /// OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(NumberBox), new PropertyMetadata(0));

        /// <summary>
        /// Any flip of this flag, either way, re-runs UpdateDisplay. Being two-way lets a bound
        /// source toggle it to force a refresh.
        /// </summary>
        public static readonly DependencyProperty UpdateDisplayTriggerProperty =
            DependencyProperty.Register("UpdateDisplayTrigger", typeof(bool), typeof(NumberBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Upper bound derived from MaxLength, or null for no limit. It is checked only when
        /// stepping Number/Decimal values and when committing typed Number text.
        /// </summary>
        private double? MaxValue;
        /// <summary>
        /// Matches a string made only of digits, with no sign or separator. It is applied to each
        /// text composition in Number mode.
        /// </summary>
        private readonly Regex _regex = new Regex(@"^\d+$");

        public NumberBox()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because NumericTextBox exists only after that. With
            // the defaults, it shows today's date at midnight in time format.
            UpdateDisplay();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new GenericAutomationPeer(this);
        }

        public DateTime DateValue
        {
            get { return (DateTime)GetValue(DateValueProperty); }
            set { SetValue(DateValueProperty, value); }
        }

        public InputType Mode
        {
            get { return (InputType)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public double? MinValue
        {
            get { return (double?)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public ICommand LostFocusCommand
        {
            get { return (ICommand)GetValue(LostFocusCommandProperty); }
            set { SetValue(LostFocusCommandProperty, value); }
        }

        public ICommand IncreaseCommand
        {
            get { return (ICommand)GetValue(IncreaseCommandProperty); }
            set { SetValue(IncreaseCommandProperty, value); }
        }

        public ICommand DecreaseCommand
        {
            get { return (ICommand)GetValue(DecreaseCommandProperty); }
            set { SetValue(DecreaseCommandProperty, value); }
        }

        public bool SelectAllTextOnFocus
        {
            get { return (bool)GetValue(SelectAllTextOnFocusProperty); }
            set { SetValue(SelectAllTextOnFocusProperty, value); }
        }

        /// <summary>
        /// Plain property that passes through to the inner box, so setting it leaves Value and
        /// DateValue untouched.
        /// </summary>
        public string Text
        {
            get { return NumericTextBox.Text; }
            set { NumericTextBox.Text = value; }
        }

        public Style NumericTextBoxStyle
        {
            get { return (Style)GetValue(NumericTextBoxStyleProperty); }
            set { SetValue(NumericTextBoxStyleProperty, value); }
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public int? DecimalPlaces
        {
            get { return (int?)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        public Func<DateTime, string> FormatDateMethod
        {
            get { return (Func<DateTime, string>)GetValue(FormatDateMethodProperty); }
            set { SetValue(FormatDateMethodProperty, value); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public bool UpdateDisplayTrigger
        {
            get { return (bool)GetValue(UpdateDisplayTriggerProperty); }
            set { SetValue(UpdateDisplayTriggerProperty, value); }
        }

        /// <summary>
        /// Handles the properties that were registered without their own change callbacks, matching
        /// on the property name.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            switch (e.Property.Name)
            {
                case "NumericTextBoxStyle":
                    NumericTextBox.Style = NumericTextBoxStyle;
                    break;

                case "FormatDateMethod":
                    UpdateDisplay();
                    break;

                case "MaxLength":
                    if (MaxLength <= 0)
                        MaxValue = null;
                    else
                    {
                        var builder = new System.Text.StringBuilder();
                        for (var i = 0; i < MaxLength; i++)
                            builder.Append('9');
                        // Builds the largest number with MaxLength digits, e.g. MaxLength 3 gives
                        // "999" and MaxValue 999.
                        MaxValue = double.Parse(builder.ToString());
                    }
                    break;

                case "UpdateDisplayTrigger":
                    UpdateDisplay();
                    break;
            }
        }

        private bool IsTextAllowed(string text)
        {
            // Only Number mode filters input; the other modes accept any character and rely on
            // parsing when focus is lost.
            return Mode != InputType.Number || _regex.IsMatch(text);
        }

        private void IncreaseValue()
        {
            // A command that can execute takes over completely and receives the control itself. In
            // that case no default stepping happens and UpdateDisplay is not called here.
            if (IncreaseCommand != null && IncreaseCommand.CanExecute(this))
                IncreaseCommand.Execute(this);
            else
            {
                switch (Mode)
                {
                    case InputType.Number:
                    case InputType.Decimal:
                        // A null Value becomes 0 rather than being incremented. Otherwise it steps
                        // only while below MaxValue, so with MaxLength 2 a Value of 99 stays 99.
                        if (Value == null)
                            Value = 0;
                        else if (MaxValue == null || (Value < MaxValue))
                            Value += 1;
                        break;

                    case InputType.Minute:
                        // Only Minute and Hour move DateValue. Any other mode, Duration included,
                        // matches no case, so only the display refresh below runs.
                        DateValue = DateValue.AddMinutes(1);
                        break;

                    case InputType.Hour:
                        DateValue = DateValue.AddHours(1);
                        break;
                }
                UpdateDisplay();
            }
        }

        private void DecreaseValue()
        {
            if (DecreaseCommand != null && DecreaseCommand.CanExecute(this))
                DecreaseCommand.Execute(this);
            else
            {
                switch (Mode)
                {
                    case InputType.Number:
                    case InputType.Decimal:
                        // Mirror of IncreaseValue. With the default MinValue of 1, a Value of 1
                        // stays 1 instead of dropping to 0.
                        if (Value == null)
                            Value = 0;
                        else if (MinValue == null || (Value > MinValue))
                            Value -= 1;
                        break;

                    case InputType.Minute:
                        DateValue = DateValue.AddMinutes(-1);
                        break;

                    case InputType.Hour:
                        DateValue = DateValue.AddHours(-1);
                        break;
                }
                UpdateDisplay();
            }
        }

        /// <summary>
        /// Number shows plain ToString and Decimal goes through NumberFormatUtil with the app-wide
        /// NumberFormat and DecimalPlaces. Every other mode shows DateValue.
        /// </summary>
        public void UpdateDisplay()
        {
            Text = Mode switch
            {
                InputType.Number => Value?.ToString(),
                InputType.Decimal => NumberFormatUtil.FormatNumber(Value?.ToString(), ViewModelBase.NumberFormat, DecimalPlaces),
                _ => GetCurrentDateAsString()
            };
        }

        private string GetCurrentDateAsString()
        {
            // Without a custom formatter, DateValue is formatted with TimeZoneUtil.TimeFormat
            // under AppCulture.CurrentCulture.
            return FormatDateMethod == null ? DateValue.ToString(TimeZoneUtil.TimeFormat, AppCulture.CurrentCulture) : FormatDateMethod(DateValue);
        }

        private void IncreaseValue_MouseUp(object sender, MouseButtonEventArgs e)
        {
            IncreaseValue();
        }

        private void DecreaseValue_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DecreaseValue();
        }

        private void NumericTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed characters before they reach the text box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void NumericTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Reacting on KeyUp steps once per key release rather than on each auto-repeated key
            // press.
            switch (e.Key)
            {
                case Key.Up:
                    IncreaseValue();
                    break;

                case Key.Down:
                    DecreaseValue();
                    break;
            }
        }

        private static void OnValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var box = (NumberBox)dependencyObject;
            // Uses the new value from the event rather than reading the property. Decimal mode
            // gets the same formatting as UpdateDisplay, and every other mode gets plain ToString.
            box.Text = box.Mode == InputType.Decimal ? NumberFormatUtil.FormatNumber(e.NewValue?.ToString(), ViewModelBase.NumberFormat, box.DecimalPlaces) : e.NewValue?.ToString();
        }

        private static void OnSelectAllTextOnFocusChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var box = (NumberBox)dependencyObject;
            // Ignores anything that is not a bool, e.g. a cleared value.
            if (e.NewValue is not bool newValue) return;
            if (newValue)
                Interaction.GetBehaviors(box.NumericTextBox).Add(new SelectAllTextBehavior());
            else
            {
                // Removes only the first SelectAllTextBehavior found, so a behaviour added more
                // than once leaves copies behind.
                var index = Interaction.GetBehaviors(box.NumericTextBox).GetFirstIndexOf(x => x is SelectAllTextBehavior);
                if (index >= 0)
                    Interaction.GetBehaviors(box.NumericTextBox).RemoveAt(index);
            }
        }

        private static void OnModeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var box = (NumberBox)dependencyObject;
            box.UpdateDisplay();
        }

        private static void OnDateValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var box = (NumberBox)dependencyObject;
            box.UpdateDisplay();
        }

        private void NumericTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // A command that can execute replaces all of the parsing below, and Text is left as
            // typed.
            if (LostFocusCommand != null && LostFocusCommand.CanExecute(this))
                LostFocusCommand.Execute(this);
            else
            {
                switch (Mode)
                {
                    case InputType.Number:
                        {
                            // Only whole numbers parse. Out-of-range or unparsable text is
                            // reverted to the current Value; e.g. with MinValue 1 and MaxLength 2,
                            // typing "150" exceeds 99 and restores the old text.
                            var parsed = int.TryParse(Text, out var value);
                            if (parsed)
                            {
                                if ((MinValue != null) && (value < MinValue))
                                {
                                    Text = Value.ToString();
                                    return;
                                }
                                if ((MaxValue != null) && (value > MaxValue))
                                {
                                    Text = Value.ToString();
                                    return;
                                }
                                Value = value;
                            }
                            else
                            {
                                Text = Value.ToString();
                            }
                        }
                        break;

                    case InputType.Decimal:
                        {
                            // A null result means the text could not be read as a number in the
                            // app format, so the last Value is redisplayed.
                            var parsed = NumberFormatUtil.ToDouble(Text, ViewModelBase.NumberFormat);
                            if (parsed != null)
                                Value = parsed.Value;
                            else
                                Text = NumberFormatUtil.FormatNumber(Value?.ToString(), ViewModelBase.NumberFormat, DecimalPlaces);
                        }
                        break;

                    default:
                        {
                            // Duration text is parsed as a duration, and every other time mode as
                            // a start time.
                            var type = Mode == InputType.Duration ? TimePickerInput.DURATION : TimePickerInput.START_TIME;
                            var parsed = DateTimeUtil.TryParseTime(Text, type, ViewModelBase.DurationFormat, out var h, out var m, out var s);
                            if (!parsed)
                                Text = GetCurrentDateAsString();
                            else
                            {
                                var time = DateTimeUtil.ConvertStringToTimeSpan(h, m, s);
                                // Keeps the calendar date of DateValue and replaces only its time
                                // of day.
                                DateValue = DateValue.Date + time;
                                // Needed even after setting DateValue: if the parsed time equals
                                // the current one, no change callback fires and the typed text
                                // would otherwise stay unformatted.
                                Text = GetCurrentDateAsString();
                            }
                        }
                        break;
                }
            }
        }
    }
}
