// Stand-in for the IntegerUpDown/DoubleUpDown number boxes of the Extended.Wpf.Toolkit package,
// which is not served here. Written from the SmartTool XAML and code: they set Minimum and
// Maximum in markup, style Width/Margin, handle LostKeyboardFocus and read/write Text.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A text box for whole numbers; Minimum/Maximum bound the value when focus leaves.</summary>
    public class IntegerUpDown : TextBox
    {
        public int Minimum { get; set; } = int.MinValue;
        public int Maximum { get; set; } = int.MaxValue;

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (int.TryParse(Text, out int value))
                Text = System.Math.Max(Minimum, System.Math.Min(Maximum, value)).ToString();
            base.OnLostKeyboardFocus(e);
        }
    }

    /// <summary>A text box for decimal numbers.</summary>
    public class DoubleUpDown : TextBox
    {
    }
}
