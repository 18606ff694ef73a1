/*
 * Lets the user edit their name, email, height, weight, measurement system and language, and save
 * them back to the shared user record held by App.localDataManager. The constructor copies the
 * stored user into the entries and into private fields that hold height and weight in centimeters
 * and kilograms, whatever unit is on screen. Switching between metric and imperial reads the
 * current entries back into those fields and redraws them in the new unit. Saving first validates
 * and trims every entry, then writes all fields to the user, persists them and applies the chosen
 * language.
 */
using System;
using System.Threading.Tasks;
using obroza.Classes;
using obroza.Helpers;
using obroza.Resources.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserDetailsPage : ContentPage
    {
        /// <summary>
        /// Working copies in fixed units (cm, kg); the entries only show them converted, and
        /// measurementSystemId decides which entries are read or written.
        /// </summary>
        private double heightCm;
        private double weightKg;
        private int measurementSystemId;

        public UserDetailsPage()
        {
            InitializeComponent();
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            // The same user object that ApplyChanges later mutates and saves.
            var user = App.localDataManager.user;

            firstNameEntry.Text = user.FirstName;
            lastNameEntry.Text = user.LastName;
            emailEntry.Text = user.EmailAddress;

            measurementSystemId = user.MeasurementSystemId;
            heightCm = user.HeightCm;
            weightKg = user.WeightKg;

            UpdateDisplayHeightWeight();

            foreach (string l in Config.Languages.Values)
            {
                languagePicker.Items.Add(l);
            }

            // LanguageId is 1-based while picker indexes start at 0, so LanguageId 1 selects index
            // 0; ApplyChanges adds the 1 back.
            languagePicker.SelectedIndex = App.localDataManager.user.LanguageId -1;
        }

        private void UpdateDisplayHeightWeight()
        {
            var metric = measurementSystemId == (int)MeasurementSystem.Metric;
            if (metric)
            {
                // Metric shows the stored values directly with one decimal, e.g. 72.5.
                heightEntryCentimeters.Text = heightCm.ToString("F1");
                weightEntry.Text = weightKg.ToString("F1");
            }
            else
            {
                // Imperial display is derived from the cm/kg fields each time, so the fields stay
                // the single source of the values.
                int feet, inches;
                MeasurementHelper.CentimetersToFeetInches(heightCm, out feet, out inches);
                heightEntryFeet.Text = feet.ToString();
                heightEntryInches.Text = inches.ToString();
                weightEntry.Text = MeasurementHelper.KilogramsToPounds(weightKg).ToString("F1");
            }

            // The state name is chosen from the same metric flag that picked which entries were
            // filled.
            VisualStateManager.GoToState(gridMain, metric ? "Metric" : "Imperial");
        }

        private void UpdateDataHeightWeight()
        {
            // Reads entries in the unit currently set in measurementSystemId, so callers must run
            // this before changing that field.
            if (measurementSystemId == (int)MeasurementSystem.Metric)
            {
                weightKg = float.Parse(weightEntry.Text);
                heightCm = float.Parse(heightEntryCentimeters.Text);
            }
            else
            {
                // Converts the stored height to feet/inches to compare with what the entries hold;
                // heightCm is replaced only when the user changed either number, so an untouched
                // display does not overwrite the stored centimeters with a value rebuilt from
                // whole feet and inches.
                MeasurementHelper.CentimetersToFeetInches(heightCm, out var feet, out var inches);
                // The int cast truncates, so an entry of "5.9" counts as 5 feet.
                var feetDesired = (int)float.Parse(heightEntryFeet.Text);
                var inchesDesired = (int)float.Parse(heightEntryInches.Text);

                if (feetDesired != feet || inchesDesired != inches)
                {
                    heightCm = MeasurementHelper.FeetInchesToCentimeters(feetDesired, inchesDesired);
                }

                weightKg = MeasurementHelper.PoundsToKilograms(float.Parse(weightEntry.Text));
            }
        }

        /// <summary>
        /// Validation runs before ApplyChanges, so the parsing inside it only sees entries that
        /// passed the float checks.
        /// </summary>
        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            if (ValidateInput())
            {
                await ApplyChanges();
            }
        }

        private async Task ApplyChanges()
        {
            try
            {
                // The overlay stays up for the whole save; the finally block hides it again after
                // success, the early return on a failed save, or an exception.
                ToggleLoadingState(true);

                App.localDataManager.user.FirstName = firstNameEntry.Text;
                App.localDataManager.user.LastName = lastNameEntry.Text;
                App.localDataManager.user.EmailAddress = emailEntry.Text;
                // Must run before the next two lines so they copy the freshly parsed values; the
                // fields are double and the user properties take float.
                UpdateDataHeightWeight();
                App.localDataManager.user.HeightCm = (float)heightCm;
                App.localDataManager.user.WeightKg = (float)weightKg;
                App.localDataManager.user.MeasurementSystemId = measurementSystemId;
                App.localDataManager.user.LanguageId = languagePicker.SelectedIndex + 1;

                // On a failed save an alert is shown and the page stays open.
                if (!await App.localDataManager.SaveUserChanges())
                {
                    Utils.DisplayAlert(AppResources.SettingsUserDetailsAlertError, AppResources.SettingsUserDetailsAlertUnable2Save, AppResources.SettingsUserDetailsAlertOk);
                    return;
                }

                // SetLanguage takes the 0-based picker index, unlike LanguageId above; the page
                // pops itself only when this call returns false.
                if (!App.instance.SetLanguage(languagePicker.SelectedIndex, true, true))
                {
                    await Navigation.PopAsync();
                }
            }
            finally
            {
                ToggleLoadingState(false);
            }
        }

        /// <summary>
        /// Trims entries in place, then checks fields in a fixed order and stops at the first
        /// failure with its own alert, returning false.
        /// </summary>
        private bool ValidateInput()
        {
            // Trim whitespace from all entry fields
            firstNameEntry.Text = firstNameEntry.Text?.Trim();
            lastNameEntry.Text = lastNameEntry.Text?.Trim();
            emailEntry.Text = emailEntry.Text?.Trim();
            heightEntryCentimeters.Text = heightEntryCentimeters.Text?.Trim();
            heightEntryFeet.Text = heightEntryFeet.Text?.Trim();
            heightEntryInches.Text = heightEntryInches.Text?.Trim();
            heightEntryCentimeters.Text = heightEntryCentimeters.Text?.Trim();
            weightEntry.Text = weightEntry.Text?.Trim();

            // Validate 1st name
            if (string.IsNullOrEmpty(firstNameEntry.Text))
            {
                Utils.DisplayAlert(AppResources.SettingsUserDetailsAlertInvalid1stName, AppResources.SettingsUserDetailsAlertEnterValidName, AppResources.SettingsUserDetailsAlertOk);
                return false;
            }

            // Validate last name
            if (string.IsNullOrEmpty(lastNameEntry.Text))
            {
                Utils.DisplayAlert(AppResources.SettingsUserDetailsAlertInvalidInvalidLastname, AppResources.SettingsUserDetailsAlertEnterValidLastName, AppResources.SettingsUserDetailsAlertOk);
                return false;
            }

            // Validate email address
            if (string.IsNullOrEmpty(emailEntry.Text) || !Utils.ValidEmailFormat(emailEntry.Text))
            {
                Utils.DisplayAlert(AppResources.SettingsUserDetailsAlertInvalidEmail, AppResources.SettingsUserDetailsAlertEnterValidEmail, AppResources.SettingsUserDetailsAlertOk);
                return false;
            }

            // Validate height and weight numeric values
            if (heightEntryCentimeters.IsVisible)
            {
                if (string.IsNullOrEmpty(heightEntryCentimeters.Text) || !float.TryParse(heightEntryCentimeters.Text, out var _))
                {
                    Utils.DisplayAlert(AppResources.SettingsUserDetailsAlertInvalidHeight, AppResources.SettingsUserDetailsAlertEnterValidHeight, AppResources.SettingsUserDetailsAlertOk);
                    return false;
                }
            }
            if (heightEntryFeet.IsVisible)
            {
                if (string.IsNullOrEmpty(heightEntryFeet.Text) || !float.TryParse(heightEntryFeet.Text, out var _))
                {
                    Utils.DisplayAlert(AppResources.SettingsUserDetailsAlertInvalidHeight, AppResources.SettingsUserDetailsAlertEnterValidHeight, AppResources.SettingsUserDetailsAlertOk);
                    return false;
                }
            }
            if (heightEntryInches.IsVisible)
            {
                if (string.IsNullOrEmpty(heightEntryInches.Text) || !float.TryParse(heightEntryInches.Text, out var _))
                {
                    Utils.DisplayAlert(AppResources.SettingsUserDetailsAlertInvalidHeight, AppResources.SettingsUserDetailsAlertEnterValidHeight, AppResources.SettingsUserDetailsAlertOk);
                    return false;
                }
            }
            if (string.IsNullOrEmpty(weightEntry.Text) || !float.TryParse(weightEntry.Text, out var _))
            {
                Utils.DisplayAlert(AppResources.SettingsUserDetailsAlertInvalidWeight, AppResources.SettingsUserDetailsAlertEnterValidWeight, AppResources.SettingsUserDetailsAlertOk);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same numeric checks as ValidateInput but silent, for use while switching units, where an
        /// invalid entry should not raise an alert.
        /// </summary>
        private bool ValidateMeasurements()
        {
            // Validate height and weight numeric values
            if (heightEntryCentimeters.IsVisible)
            {
                if (string.IsNullOrEmpty(heightEntryCentimeters.Text) || !float.TryParse(heightEntryCentimeters.Text, out var _))
                {
                    return false;
                }
            }
            if (heightEntryFeet.IsVisible)
            {
                if (string.IsNullOrEmpty(heightEntryFeet.Text) || !float.TryParse(heightEntryFeet.Text, out var _))
                {
                    return false;
                }
            }
            if (heightEntryInches.IsVisible)
            {
                if (string.IsNullOrEmpty(heightEntryInches.Text) || !float.TryParse(heightEntryInches.Text, out var _))
                {
                    return false;
                }
            }
            if (string.IsNullOrEmpty(weightEntry.Text) || !float.TryParse(weightEntry.Text, out var _))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both the overlay and the spinner follow the single flag so they cannot get out of step.
        /// </summary>
        private void ToggleLoadingState(bool isLoading)
        {
            loadingOverlay.IsVisible = isLoading;
            loadingSpinner.IsRunning = isLoading;
        }

        private async void ViewTerms_Tapped(object sender, EventArgs e)
        {
            // Opens the terms text in a pushed page, so the back action returns here.
            await Navigation.PushAsync(new WebViewPage(null, AppResources.TermsOfUse, AppResources.SettingsTermsTitle));
        }

        /// <summary>
        /// If the entries parse, they are read into the cm/kg fields using the old unit before the
        /// switch; if not, the typed text is dropped and the last stored values are shown converted
        /// to the new unit.
        /// </summary>
        private void ChangeMeasurementSystem(int measurementSystemId)
        {
            if (ValidateMeasurements())
            {
                UpdateDataHeightWeight();
            }

            // Assigned only after UpdateDataHeightWeight, which has to parse the entries in the
            // unit they were typed in.
            this.measurementSystemId = measurementSystemId;
            UpdateDisplayHeightWeight();
        }

        private void radioMetric_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged fires for the button losing its check as well, so without this guard
            // one switch would run ChangeMeasurementSystem twice, the second time with the old
            // system.
            if (e.Value) // Only act when it's checked (not unchecked)
            {
                ChangeMeasurementSystem((int)MeasurementSystem.Metric);
            }
        }
        private void radioImperial_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value) // Only act when it's checked (not unchecked)
            {
                ChangeMeasurementSystem((int)MeasurementSystem.Imperial);
            }
        }

        /// <summary>
        /// Tapping has no guard, so tapping the system already shown re-reads and redraws the
        /// current values in the same unit.
        /// </summary>
        private void Metric_Tapped(object sender, EventArgs e)
        {
            ChangeMeasurementSystem((int)MeasurementSystem.Metric);
        }

        /// <summary>
        /// Same path as the imperial radio button, without the checked filter.
        /// </summary>
        private void Imperial_Tapped(object sender, EventArgs e)
        {
            ChangeMeasurementSystem((int)MeasurementSystem.Imperial);
        }
    }
}
