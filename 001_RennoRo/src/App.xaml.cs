using RennoRo.Data;
using RennoRo.Interface;
using RennoRo.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// The side menu and the sections; null while its own constructor runs.
        /// </summary>
        public static RootPage root;

        public static DatabaseLocale db;

        public App()
        {
            InitializeComponent();

            db = new DatabaseLocale(DependencyService.Get<ISQLite>().GetConnection());

            root = new RootPage();
            MainPage = root;
        }
    }
}
