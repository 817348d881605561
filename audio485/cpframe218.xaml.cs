/*
 * Shows the buttons of the input processing blocks. Each click raises ValueChange with a new CCon
 * as the sender and null arguments. The CCon names the block whose editor should open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace audio485
{
    /// <summary>
    /// CPFrame218.xaml 的互動邏輯
    /// </summary>
    public partial class CPFrame218 : UserControl
    {
        public event EventHandler ValueChange;

        public CPFrame218()
        {
            InitializeComponent();
            init();
        }

        private void init()
        {
            // The "\n" breaks stack each caption over several lines inside the button.
            btInHpf.Content = "INFRA\n30Hz\nHPF";
            btInLimit.Content = "Limit\nComp";
        }

        private void raiseEvent(CCon control)
        {
            // Listeners must cast the sender to CCon. The frame itself is not passed.
            ValueChange?.Invoke(control, null);
        }

        #region button events

        private void btInHpf_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.InHpf }); }
        private void btInEQ_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.InEQ }); }
        private void btInLimit_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.InLimit }); }
        private void btInDelay_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.InDelay }); }
        /// <summary>
        /// The low-pass button reports OutXover.
        /// </summary>
        private void btInLpf_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.OutXover }); }

        #endregion
    }
}
