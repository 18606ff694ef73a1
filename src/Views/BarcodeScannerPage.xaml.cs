/*
 * Drives a camera barcode-scanning tab: when the tab is shown, OnShow checks camera permission and
 * the session cooldown, then StartScan adds a ZXingScannerView to mainGrid, and OnHide removes it
 * again through StopScan. A scan result, or one of the test buttons, passes text to TextScanned.
 * TextScanned asks App.localDataManager to record a session, and otherwise falls back to the last
 * session or an unknown-barcode alert. DisplayEvents then opens ResultsPage modally and queues
 * goal-achieved notifications. _scannerView is the shared state, and the loading state locks the
 * tabs while a session is processed.
 */
using System;
using System.Threading.Tasks;
using obroza.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;
using obroza.Interfaces;
using obroza.Resources.Localization;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class BarcodeScannerPage : ContentPage, ITabPageContent
    {
        /// <summary>
        /// Holds the view created by the latest StartScan and is null when no scanner is attached,
        /// so the other methods check it before use.
        /// </summary>
        ZXingScannerView _scannerView;

        public BarcodeScannerPage()
        {
            InitializeComponent();
            SetOverlayVisibilty(true);
            // Lets ResultsPage send "SetTab0" to bring the app back to the first tab.
            MessagingCenter.Subscribe<ResultsPage>(this, "SetTab0", (ResultsPage source) =>
            {
                MainTabbedPage.instance.SetCurrentTab(0);
            });
        }

        protected override void OnAppearing()
        {
            // Keeps the display awake while this page is visible; OnDisappearing clears it again.
            DeviceDisplay.KeepScreenOn = true;
        }

        protected override void OnDisappearing()
        {
            DeviceDisplay.KeepScreenOn = false;
        }

        public void StartScan(bool isScanning)
        {
            // Each call builds a fresh view; with isScanning false the view is shown but does not
            // decode, which is how the cooldown case uses it.
            _scannerView = new ZXingScannerView
            {
                IsScanning = isScanning,
            };
            _scannerView.OnScanResult += scannerView_OnScanResult;
            // Places the camera view in column 0, row 1 of mainGrid.
            mainGrid.Children.Add(_scannerView, 0, 1);

            // Raising the overlay stack and image after the add keeps them drawn above the camera
            // view, which would otherwise cover them.
            mainGrid.RaiseChild(overLayImageStack);
            mainGrid.RaiseChild(overLayImage);
        }

        public void OnImageTapped(object sender, EventArgs args)
        {
            SetOverlayVisibilty(false);
        }

        public void SetOverlayVisibilty(bool visible)
        {
            overLayImage.IsVisible = visible;
        }

        public async void HideOverlayAfterDelay(int timer)
        {
            await Task.Delay(timer);
            SetOverlayVisibilty(false);
        }

        public void StopScan()
        {
            if (_scannerView != null)
            {
                _scannerView.IsScanning = false;
                // Unhooking the handler before removal keeps a late result from the discarded view
                // from reaching TextScanned.
                _scannerView.OnScanResult -= scannerView_OnScanResult;
                mainGrid.Children.Remove(_scannerView);

                _scannerView = null;

                SetOverlayVisibilty(false);
            }
        }

        async void OnTestEnergizeButtonClicked(object sender, EventArgs e)
        {
            // Each test button pauses the scanner and feeds a fixed text into the same path that a
            // real scan takes.
            if (_scannerView != null)
            {
                _scannerView.IsScanning = false;
            }
            await TextScanned("Energize");
        }

        async void OnTestRelaxButtonClicked(object sender, EventArgs e)
        {
            if (_scannerView != null)
            {
                _scannerView.IsScanning = false;
            }
            await TextScanned("Relax");
        }

        async void OnTestStretchButtonClicked(object sender, EventArgs e)
        {
            if (_scannerView != null)
            {
                _scannerView.IsScanning = false;
            }
            await TextScanned("Stretch");
        }

        void scannerView_OnScanResult(ZXing.Result result)
        {    
            // Stops further results while the session is recorded, since ZXing keeps raising this
            // event as long as scanning is on. StopScan may clear the field on the UI thread
            // meanwhile.
            ZXingScannerView scannerView = _scannerView;
            if (scannerView != null)
            {
                scannerView.IsScanning = false;
            }
            // TextScanned changes page elements and navigation, so it is run on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await TextScanned(result.Text);
            });
        }

        async Task TextScanned(string text)
        {
            try
            {
                // Locks the tabs and shows the spinner; the finally block undoes this even if
                // recording throws.
                ToggleLoadingState(true);

                Session newSession = await App.localDataManager.RecordNewSession(text);
                // A non-null result means the text was accepted as a new session, so its results
                // are shown at once.
                if (newSession != null)
                {
                    DisplayEvents(newSession);
                    return;
                }

                Session lastSession = await App.localDataManager.RefreshLastSession();
                // With no new session and no cooldown left, the text counts as an unknown barcode;
                // a positive wait means a session was recorded recently, so the last one is shown
                // instead, or the alert if there is none.
                if (App.localDataManager.NextSessionAvailableInMins() <= 0)
                {
                    Utils.DisplayAlert(AppResources.BarcodeScannerWarning, AppResources.BarcodeScannerUnknownBarcode, AppResources.BarcodeScannerOk);
                    MainTabbedPage.instance.SetCurrentTab(0);
                    return;
                }
                if (lastSession != null)
                {
                    DisplayEvents(lastSession);
                    return;
                }

                Utils.DisplayAlert(AppResources.BarcodeScannerWarning, AppResources.BarcodeScannerUnknownBarcode, AppResources.BarcodeScannerOk);
                MainTabbedPage.instance.SetCurrentTab(0);
            }
            finally
            {
                // Scanning also stays off, because ToggleLoadingState stops the scanner in both
                // states; DisplayEvents is not awaited, so this runs once its modal push starts.
                ToggleLoadingState(false);
            }
        }

        private async void DisplayEvents(Session session)
        {
            GoalProgressEvent goalProgress = App.localDataManager.GetDailyGoalProgress(DateTime.Today);
            await Navigation.PushModalAsync(new ResultsPage(session, goalProgress));
            GoalAchievedPopup popup = new GoalAchievedPopup();

            // Goal achieved
            if (goalProgress.SessionGoal > 0 && goalProgress.SessionsCompleted == goalProgress.SessionGoal)
            {
                popup.AddNotification(AppResources.GoalAchievedPersonal);
            }

            foreach (var challenge in App.localDataManager.acceptedChallengeViews)
            {
                // Only challenges whose date range includes today are checked, and both ends of
                // the range count.
                if ((DateTime.Today >= challenge.StartDate) && (DateTime.Today <= challenge.EndDate))
                {
                    GoalProgressEvent challengeGoalProgress = App.localDataManager.GetChallengeGoalProgress(challenge, DateTime.Today);
                    if (challengeGoalProgress.SessionGoal > 0 && challengeGoalProgress.SessionsCompleted == challengeGoalProgress.SessionGoal)
                    {
                        popup.AddNotification(string.Format(AppResources.GoalAchievedChallenge, challenge.ChallengeName));
                    }
                }
            }

            // The popup is shown only if at least one goal was just met.
            if (popup.notifications.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
            }
        }

        private void ToggleLoadingState(bool isLoading)
        {
            // Disables tab switching while loading and enables it again afterwards.
            MainTabbedPage.instance.SetTabActive(!isLoading);
            SetOverlayVisibilty(false);

            if (_scannerView != null)
            {
                _scannerView.IsScanning = false;
            }

            loadingOverlay.IsVisible = isLoading;
            loadingSpinner.IsRunning = isLoading;
            mainGrid.RaiseChild(loadingOverlay);
            mainGrid.RaiseChild(loadingSpinner);
        }

        public async Task OnShow()
        {
            // Hides the hint overlay 6000 ms after the tab is shown, unless the user has already
            // tapped it away.
            if (overLayImage.IsVisible)
            {
                HideOverlayAfterDelay(6000);
            }

            //check preemissions
            PermissionStatus status = await Utils.CheckAndRequestPermissionAsync(new Permissions.Camera());

            // Without camera permission, the user is sent to the app settings and no scanner is
            // started.
            if (status != Xamarin.Essentials.PermissionStatus.Granted)
            {
                await Utils.DisplayAlertWaitForCloseAsync(AppResources.ControlsProfilePicControlCameraPermission, AppResources.ControlsProfilePicControlSettingsCameraPermission, AppResources.ControlsProfilePicControlOK);
                AppInfo.ShowSettingsUI();
                return;
            }

            // A positive wait means the cooldown is running: a popup explains it, closing the
            // popup returns to the first tab, and the scanner view is added without decoding.
            if (App.localDataManager.NextSessionAvailableInMins() > 0)
            {
                OkPopup popup = new OkPopup(AppResources.CoolDownPage30min, PageColor());
                popup.OnClose += Popup_OnClose;
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);

                StartScan(false);
                App.localDataManager.RefreshLastSession();
            }
            else
            {
                StartScan(true);
            }
        }

        private void Popup_OnClose(object sender, EventArgs e)
        {
            MainTabbedPage.instance.SetCurrentTab(0);
        }

        protected override bool OnBackButtonPressed()
        {
            MainTabbedPage.instance.SetCurrentTab(0);
            // Returning true consumes the back press, so it switches to the first tab instead of
            // leaving the page.
            return true;
        }

        public void OnHide()
        {
            // Leaving the tab releases the scanner view; OnShow builds a new one the next time the
            // tab is shown.
            StopScan();
        }

        public Xamarin.Forms.Color PageColor()
        {
            // Reads the page colour from the application resources under the ActivityFeedPrimary
            // key.
            return (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["ActivityFeedPrimary"];
        }

    }
}
