/*
 * Collects a new user's name, height and weight during registration, lets them enter the
 * measurements in metric or imperial units, and submits the profile to the backend. The page
 * stores height and weight in heightCm and weightKg. Switching systems first reads the visible
 * entries into those fields using the old system, then rewrites the entries from the fields in the
 * new system and moves gridMain to the matching visual state. On Next the input is validated with
 * alerts, the latest entries are read into the fields again, and the values are copied onto
 * App.localDataManager.user before FinalizeNewUser is awaited.
 */
using obroza.Classes;
using obroza.Controls;
using obroza.Helpers;
using obroza.Resources.Localization;
using System;
using Xamarin.Forms;

namespace obroza.Views
{
    public partial class CreateProfilePage : ContentPage
    {
        /// <summary>
        /// The unit system the entries are currently shown in. UpdateDataHeightWeight reads it to
        /// decide how to parse them, so it must still hold the old system while a switch reads the
        /// entries.
        /// </summary>
        private int measurementSystemId = (int)MeasurementSystem.Metric;
        /// <summary>
        /// Height and weight are kept only in centimeters and kilograms, whatever the display
        /// system. They stay 0 until valid entries are first read.
        /// </summary>
        private double heightCm;
        private double weightKg;

        public CreateProfilePage()
        {
            InitializeComponent();
            // Writes the entries from the fields in metric form. If the entries don't yet parse,
            // the fields remain 0 and the entries show 0 to one decimal.
            ChangeMeasurementSystem((int)MeasurementSystem.Metric);
        }

        private async void OnNextButtonClickedAsync(object sender, EventArgs e)
        {
            ToggleLoadingState(true);

            // On invalid input ValidInput has already shown an alert, so control just falls
            // through to hiding the overlay.
            if (ValidInput())
            {
                App.localDataManager.user.UserName = userNameEntry.Text;
                // Reads the entries again so edits made since the last unit switch reach the
                // fields. This relies on ValidInput having confirmed they parse, because
                // UpdateDataHeightWeight uses float.Parse.
                UpdateDataHeightWeight();
                App.localDataManager.user.HeightCm = (float)heightCm;
                App.localDataManager.user.WeightKg = (float)weightKg;
                App.localDataManager.user.MeasurementSystemId = measurementSystemId;

                // On true, the activity settings history is recorded before the main tabbed page
                // replaces this page as the app's root.
                if (await App.backendManager.FinalizeNewUser(App.localDataManager.user))
                {
                    await App.localDataManager.RecordActivitySettingsHistory();
                    App.instance.MainPage = new MainTabbedPage();
                }
                else
                {
                    Utils.DisplayAlert(AppResources.RegistrationStage3CreateProfileAlertSomethingWentWrong,
                        AppResources.RegistrationStage3CreateProfileAlertUnableCreateUser,
                        AppResources.RegistrationStage3CreateProfileAlertOk);
                }
            }

            // Runs on every path that returns normally, including validation failure and backend
            // failure.
            ToggleLoadingState(false);
        }

        private bool ValidInput()
        {
            // Trimmed text is written back to the entries, so surrounding spaces leave both the
            // screen and the values parsed below. A null Text stays null.
            userNameEntry.Text = userNameEntry.Text?.Trim();
            heightEntryCentimeters.Text = heightEntryCentimeters.Text?.Trim();
            heightEntryFeet.Text = heightEntryFeet.Text?.Trim();
            heightEntryInches.Text = heightEntryInches.Text?.Trim();
            weightEntry.Text = weightEntry.Text?.Trim();

            if (string.IsNullOrEmpty(userNameEntry.Text))
            {
                Utils.DisplayAlert(AppResources.RegistrationStage3CreateProfileAlertInvalidUser,
                    AppResources.RegistrationStage3CreateProfileAlertEnterValidUser,
                    AppResources.RegistrationStage3CreateProfileAlertOk);
                return false;
            }

            // Only visible height entries are required, so the entries the current layout shows
            // decide which must parse. Parsing follows the current culture's number format.
            if (heightEntryCentimeters.IsVisible)
            {
                if (string.IsNullOrEmpty(heightEntryCentimeters.Text) ||
                    !float.TryParse(heightEntryCentimeters.Text, out _))
                {
                    Utils.DisplayAlert(AppResources.RegistrationStage3CreateProfileAlertInvalidHeight,
                        AppResources.RegistrationStage3CreateProfileAlertEnterValidHeight,
                        AppResources.RegistrationStage3CreateProfileAlertOk);
                    return false;
                }
            }

            if (heightEntryFeet.IsVisible)
            {
                if (string.IsNullOrEmpty(heightEntryFeet.Text) ||
                    !float.TryParse(heightEntryFeet.Text, out _))
                {
                    Utils.DisplayAlert(AppResources.RegistrationStage3CreateProfileAlertInvalidHeight,
                        AppResources.RegistrationStage3CreateProfileAlertEnterValidHeight,
                        AppResources.RegistrationStage3CreateProfileAlertOk);
                    return false;
                }
            }

            if (heightEntryInches.IsVisible)
            {
                if (string.IsNullOrEmpty(heightEntryInches.Text) ||
                    !float.TryParse(heightEntryInches.Text, out _))
                {
                    Utils.DisplayAlert(AppResources.RegistrationStage3CreateProfileAlertInvalidHeight,
                        AppResources.RegistrationStage3CreateProfileAlertEnterValidHeight,
                        AppResources.RegistrationStage3CreateProfileAlertOk);
                    return false;
                }
            }

            // Weight has a single entry and is required in both systems.
            if (string.IsNullOrEmpty(weightEntry.Text) ||
                !float.TryParse(weightEntry.Text, out _))
            {
                Utils.DisplayAlert(AppResources.RegistrationStage3CreateProfileAlertInvalidWeight,
                    AppResources.RegistrationStage3CreateProfileAlertEnterValidWeight,
                    AppResources.RegistrationStage3CreateProfileAlertOk);
                return false;
            }

            return true;
        }

