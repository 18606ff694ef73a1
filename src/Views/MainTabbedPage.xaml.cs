/*
 * Hosts the app's tab bar and tells each tab's content object when it is shown or hidden. The
 * constructor maps each tab page to its content and subscribes the change handler. On each change,
 * the handler hides the previously recorded page's content, shows the new one and uses its colour
 * for the selected tab. A "RESUME" message from App reruns the handler.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using obroza.Interfaces;

namespace obroza.Views {
    public partial class MainTabbedPage : TabbedPage {
        public static MainTabbedPage instance;
        Dictionary<Page, ITabPageContent> pages;
        /// <summary>
        /// Null until the first tab is shown.
        /// </summary>
        Page lastPage;
        bool canNavigate = true;

        public MainTabbedPage() {
            InitializeComponent();

            InitPages();

            instance = this;
            CurrentPageChanged += TabbedPage_CurrentPageChanged;
            // Clearing first makes assigning the first child a real change, so the handler runs
            // for it; the null pass briefly sets white.
            CurrentPage = null;
            CurrentPage = Children [0];
            SelectedTabColor = (Color) Application.Current.Resources ["ActivityFeedPrimary"];

            MessagingCenter.Subscribe<App>(this, "RESUME",
                (App source) => {
                    // Here lastPage equals CurrentPage, so the current content gets OnHide and
                    // then OnShow.
                    TabbedPage_CurrentPageChanged(this, EventArgs.Empty);
                });
        }

        protected override void OnCurrentPageChanged() {
            if (canNavigate) {
                base.OnCurrentPageChanged();
            }
        }

        public void SetTabActive(bool active) {
            System.Console.WriteLine("Setting tabs activity " + active);
            navigationBar.IsEnabled = active;
        }

        public void NavigateOnTopOfTabbedPage(ContentPage contentPage) {
            Navigation.PushAsync(contentPage);
        }

        public void SetCurrentTab(int tabIndex) {
            // An index outside Children throws only when the posted action runs.
            Device.BeginInvokeOnMainThread(() => {
                CurrentPage = Children[tabIndex];
            });
        }

        private void InitPages() {
            pages = new Dictionary<Page, ITabPageContent>();

            pages.Add(activityFeedTab, activityFeedPage);
            pages.Add(challengesTab, challengesPage);
            pages.Add(barcodeScannerTab, barcodeScannerPage);
            pages.Add(statisticsTab, statisticsPage);
            pages.Add(settingsTab, settingsPage);
        }

        void TabbedPage_CurrentPageChanged(object sender, EventArgs e) {
            if (CurrentPage == null) {
                SelectedTabColor = Color.White;
                return;
            }

            // Throws KeyNotFoundException for any page not added in InitPages.
            ITabPageContent currentPageContent = pages[CurrentPage];

            if (lastPage != null) {
                ITabPageContent pageContent = pages [lastPage];
                pageContent?.OnHide();
            }

            currentPageContent.OnShow();
            SelectedTabColor = currentPageContent.PageColor();
            lastPage = CurrentPage;
        }
    }
}
