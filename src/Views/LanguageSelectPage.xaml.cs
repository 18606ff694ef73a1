/*
 * Fills a picker with the configured language names, preselects the app's current language, and on
 * Next applies the chosen index before moving to the division code page.
 */
using obroza.Classes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanguageSelectPage : ContentPage
    {
        public LanguageSelectPage()
        {
            InitializeComponent();

            foreach (string s in Config.Languages.Values)
            {
                languagePicker.Items.Add(s);
            }

            // The app's language index is used as a picker position, so it must follow the order
            // in which the language values were added above.
            languagePicker.SelectedIndex = App.instance.LanguageIndex;
        }

        private async void OnNextButtonClickedAsync(object sender, EventArgs e)
        {
            App.instance.SetLanguage(languagePicker.SelectedIndex, true, false);
            await Navigation.PushAsync(new DivisionCodePage());
        }
    }
}
