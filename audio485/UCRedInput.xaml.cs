/*
 * A user control whose only code loads its XAML layout.
 */
using System.Windows.Controls;

namespace audio485
{
    /// <summary>
    /// UCRedInput.xaml 的交互逻辑：设备密码的输入层
    /// </summary>
    public partial class UCRedInput : UserControl
    {
        public UCRedInput()
        {
            InitializeComponent();
        }
    }
}
