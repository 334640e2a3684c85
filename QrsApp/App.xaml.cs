/*
 * Holds one reusable instance of each page in the app and picks the first screen at startup. The
 * constructor sets up the DevExpress editors and the theme before loading the XAML, then builds
 * the app context around the device implementation. If the context has no OrangeKeys, the app
 * starts on a navigation stack rooted at the welcome page; otherwise it shows the scan page
 * directly. Each Prepare method creates only the page fields that are still null, so repeated
 * calls reuse the same instances. Callers must call the matching Prepare method before reading a
 * page field, because every field stays null until then.
 */
using DevExpress.XamarinForms.Core.Themes;
using DevExpress.XamarinForms.Editors;
using Zenvafen.MobileClient.Context;
using Zenvafen.MobileClient.Device;
using QrsApp.Account;
using QrsApp.Account.ExistingKey;
using QrsApp.Account.NewKey;
using QrsApp.Data;
using QrsApp.Main;
using QrsApp.MobileDevice;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CongratulationsPage = QrsApp.Account.NewKey.CongratulationsPage;


namespace QrsApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Shared root stack: the welcome path roots it at WelcomePage, and PrepareMainPages
        /// creates one rooted at MainAppPage only when this is still null. An existing stack is
        /// therefore reused whatever its root.
        /// </summary>
        public NavigationPage NavPage;

        public WelcomePage WelcomePage;
        
        public PasswordPage PasswordPage;
        public BackupImagePage BackupImagePage;
        public CongratulationsPage CongratulationsPage;

        public MainPage MainAppPage;

        public ScanPage ScanPage;
        public ScanConfirmPage ScanConfirmPage;
        public PairingPage PairingPage;
        public PairingConfirm PairingConfirmPage;
        public ScanInputPage ScanInputPage;
        public ActionsPage ActionsPage;

        public BackupScanPage ExBackupScanPage;
        public BackupPasswordPage ExBackupPasswordPage;
        public QrsApp.Account.ExistingKey.CongratulationsPage ExCongratulationsPage;

        public QrsApp.Account.CreateBackup.BackupPasswordPage CbBackupPasswordPage;
        public QrsApp.Account.CreateBackup.BackupImagePage CbBackupImagePage;
        public QrsApp.Account.CreateBackup.CongratulationsPage CbCongratulationsPage;
        
        /// <summary>
        /// Never assigned here, so it stays null unless other code sets it.
        /// </summary>
        public NewUserData NewUserData;

        public ZenvafenAppContext QrsAppContext;

        public App()
        {
            // Editor setup and theme selection come before InitializeComponent, so the theme name
            // is already set when the XAML is loaded.
            Initializer.Init();
            SetTheme();
            InitializeComponent();

            // Init must run before OrangeKeys is read, because the branch below depends on what
            // Init loads.
            QrsAppContext = new ZenvafenAppContext(new MobileDeviceImpl());
            QrsAppContext.Init();
            
            // A null OrangeKeys sends the user to the welcome flow; any non-null value counts as
            // an existing key and goes to login.
            if (QrsAppContext.OrangeKeys == null)
            {
                PrepareWelcomePage();
                MainPage = NavPage = new NavigationPage(WelcomePage);
            }
            else
            {
                PrepareLoginPages();
                // ScanPage becomes the root without a NavigationPage, so NavPage stays null on
                // this path until PrepareMainPages creates it.
                MainPage = ScanPage;
            }
        }

        public void SetTheme()
        {

            // Only Dark maps to the dark theme; Light and Unspecified both fall through to Light.
            if (Current.RequestedTheme == OSAppTheme.Dark)
            {
                ThemeManager.ThemeName = "Dark";
            }
            else
            {
                ThemeManager.ThemeName = "Light";
            }
        }
        
        public void PrepareWelcomePage()
        {
            if (WelcomePage == null)
            {
                WelcomePage = new WelcomePage();
            }
        }
        
        public void PrepareNewKeyPages()
        {
            if (PasswordPage == null)
            {
                PasswordPage = new PasswordPage();
            }

            if (BackupImagePage == null)
            {
                BackupImagePage = new BackupImagePage();
            }
            
            if (CongratulationsPage == null)
            {
                CongratulationsPage = new CongratulationsPage();
            }
        }

        public void PrepareMainPages()
        {
            if (MainAppPage == null)
            {
                // The field is MainAppPage because Application already has a MainPage property,
                // which holds the root page shown on screen.
                MainAppPage = new MainPage();
            }

            if (NavPage == null)
            {
                NavPage = new NavigationPage(MainAppPage);
            }
            if (ActionsPage == null)
            {
                ActionsPage = new ActionsPage();
            }
        }
        
        public void GotoMainPage()
        {
            PrepareMainPages();
            // Replacing Application.MainPage swaps the whole root, so the previous page or stack
            // is no longer shown.
            MainPage = NavPage;
        }
        
        public void PrepareLoginPages()
        {
            if (ScanPage == null)
            {
                ScanPage = new ScanPage();
            }

            if (ScanConfirmPage == null)
            {
                ScanConfirmPage = new ScanConfirmPage();
            }

            if (ScanInputPage == null)
            {
                ScanInputPage = new ScanInputPage();
            }
        }

        /// <summary>
        /// Creates only the confirm page, for callers that need it without the other login pages.
        /// </summary>
        public void PrepareScanConfirmPage()
        {
            if (ScanConfirmPage == null)
            {
                ScanConfirmPage = new ScanConfirmPage();
            }
        }

        public void PreparePairingPage()
        {
            if (PairingPage == null)
            {
                PairingPage = new PairingPage();
            }

            if (PairingConfirmPage == null)
            {
                PairingConfirmPage = new PairingConfirm();
            }
        }

        public void PrepareExistingKeyPages()
        {
            if (ExBackupScanPage == null)
            {
                ExBackupScanPage = new BackupScanPage();
            }            
            
            if (ExBackupPasswordPage == null)
            {
                ExBackupPasswordPage = new BackupPasswordPage();
            }
            
            if (ExCongratulationsPage == null)
            {
                ExCongratulationsPage = new QrsApp.Account.ExistingKey.CongratulationsPage();
            }
        }
        
        public void PrepareCreateBackupPages()
        {
            if (CbBackupPasswordPage == null)
            {
                CbBackupPasswordPage = new QrsApp.Account.CreateBackup.BackupPasswordPage();
            }
            
            if (CbBackupImagePage == null)
            {
                CbBackupImagePage = new QrsApp.Account.CreateBackup.BackupImagePage();
            }
            
            if (CbCongratulationsPage == null)
            {
                CbCongratulationsPage = new QrsApp.Account.CreateBackup.CongratulationsPage();
            }
        }
        
        /// <summary>
        /// Lifecycle hooks are empty, so start, sleep and resume keep all page fields and context
        /// state unchanged.
        /// </summary>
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