        private void ToggleLoadingState(bool isLoading)
        {
            loadingOverlay.IsVisible = isLoading;
            loadingSpinner.IsRunning = isLoading;
        }

        /// <summary>
        /// Converts the entries into the metric fields using the system in measurementSystemId.
        /// Callers must ensure the entries parse, because float.Parse throws otherwise.
        /// </summary>
        private void UpdateDataHeightWeight()
        {
            if (measurementSystemId == (int)MeasurementSystem.Metric)
            {
                weightKg = float.Parse(weightEntry.Text);
                heightCm = float.Parse(heightEntryCentimeters.Text);
            }
            else
            {
                // Recomputes the feet and inches UpdateDisplayHeightWeight would have shown for
                // the stored height. heightCm is rebuilt only when the user changed them, so a
                // height such as 180.3 cm survives a metric-imperial-metric round trip instead of
                // being replaced by the whole-inch value.
                MeasurementHelper.CentimetersToFeetInches(heightCm, out int feet, out int inches);
                // The cast truncates toward zero, so an entry of 5.9 counts as 5 feet.
                int changedFeet = (int)float.Parse(heightEntryFeet.Text);
                int changedInches = (int)float.Parse(heightEntryInches.Text);
                if (changedFeet != feet || changedInches != inches)
                {
                    heightCm = MeasurementHelper.FeetInchesToCentimeters(changedFeet, changedInches);
                }

                // Unlike height, weight is always reconverted from the displayed pounds, which
                // were rounded to one decimal.
                weightKg = MeasurementHelper.PoundsToKilograms(float.Parse(weightEntry.Text));
            }
        }

        private void ProfilePhotoControl_OnStartUpdating(object sender, EventArgs e)
        {
            ToggleLoadingState(true);
        }

        private void ProfilePhotoControl_OnEndUpdating(object sender, EventArgs e)
        {
            ToggleLoadingState(false);
        }

        private void UpdateDisplayHeightWeight()
        {
            bool metric = measurementSystemId == (int)MeasurementSystem.Metric;
            if (metric)
            {
                // F1 rounds to one decimal in the current culture, the same culture float.Parse
                // uses when the text is read back.
                heightEntryCentimeters.Text = heightCm.ToString("F1");
                weightEntry.Text = weightKg.ToString("F1");
            }
            else
            {
                MeasurementHelper.CentimetersToFeetInches(heightCm, out int feet, out int inches);
                heightEntryFeet.Text = feet.ToString();
                heightEntryInches.Text = inches.ToString();
                weightEntry.Text = MeasurementHelper.KilogramsToPounds(weightKg).ToString("F1");
            }

            VisualStateManager.GoToState(gridMain, metric ? "Metric" : "Imperial");
        }

        /// <summary>
        /// Order matters: the entries are read while measurementSystemId still names the old
        /// system, and only then is the new system stored and displayed. When the entries don't
        /// parse, the last stored values are shown instead and the invalid text is discarded.
        /// </summary>
        private void ChangeMeasurementSystem(int measurementSystemId)
        {
            if (ValidateMeasurements())
            {
                UpdateDataHeightWeight();
            }

            this.measurementSystemId = measurementSystemId;
            UpdateDisplayHeightWeight();
            VisualStateManager.GoToState(gridMain, measurementSystemId == (int)MeasurementSystem.Metric ? "Metric" : "Imperial");
        }

        /// <summary>
        /// Check that the user's height and weight entries are all valid floats; no extra checks added
        /// (e.g., don't check bounds like 100cm < height < 300cm, as this will muddle things with user prompts alerting them
        /// of invalid entries.)
        /// </summary>
        private bool ValidateMeasurements()
        {
            // Same visibility-driven checks as ValidInput, but without trimming or alerts, since
            // this runs silently on each unit switch.
            if (heightEntryCentimeters.IsVisible)
            {
                if (string.IsNullOrEmpty(heightEntryCentimeters.Text) ||
                    !float.TryParse(heightEntryCentimeters.Text, out _))
                {
                    return false;
                }
            }

            if (heightEntryFeet.IsVisible)
            {
                if (string.IsNullOrEmpty(heightEntryFeet.Text) ||
                    !float.TryParse(heightEntryFeet.Text, out _))
                {
                    return false;
                }
            }

            if (heightEntryInches.IsVisible)
            {
                if (string.IsNullOrEmpty(heightEntryInches.Text) ||
                    !float.TryParse(heightEntryInches.Text, out _))
                {
                    return false;
                }
            }

            if (string.IsNullOrEmpty(weightEntry.Text) ||
                !float.TryParse(weightEntry.Text, out _))
            {
                return false;
            }

            return true;
        }

        private void radioMetric_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged also fires for the radio being unchecked, so only the newly checked
            // one triggers the switch.
            if (e.Value)
            {
                ChangeMeasurementSystem((int)MeasurementSystem.Metric);
            }
        }

        private void radioImperial_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                ChangeMeasurementSystem((int)MeasurementSystem.Imperial);
            }
        }


        private void Metric_Tapped(object sender, EventArgs e)
        {
            // Runs even if metric is already active, which re-reads the entries and rewrites them
            // in one-decimal form.
            ChangeMeasurementSystem((int)MeasurementSystem.Metric);
        }

        private void Imperial_Tapped(object sender, EventArgs e)
        {
            // When imperial is already active, re-reading feet and inches rebuilds heightCm only
            // if they were edited.
            ChangeMeasurementSystem((int)MeasurementSystem.Imperial);
        }
    }
}
