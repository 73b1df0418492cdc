/*
 * Filters typed input and drives repeat-button spinners for the numeric fields of a device
 * settings view. Keystrokes are accepted only while the field's text plus the new characters still
 * parses as an int. Each spinner click handler finds the TextBox beside its button with
 * SearchSpinnerTextBox and picks an inclusive min/max; flow fields get theirs from
 * DecideFlowRangeValue, based on the button's DataContext. UpClick or DownClick then parses the
 * text, steps it by one, clamps it with CheckValueInRange and writes it back. The constants are
 * the only shared state, and ranges are applied only by the buttons, never while typing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using RemoteModel.Model;

namespace RemoteSW.Views
{
    /// <summary>
    /// DeviceFlow350Control.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DeviceFlow350Control : UserControl
    {
        #region 상수
        /// <summary>
        /// Inclusive bounds handed to UpClick/DownClick. Typing can still leave a field outside
        /// them, since the text-input filters check only that the text parses.
        /// </summary>
        const int MaxFlow       = 99;
        const int MinFlow       = 0;
        /// <summary>
        /// The low and high flow pairs apply only when the clicked button's DataContext is a
        /// PipeFlowRateMultisense; all other flow buttons use MinFlow..MaxFlow.
        /// </summary>
        const int MaxLowFlowMS  = 60;
        const int MinLowFlowMS  = 5;
        const int MaxHighFlowMS = 99;
        const int MinHighFlowMS = 5;
        const int MaxFaultDelay = 240;
        const int MinFaultDelay = 0;
        const int MaxSpeed      = 16;
        const int MinSpeed      = 1;
        const int MinMonth      = 1;
        const int MaxMonth      = 12;
        const int MinYear       = 0;
        const int MaxYear       = 99;
        #endregion
        public DeviceFlow350Control()
        {
            InitializeComponent();
        }

        /// <summary>
        /// SPEED
        /// </summary>  
        private void AspiratorSpeed_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox textBox = (TextBox)sender;

                // Deleting the selection first makes the candidate text the remaining text plus
                // the typed characters. The selection is removed even when the input is then
                // rejected.
                textBox.SelectedText = "";

                int i;
                // The new text is tested as if appended at the end, whatever the caret position.
                // "12"+"a" fails and is blocked, and so does a lone "-". "16"+"5" gives 165, which
                // parses and is allowed even though MaxSpeed is 16.
                if (int.TryParse(textBox.Text + e.Text, out i) == false)
                {
                    e.Handled = true;
                    return;
                }
            }

            // Reached when the sender is not a TextBox or when the combined text parsed.
            base.OnPreviewTextInput(e);
        }
        private void AspiratorSpeed_Click_Up(object sender, RoutedEventArgs e)
        {
            RepeatButton upButton = sender as RepeatButton;
            TextBox findTextBox = SearchSpinnerTextBox(upButton);

            if (findTextBox != null)
            {
                UpClick(findTextBox, MinSpeed, MaxSpeed);
            }
        }
        private void AspiratorSpeed_Click_Down(object sender, RoutedEventArgs e)
        {
            RepeatButton downButton = sender as RepeatButton;
            TextBox findTextBox = SearchSpinnerTextBox(downButton);

            if (findTextBox != null)
            {
                DownClick(findTextBox, MinSpeed, MaxSpeed);
            }
        }

        /// <summary>
        /// FAULT
        /// </summary>  
        private void FaultDelay_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox textBox = (TextBox)sender;

                textBox.SelectedText = "";

                int i;
                // Same parse-only check as the speed field, so "240"+"5" is accepted despite
                // MaxFaultDelay being 240. Text that overflows int fails TryParse and is blocked.
                if (int.TryParse(textBox.Text + e.Text, out i) == false)
                {
                    e.Handled = true;
                    return;
                }
            }

            base.OnPreviewTextInput(e);
        }
        private void FaultDelay_Click_Up(object sender, RoutedEventArgs e)
        {
            RepeatButton upButton = sender as RepeatButton;
            TextBox findTextBox = SearchSpinnerTextBox(upButton);

            if (findTextBox != null)
            {
                UpClick(findTextBox, MinFaultDelay, MaxFaultDelay);
            }
        }
        private void FaultDelay_Click_Down(object sender, RoutedEventArgs e)
        {
            RepeatButton downButton = sender as RepeatButton;
            TextBox findTextBox = SearchSpinnerTextBox(downButton);

            if (findTextBox != null)
            {
                DownClick(findTextBox, MinFaultDelay, MaxFaultDelay);
            }
        }

        /// <summary>
        /// TP 유량
        /// </summary>  
        private void Flow_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox textBox = (TextBox)sender;

                textBox.SelectedText = "";

                int i;
                // One handler serves both the low and the high flow boxes, and the range from
                // DecideFlowRangeValue is not consulted while typing.
                if (int.TryParse(textBox.Text + e.Text, out i) == false)
                {
                    e.Handled = true;
                    return;
                }
            }

            base.OnPreviewTextInput(e);
        }
        private void FlowLow_Click_Up(object sender, RoutedEventArgs e)
        {
            RepeatButton upButton = sender as RepeatButton;
            TextBox findTextBox = SearchSpinnerTextBox(upButton);

            int minFlow;
            int maxFlow;
            // The range is chosen from the button's DataContext before the TextBox null check.
            // Passing true selects the low pair for multisense contexts.
            DecideFlowRangeValue(upButton, out minFlow, out maxFlow, true);

            if (findTextBox != null)
            {
                UpClick(findTextBox, minFlow, maxFlow);
            }
        }
        private void FlowLow_Click_Down(object sender, RoutedEventArgs e)
        {
            RepeatButton downButton = sender as RepeatButton;
            TextBox findTextBox = SearchSpinnerTextBox(downButton);

            int minFlow;
            int maxFlow;

            DecideFlowRangeValue(downButton, out minFlow, out maxFlow, true);

            if (findTextBox != null)
            {
                DownClick(findTextBox, minFlow, maxFlow);
            }
        }

        private void FlowHigh_Click_Up(object sender, RoutedEventArgs e)
        {
            RepeatButton upButton = sender as RepeatButton;
            TextBox findTextBox = SearchSpinnerTextBox(upButton);

            int minFlow;
            int maxFlow;

            // Passing false selects the high pair, 5..99, for multisense contexts. Other contexts
            // get 0..99 either way.
            DecideFlowRangeValue(upButton, out minFlow, out maxFlow, false);

            if (findTextBox != null)
            {
                UpClick(findTextBox, minFlow, maxFlow);
            }
        }
        private void FlowHigh_Click_Down(object sender, RoutedEventArgs e)
        {
            RepeatButton downButton = sender as RepeatButton;
            TextBox findTextBox = SearchSpinnerTextBox(downButton);

            int minFlow;
            int maxFlow;

            DecideFlowRangeValue(downButton, out minFlow, out maxFlow, false);

            if (findTextBox != null)
            {
                DownClick(findTextBox, minFlow, maxFlow);
            }
        }

        private void DecideFlowRangeValue(RepeatButton sender, out int minFlow, out int maxFlow, bool isLow)
        {
            // Only the runtime type of the button's DataContext decides the range. For example, a
            // multisense low button steps within 5..60.
            if (sender.DataContext is PipeFlowRateMultisense)
            {
                if (isLow)
                {
                    minFlow = MinLowFlowMS;
                    maxFlow = MaxLowFlowMS;
                }
                else
                {
                    minFlow = MinHighFlowMS;
                    maxFlow = MaxHighFlowMS;
                }
            }
            else
            {
                minFlow = MinFlow;
                maxFlow = MaxFlow;
            }
        }

        #region 유틸함수
        /// <summary>
        /// Clamps to the inclusive range [min, max], for example 17 with 1..16 gives 16 and -1 with
        /// 1..12 gives 1.
        /// </summary>
        private int CheckValueInRange(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }

            return value;
        }
        // 버튼과 같은 Grid에 있는 textbox
        private TextBox SearchSpinnerTextBox(RepeatButton button, bool first=false)
        {
            TextBox findTextBox = null;
            // This assumes the button's direct parent is a Grid, or the cast throws. TextBoxes are
            // visited in the Grid's Children order.
            foreach(var child in ((Grid)button.Parent).Children)
            {
                if (child is TextBox)
                {
                    // With first true, the first TextBox in child order is returned. Otherwise the
                    // loop keeps overwriting, so the last one is returned.
                    if (first)
                    {
                        return (child as TextBox);
                    }
                    else
                    {
                        findTextBox = (child as TextBox);
                    }
                    
                }
            }

            return findTextBox;
        }

        // 위쪽 버튼 누를때
        private void UpClick(TextBox currentTextBox, int minValue, int maxValue)
        {
            int currentValue = maxValue;
            // When parsing fails, as with empty text, TryParse sets currentValue to 0 rather than
            // keeping maxValue. The step then starts from 0, so an empty speed field goes to 1.
            int.TryParse(currentTextBox.Text, out currentValue);

            // Pre-increment, then clamp. For example, speed "16" becomes 17 and is clamped back to
            // 16, while fault delay "5" becomes 6.
            int resultValue = CheckValueInRange(++currentValue, minValue, maxValue);

            currentTextBox.Text = resultValue.ToString();
        }
        // 아래쪽 버튼 누를때
        private void DownClick(TextBox currentTextBox, int minValue, int maxValue)
        {
            int currentValue = minValue;
            // The minValue initializer is likewise replaced by 0 when parsing fails. An empty
            // month field then becomes -1 after decrementing and is clamped to MinMonth, 1.
            int.TryParse(currentTextBox.Text, out currentValue);

            // A value already at the minimum stays there, for example year "0" gives -1 and then
            // 0.
            int resultValue = CheckValueInRange(--currentValue, minValue, maxValue);

            currentTextBox.Text = resultValue.ToString();
        }
        #endregion

        /// <summary>
        /// 필터 월
        /// </summary>  
        private void FilterMonth_Click_Up(object sender, RoutedEventArgs e)
        {
            RepeatButton upButton = sender as RepeatButton;
            TextBox findTextBox = SearchSpinnerTextBox(upButton);

            if (findTextBox != null)
            {
                // Months step within 1..12 using the last TextBox in the button's Grid.
                UpClick(findTextBox, MinMonth, MaxMonth);
            }
        }
        private void FilterMonth_Click_Down(object sender, RoutedEventArgs e)
        {
            RepeatButton downButton = sender as RepeatButton;
            TextBox findTextBox = SearchSpinnerTextBox(downButton);

            if (findTextBox != null)
            {
                DownClick(findTextBox, MinMonth, MaxMonth);
            }
        }

        /// <summary>
        /// 필터 연도
        /// </summary>
        private void FilterYear_Click_Up(object sender, RoutedEventArgs e)
        {
            RepeatButton upButton = sender as RepeatButton;
            // Passing true takes the first TextBox in the Grid, unlike the other spinners, which
            // take the last one. The year then steps within 0..99.
            TextBox findTextBox = SearchSpinnerTextBox(upButton, true);

            if (findTextBox != null)
            {
                UpClick(findTextBox, MinYear, MaxYear);
            }
        }
        private void FilterYear_Click_Down(object sender, RoutedEventArgs e)
        {
            RepeatButton downButton = sender as RepeatButton;
            // The down button uses the same first-TextBox lookup, so both year buttons act on the
            // same field.
            TextBox findTextBox = SearchSpinnerTextBox(downButton, true);

            if (findTextBox != null)
            {
                DownClick(findTextBox, MinYear, MaxYear);
            }
        }
    }
}
