/*
 * Code-behind for the page; InitializeComponent loads its markup.
 */
namespace DorisDesktop
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
