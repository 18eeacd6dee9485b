/*
 * Sends the user's write-and-clear command to a connected home-series device, then fills a
 * progress bar over time. The cancel button closes the window this page was built with.
 */
using System.Windows;
using System.Windows.Controls;
using Connection;
using WBP_Home;

namespace BriveLix.Pages
{
    public partial class Program_HomeSeries : Page
    {
        readonly Window window;
        readonly string userID;
        public Program_HomeSeries(Window window, string userID)
        {
            this.window = window;
            InitializeComponent();
            this.userID = userID;
        }

        private async void Button_Program_Click(object sender, RoutedEventArgs e)
        {
            // Reset first so each click fills the bar from zero. If the connection is gone after
            // sending, the bar stays at zero.
            PrograssBar_ClearData.Value = 0;
            await ConnectionHelper.Home_Series.SendMessageAsync(
                WBP_Home.SendMessage.ToCommand.ID_WriteAndClearData(userID, clearCasual: true, clearDiag: true, clearNocturnal: true));
            // 切断
            if (!ConnectionHelper.Home_Series.Connected) return;

            var x = 0;
            // One step every 500 ms until Maximum, so a Maximum of 100 takes about 50 seconds. The
            // bar follows elapsed time, not any reply from the device.
            while (PrograssBar_ClearData.Value < PrograssBar_ClearData.Maximum)
            {
                int timeMs = 500;
                await System.Threading.Tasks.Task.Delay(timeMs);
                PrograssBar_ClearData.Value++;
                x++;
            }
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e) => window.Close();
    }
}
