/*
 * Offers fixed cutoffs of one month to five years before the current time, or a date chosen in the
 * dpDate picker, and passes the chosen date to DbActionControl.ClearTable. Each button handler
 * only computes the date, and ClearTable first asks the user to confirm, so nothing runs without a
 * Yes.
 */
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Zentelix.EsPlugin.SmartTool
{
    /// <summary>
    /// CleanWindow.xaml 的互動邏輯
    /// </summary>
    public partial class CleanWindow : Window
    {
        public CleanWindow()
        {
            InitializeComponent();
        }

        private void ClearTable(DateTime date)
        {
            // Choosing No or closing the dialog returns here without creating the database helper.
            MessageBoxResult result = MessageBox.Show("確定進行資料刪除?", "刪除確認", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                // A new DbActionControl is created for each confirmed run rather than kept on the
                // window.
                DbActionControl db = new DbActionControl();
                db.ClearTable(date);
                MessageBox.Show("刪除指令已完成!!");
            }
        }

        private void BtnDel1M_Click(object sender, RoutedEventArgs e)
        {
            // AddMonths clamps to the last valid day, so running this on March 31 passes February
            // 28 or 29 at the current time of day.
            this.ClearTable(DateTime.Now.AddMonths(-1));
        }

        private void BtnDel3M_Click(object sender, RoutedEventArgs e)
        {
            this.ClearTable(DateTime.Now.AddMonths(-3));
        }

        private void BtnDel6M_Click(object sender, RoutedEventArgs e)
        {
            this.ClearTable(DateTime.Now.AddMonths(-6));
        }

        private void BtnDel1Y_Click(object sender, RoutedEventArgs e)
        {
            this.ClearTable(DateTime.Now.AddYears(-1));
        }

        private void BtnDel3Y_Click(object sender, RoutedEventArgs e)
        {
            this.ClearTable(DateTime.Now.AddYears(-3));
        }

        private void BtnDel5Y_Click(object sender, RoutedEventArgs e)
        {
            this.ClearTable(DateTime.Now.AddYears(-5));
        }

        private void BtnDelDate_Click(object sender, RoutedEventArgs e)
        {
            // SelectedDate stays null until the user picks a date, so this branch guards against
            // deleting with no cutoff.
            if (dpDate.SelectedDate.HasValue)
            {
                this.ClearTable(dpDate.SelectedDate.Value);
            }
            else
            {
                MessageBox.Show("尚未指定日期，請先透過日曆圖示選取指定日期!!");
            }
        }


    }
}
