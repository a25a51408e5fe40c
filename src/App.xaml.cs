/*
 * Starts the application and makes the supplied shell its main page.
 */
namespace SaccoMobileApp
{
    public partial class App : Application
    {
        public App(AppShell appShell)
        {
            InitializeComponent();
            MainPage = appShell;
        }
    }
}
