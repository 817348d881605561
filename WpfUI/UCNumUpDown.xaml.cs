/*
 * Hosts a NumericUpDown declared in the XAML markup and exposes it through NumUpDown for direct
 * property access.
 */
using System.Windows;
using System.Windows.Controls;


namespace WpfUI
{
    /// <summary>
    /// UCNumUpDown.xaml 的交互逻辑
    /// </summary>
    public partial class UCNumUpDown : UserControl
    {
        public UCNumUpDown()
        {
            InitializeComponent();
        }

        public NumericUpDown NumUpDown { get { return num; } }
    }
}
