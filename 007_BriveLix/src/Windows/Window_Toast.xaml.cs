/*
 * Short-lived notification window: once loaded it stays fully visible for time_ms, fades its
 * opacity from 1 to 0 over one second, then closes itself.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace BriveLix.Windows
{
    public partial class Window_Toast : Window
    {
        public string Message { get; set; }

        private readonly int time_ms = 1000;

        public Window_Toast(string message, int time_ms)
        {
            InitializeComponent();
            Message = message;
            // The window is its own DataContext so the XAML can bind Message, which is set first
            // and so needs no change notification.
            this.DataContext = this;
            this.time_ms = time_ms;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DoubleAnimation daV = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(1000)));
            await Task.Delay(time_ms);
            this.BeginAnimation(UIElement.OpacityProperty, daV);
            // Matches the one-second fade, so Close runs only once the window is already
            // transparent.
            await Task.Delay(1000);
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
