/*
 * Turns clicks on a panel of input and output processing buttons into one ValueChange event. Each
 * handler builds a CCon naming the section that was clicked and, for the per-channel output
 * sections, a channel 0, 1 or 2, and passes it as the event sender. OutputLock shows or hides the
 * password panel and lock image together and disables the output crossover button while locked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace audio485
{
    /// <summary>
    /// CPFrame612.xaml 的交互逻辑
    /// </summary>
    public partial class CPFrame612 : UserControl
    {
        /// <summary>
        /// Raised with the CCon as sender and null event args, so subscribers must cast the sender
        /// to CCon to learn which button was clicked.
        /// </summary>
        public event EventHandler ValueChange;

        public CPFrame612()
        {
            InitializeComponent();
            init();
        }

        private void init()
        {
        }

        /// <summary>
        /// The getter reads only spPassword, so it stays in step with the setter that moves both
        /// elements together. Hidden rather than Collapsed keeps the elements' layout space while
        /// unlocked.
        /// </summary>
        public bool OutputLock { get => spPassword.Visibility == Visibility.Visible; set { spPassword.Visibility = imgLock.Visibility = value ? Visibility.Visible : Visibility.Hidden; btOutXover.IsEnabled = !value; } }

        private void raiseEvent(CCon control)
        {
            // Null-conditional invoke, so a click with no subscriber does nothing.
            ValueChange?.Invoke(control, null);
        }

        private void btInHpf_Click(object sender, RoutedEventArgs e)
        {
            raiseEvent(new CCon { T = CCon.EControl.InHpf });
        }

        private void btInEQ_Click(object sender, RoutedEventArgs e)
        {
            raiseEvent(new CCon { T = CCon.EControl.InEQ });
        }

        private void btInLimit_Click(object sender, RoutedEventArgs e)
        {
            raiseEvent(new CCon { T = CCon.EControl.InLimit });
        }

        private void btInDelay_Click(object sender, RoutedEventArgs e)
        {
            raiseEvent(new CCon { T = CCon.EControl.InDelay });
        }

        private void btOutXover_Click(object sender, RoutedEventArgs e)
        {
            raiseEvent(new CCon { T = CCon.EControl.OutXover });
        }

        private void btOutEQ0_Click(object sender, RoutedEventArgs e)
        {
            // Ch is left unset here and so takes the int default 0, the same channel that
            // btOutDelay0 sets explicitly.
            raiseEvent(new CCon { T = CCon.EControl.OutEQ });
        }

        private void btOutEQ1_Click(object sender, RoutedEventArgs e)
        {
            raiseEvent(new CCon { T = CCon.EControl.OutEQ,Ch = 1 });
        }

        private void btOutEQ2_Click(object sender, RoutedEventArgs e)
        {
            raiseEvent(new CCon { T = CCon.EControl.OutEQ, Ch = 2 });
        }

        private void btOutLimit0_Click(object sender, RoutedEventArgs e)
        {
            raiseEvent(new CCon { T = CCon.EControl.OutLimit });
        }

        private void btOutLimit1_Click(object sender, RoutedEventArgs e)
        {
            raiseEvent(new CCon { T = CCon.EControl.OutLimit, Ch = 1 });
        }

        private void btOutLimit2_Click(object sender, RoutedEventArgs e)
        {
            raiseEvent(new CCon { T = CCon.EControl.OutLimit, Ch = 2 });
        }

        private void btOutDelay0_Click(object sender, RoutedEventArgs e)
        {
            raiseEvent(new CCon { T = CCon.EControl.OutDelay, Ch = 0 });
        }

        private void btOutDelay1_Click(object sender, RoutedEventArgs e)
        {
            raiseEvent(new CCon { T = CCon.EControl.OutDelay, Ch = 1 });
        }

        private void btOutDelay2_Click(object sender, RoutedEventArgs e)
        {
            raiseEvent(new CCon { T = CCon.EControl.OutDelay, Ch = 2 });
        }
    }
}
