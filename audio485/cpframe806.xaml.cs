/*
 * Shows buttons for the input blocks and for three output channels. Each click raises ValueChange
 * with a new CCon as the sender, holding the block type in T and, for output blocks, the channel
 * in Ch. OutputLock shows a password panel and lock icon and disables the crossover button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace audio485
{
    /// <summary>
    /// CPFrame806.xaml 的互動邏輯
    /// </summary>
    public partial class CPFrame806 : UserControl
    {
        /// <summary>
        /// The sender is a CCon describing the clicked block, not this frame. The event arguments
        /// are null.
        /// </summary>
        public event EventHandler ValueChange;

        public CPFrame806()
        {
            InitializeComponent();
            init();
        }

        private void init()
        {
        }

        public bool OutputLock
        {
            // No separate flag is kept; the lock state is read back from the password panel's
            // visibility.
            get { return spPassword.Visibility == Visibility.Visible; }
            set
            {
                // Hidden keeps the panel's layout space, so the other buttons do not move when
                // locking or unlocking.
                spPassword.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                // The lock icon follows the panel, so both appear and vanish together.
                imgLock.Visibility = spPassword.Visibility;
                // Only the crossover button is disabled while locked; the other buttons stay
                // clickable.
                btOutXover.IsEnabled = !value;
            }
        }

        private void raiseEvent(CCon control)
        {
            ValueChange?.Invoke(control, null);
        }

        #region button events

        private void btInHpf_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.InHpf }); }
        private void btInEQ_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.InEQ }); }
        private void btInLimit_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.InLimit }); }
        private void btInDelay_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.InDelay }); }
        private void btOutXover_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.OutXover }); }

        /// <summary>
        /// Ch is the zero-based output channel, 0 to 2, one button per channel for EQ, limiter and
        /// delay.
        /// </summary>
        private void btOutEQ0_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.OutEQ, Ch = 0 }); }
        private void btOutEQ1_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.OutEQ, Ch = 1 }); }
        private void btOutEQ2_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.OutEQ, Ch = 2 }); }

        private void btOutLimit0_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.OutLimit, Ch = 0 }); }
        private void btOutLimit1_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.OutLimit, Ch = 1 }); }
        private void btOutLimit2_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.OutLimit, Ch = 2 }); }

        private void btOutDelay0_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.OutDelay, Ch = 0 }); }
        private void btOutDelay1_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.OutDelay, Ch = 1 }); }
        private void btOutDelay2_Click(object sender, RoutedEventArgs e) { raiseEvent(new CCon { T = CCon.EControl.OutDelay, Ch = 2 }); }
        #endregion
    }
}
