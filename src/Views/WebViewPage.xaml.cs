/*
 * Displays either a web address or an inline HTML string in a web view, with an optional title.
 * The constructor sets isUrlSource, which the navigation handlers and OnAppearing read to show,
 * animate and hide the progress bar.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        /// <summary>
        /// Set only in the constructor; when false, this code never touches the progress bar.
        /// </summary>
        bool isUrlSource;

        public WebViewPage(string url, string html, string title)
        {
            InitializeComponent();

            // A non-null url wins even if html is also given.
            if (url != null)
            {
                isUrlSource = true;
                webView.Source = url;
            }
            else
            {
                isUrlSource = false;
                webView.Source = new HtmlWebViewSource() { Html = html };
            }

            if (!string.IsNullOrWhiteSpace(title))
            {
                // A 20-character title gets a 16-point font; titles of 16 characters or fewer keep
                // their existing size.
                if (title.Length > 16)
                {
                    titleLabel.FontSize = 16;
                }
                titleLabel.Text = title;
            }
        }

        void webView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (isUrlSource)
            {
                progress.IsVisible = true;
            }
        }

        void webView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (isUrlSource)
            {
                progress.IsVisible = false;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (isUrlSource)
            {
                // Animates only to 90% over 900 ms; the bar is hidden in webView_Navigated rather
                // than filled.
                await progress.ProgressTo(0.9, 900, Easing.Linear);
            }
        }
    }
}
