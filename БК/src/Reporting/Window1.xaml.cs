/*
 * Code-behind for Window1; its constructor only builds the content defined in XAML.
 */
namespace БК
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Input;
    using Button = System.Windows.Controls.Button;
    using Control = System.Windows.Controls.Control;
    using MouseEventArgs = System.Windows.Input.MouseEventArgs;
    using TextBox = System.Windows.Controls.TextBox;
    using UserControl = System.Windows.Controls.UserControl;

    public partial class Window1
    {
        public Window1()
        {
            InitializeComponent();
        }
    }
}
