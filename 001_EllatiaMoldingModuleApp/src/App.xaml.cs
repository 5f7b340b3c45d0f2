/*
 * Sets up the Xamarin.Forms application: the constructor loads the XAML, registers DataStore with
 * DependencyService and makes AppShell the main page. Static members hold state shared across the
 * process: a lazily created local SQLite database, a lazily created DataConnection, and the
 * signed-in user's id, name, PIN and current shift. The logged-in flag belongs to each App
 * instance instead.
 */
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        static Services.DataConnection dc;
        static MoldingModuleDB database;
        static string _userId;
        static string _userFullName;
        /// <summary>
        /// Per instance, unlike the user fields, and changed only through SetIsLoggedIn.
        /// </summary>
        bool _isLoggedIn;
        static Shift _currentShift;
        public App()
        {

            _isLoggedIn = false;
            
            InitializeComponent();

            // DataStore is registered before AppShell is constructed, so it can already be
            // resolved while the shell is built.
            DependencyService.Register<DataStore>();
            MainPage = new AppShell();
        }

        //database instance with the local sqlite
        public static MoldingModuleDB Database
        {
            get
            {
                // Created on first access only; the moldingmodule.db3 file sits in the local
                // application data folder, so it persists between launches.
                if (database == null)
                {
                    database = new MoldingModuleDB(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "moldingmodule.db3"));
                }
                return database;
            }
            set
            {

            }


        }

        //Instance of dataconnection class
        public static DataConnection DC
        {
            get
            {
                // One DataConnection is built on first use and then shared by every later caller.
                if(dc == null)
                {
                    dc = new DataConnection();
                }
                return dc;
            }
        }
        //Method that returns boolean value of the isLoggedIn
        public bool IsLoggedIn() { return _isLoggedIn;}

        public static string UserId { get => _userId; set => _userId = value; }
        public static string UserFullName { get => _userFullName; set => _userFullName = value; }
        public static Shift CurrentShift { get => _currentShift; set => _currentShift = value; }
        public static string UserPin { get; set; }

        //Method that sets new value to isLoggedIn
        public void SetIsLoggedIn(bool isLoggedIn) { _isLoggedIn = isLoggedIn; }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
