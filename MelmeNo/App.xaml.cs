/*
 * The WPF application; everything it shows is started by the Bootstrapper resource in App.xaml.
 */
namespace MelmeNo
{
    public partial class App
    {
        public App()
        {
            InitializeComponent();
        }
    }
}
