namespace DorisDesktop
{
    /// <summary>
    /// The MAUI application: its one page is MainPage, the BlazorWebView that hosts Main.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new MainPage();
        }
    }
}
