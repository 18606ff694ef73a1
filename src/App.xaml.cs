/*
 * Sets up the app when it is constructed: the Android keyboard resize mode, experimental Forms
 * flags, the backend manager, an image loader sharing the backend's HTTP client, the local data
 * manager, and a splash page as the first screen. It then applies a language taken from the saved
 * preference, then the device culture, then English, and loads the notification preference. The
 * static instance and managers are shared state that other code reaches through App, and LogOut
 * replaces both managers. A "TeamSelected" message opens a modal page listing that team's members.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

using obroza.Classes;
using obroza.Resources.Localization;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using obroza.Views;
using obroza.Views.Challenges;
using obroza.ViewModels.Challenges;
using System.Linq;

namespace obroza
{
    public partial class App : Application
    {
        /// <summary>
        /// Set in the constructor so other classes can reach instance members such as SetLanguage
        /// and LogOut.
        /// </summary>
        public static App instance;
        public static BackendManager backendManager;
        public static LocalDataManager localDataManager;

        /// <summary>
        /// Position of the current language in the key list of Config.Languages, which LanguageCode
        /// reads back.
        /// </summary>
        private int languageIndex;

        public App()
        {
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);

            // Enable experimental features
            Device.SetFlags(new string[]
            { 
                "RadioButton_Experimental",
                "Brush_Experimental",
            });

            InitializeComponent();

            instance = this;

            // Backend is initialized before local data store
            backendManager = new BackendManager();

            // Reference backend httpclient needed for caching
            var config = new FFImageLoading.Config.Configuration()
            {
                HttpClient = backendManager.backend.httpClient
            };
            FFImageLoading.ImageService.Instance.Initialize(config);

            localDataManager = new LocalDataManager(true);
            
            MainPage = new SplashPage();

            var languageCode = Preferences.Get("Language Code", null);
            // MainPage is still the splash page here, so no reload is requested and nothing is
            // saved.
            SetLanguage(languageCode ?? GetDeviceDefaultLanguageCode() ?? "en", false, false);

            GetNotificationPreference();

            MessagingCenter.Subscribe<ChallengeViewModel, int>(this, "TeamSelected", (sender, teamId) => {
                ShowTeam(sender, teamId);
            });
        }

        // Launches overlay for specific team's participants
        void ShowTeam(ChallengeViewModel challenge, int teamId)
        {
            TeamMembersPage page = new TeamMembersPage();
            
            // The team's name comes from the first team participant with the given id.
            string teamName = challenge.TeamParticipants.Find(x => x.TeamId == teamId).ParticipantName;
            // The local participant sorts first, because true ranks above false in descending
            // order, and the rest follow alphabetically by name.
            var userParticipants = challenge.UserParticipants.Where(x => x.TeamId == teamId).OrderByDescending(x => x.IsLocalParticipant).ThenBy(x => x.ParticipantName).ToList();

            page.BindingContext = new TeamMembersViewModel()
            {
                TeamName = teamName,
                TeamParticipants = userParticipants,
            };

            // Pushed modally over the current MainPage, and the task is not awaited.
            MainPage.Navigation.PushModalAsync(page);
        }

        string GetDeviceDefaultLanguageCode()
        {
            if (Thread.CurrentThread.CurrentUICulture != null)
            {
                // Returns the first configured key that prefixes the culture name, so a key "de"
                // would match culture "de-AT". It returns null when nothing matches, and the
                // constructor then falls back to "en".
                return Config.Languages.Keys.ToList().FirstOrDefault(x => Thread.CurrentThread.CurrentUICulture.Name.StartsWith(x));
            }
            else
            {
                return null;
            }
        }

        protected override void OnStart()
        {
            System.Console.WriteLine("START");
            
            // Starts analytics and crash reporting on each app start.
            AppCenter.Start("android=<android-app-secret>;ios=<ios-app-secret>",
                typeof(Analytics), typeof(Crashes));
        }

        protected override void OnSleep()
        {
            System.Console.WriteLine("SLEEP");
        }

        protected override void OnResume()
        {
            System.Console.WriteLine("RESUME");

            // Marks the feed and stats data as stale, while challenge data refreshes in the
            // background without blocking the resume.
            localDataManager.activityFeedRefreshNeeded = true;
            localDataManager.statsPageRefreshNeeded = true;
            Task.Run(async () => { await localDataManager.RefreshChallengeData(); });
            // Sent right away, without waiting for the challenge refresh to finish.
            MessagingCenter.Send(this, "RESUME");
        }

        public void LogOut()
        {
            // Removes every stored preference, including the saved language code and notification
            // choice.
            Preferences.Clear();

            // Replaced before the local data manager, matching the order used in the constructor.
            backendManager = new BackendManager();
            
            localDataManager.CleanUp();
            localDataManager = new LocalDataManager(true);

            MainPage = new SplashPage();
        }

        public int LanguageIndex
        {
            get { return languageIndex; }
        }

        public string LanguageCode
        {
            get { return Config.Languages.Keys.ToList()[languageIndex]; }
        }

        public bool SetLanguage(string langCode, bool saveSetting, bool reloadUI)
        {
            // IndexOf gives -1 for an unknown code, so the index overload fails its lookup and
            // returns false.
            int langIndex = Config.Languages.Keys.ToList().IndexOf(langCode);
            return SetLanguage(langIndex, saveSetting, reloadUI);
        }

        /// <summary>
        /// Sets app language according to given language index. If saveSetting==true, then the language is saved in Settings
        /// so that it doesn't reset on app restart. Returns true if MainPage UI is reloaded.
        /// </summary>
        public bool SetLanguage(int langIndex, bool saveSetting, bool reloadUI)
        {
            try
            {
                languageIndex = langIndex;
                string langCode = Config.Languages.Keys.ToList()[langIndex];

                if (saveSetting)
                {
                    Preferences.Set("Language Code", langCode);

                    if (localDataManager.user != null)
                    {
                        // The user's LanguageId is the index plus one; for example, index 0 is
                        // stored as 1.
                        localDataManager.user.LanguageId = langIndex + 1;
                    }
                }

                // The previous culture, or "en" when none is set, decides whether the UI needs
                // rebuilding.
                var prevCodeName = AppResources.Culture?.Name ?? "en";

                Thread.CurrentThread.CurrentUICulture = new CultureInfo(langCode);
                AppResources.Culture = new CultureInfo(langCode);

                // Rebuilds only on request, only when the language really changed, and only while
                // the main tabs are showing; switching from "en" to "en" returns false.
                if (reloadUI && prevCodeName != langCode && MainPage is MainTabbedPage)
                {
                    MainPage = new MainTabbedPage();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Any exception, such as an index outside the list, reports false.
                return false;
            }
        }

        public bool GetNotificationPreference()
        {
            // On first run no value exists, so notifications default to on and that default is
            // saved.
            if (Preferences.ContainsKey("AllowNotifications"))
            {
                Prefs.Notifications = Preferences.Get("AllowNotifications", true);
                return Prefs.Notifications;
            }
            else
            {
                SetNotificationPreference(true);
                return true;
            }
        }

        /// <summary>
        /// Keeps the stored value and the in-memory Prefs.Notifications in step.
        /// </summary>
        public void SetNotificationPreference(bool notify)
        {
            Preferences.Set("AllowNotifications", notify);
            Prefs.Notifications = notify;
        }
    }
}
