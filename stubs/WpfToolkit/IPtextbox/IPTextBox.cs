// Stand-in for IPtextbox.IPTextBox from the IPtextbox package, which is not served here. Written
// from the SmartTool MainWindow: it reads and writes the four parts of an IPv4 address
// through FirstByte..FourthByte and sets IsEnabled/Visibility.
using System.Windows;
using System.Windows.Controls;

namespace IPtextbox
{
    /// <summary>Four text boxes, one per byte of an IPv4 address, separated by dots.</summary>
    public class IPTextBox : UserControl
    {
        private readonly TextBox[] parts = new TextBox[4];

        public IPTextBox()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                    panel.Children.Add(new TextBlock { Text = ".", VerticalAlignment = VerticalAlignment.Bottom });
                parts[i] = new TextBox { Width = 32, MaxLength = 3 };
                panel.Children.Add(parts[i]);
            }
            Content = panel;
        }

        public string FirstByte { get { return parts[0].Text; } set { parts[0].Text = value; } }
        public string SecondByte { get { return parts[1].Text; } set { parts[1].Text = value; } }
        public string ThirdByte { get { return parts[2].Text; } set { parts[2].Text = value; } }
        public string FourthByte { get { return parts[3].Text; } set { parts[3].Text = value; } }
    }
}
