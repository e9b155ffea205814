/*
 * Acts as a menu window: one button opens InfoWindow and the other opens CleanWindow, each shown
 * without blocking, and then this window closes itself.
 */
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using System.Windows;
using System.Windows.Controls;

namespace Zentelix.EsPlugin.SmartTool
{
    /// <summary>
    /// GuideWindow.xaml 的互動邏輯
    /// </summary>
    public partial class GuideWindow : Window
    {
        public GuideWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            InfoWindow win = new InfoWindow();
            // The new window is shown before this one closes, so one window stays open the whole
            // time.
            win.Show();
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            CleanWindow win = new CleanWindow();
            win.Show();
            this.Close();

        }
       
    }
}
