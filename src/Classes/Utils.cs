using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Collections.Generic;
using obroza.Resources.Localization;
using System.Threading.Tasks;
using obroza.Views;
using Rg.Plugins.Popup.Services;

namespace obroza.Classes
{
    public static class Utils
    {
        public static Random random;

        public static string DayOfTheWeekLocalised(string dow)
        {
            switch(dow)
            {
                case "Monday": return AppResources.SettingsGoalsWeekdayMonday;
                case "Tuesday": return AppResources.SettingsGoalsWeekdayTuesday;
                case "Wednesday": return AppResources.SettingsGoalsWeekdayWednesday;
                case "Thursday": return AppResources.SettingsGoalsWeekdayThursday;
                case "Friday": return AppResources.SettingsGoalsWeekdayFriday;
                case "Saturday": return AppResources.SettingsGoalsWeekdaySaturday;
                case "Sunday": return AppResources.SettingsGoalsWeekdaySunday;
            }
            return "";
        }

        /// <summary>
        /// Wraps a value into the range from minIncl up to but not including maxExcl. For example,
        /// value 9 in the range 0 to 7 gives 2, and -1 gives 6. maxExcl must be greater than
        /// minIncl, or the loops never end.
        /// </summary>
        public static int ClampToCircularRange(int value, int minIncl, int maxExcl)

        {
            int range = maxExcl - minIncl;

            while (value < minIncl)
                value += range;

            while (value >= maxExcl)
                value -= range;

            return value;
        }

        public static double CurrentTimeInSeconds()
        {
            // Seconds since the Unix epoch, fractional, measured from UTC.
            return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// Strips every whitespace character, and null becomes an empty string.
        /// </summary>
        public static string RemoveWhiteSpace(string s)
        {
            if (s != null)
            {
                return System.Text.RegularExpressions.Regex.Replace(s, @"\s+", "");
            }
            else return "";
        }

        public static bool ValidEmailFormat(string email)
        {
            if (email == null || email.Length == 0) { return false; }
            var domains = email.Split('.');
            if (domains[domains.Length - 1].Length < 2) { return false; }
            // The local part may not start or end with a dot or contain two dots in a row. Domain
            // labels start with a letter and cannot end with a hyphen.
            var regex = new System.Text.RegularExpressions.Regex(@"^[-!#$%&'*+/0-9=?A-Z^_a-z{|}~](\.?[-!#$%&'*+/0-9=?A-Z^_a-z{|}~])*@[a-zA-Z](-?[a-zA-Z0-9])*(\.[a-zA-Z](-?[a-zA-Z0-9])*)+$");
            return regex.IsMatch(email);
        }

        /// <summary>
        /// Generates a psuedo random integer between the start inclusive and end exclusive 
        /// integers.
        /// </summary>
        /// <returns>Random integer between start inclusive and end exclusive intger params. </returns>
        /// <param name="startIncl">Starting number, inclusive </param>
        /// <param name="endExcl">Ending number, exclusive </param>
        public static int RandomRange(int startIncl, int endExcl)
        {
            // The random object is required to generate better random ints per call. 
            // Random was instantiated per the scope of the function. 
            // This caused the int outputs to be constant per range, 
            // as the time seed of the random object was overwritten per call. 
            if (Utils.random == null)
            {
                // Lazy creation is not thread-safe, and Random itself is not safe for concurrent
                // calls.
                Utils.random = new Random();
            }
            return Utils.random.Next(startIncl, endExcl);
        }

        /// <summary>
        /// Whole days from start to end, both included and with time of day dropped. It returns an
        /// empty list when start is after end.
        /// </summary>
        public static List<DateTime> GetDateRange(DateTime startIncl, DateTime endIncl)
        {
            List<DateTime> dates = new List<DateTime>();
            for (DateTime i = startIncl.Date; i <= endIncl.Date; i = i.AddDays(1))
            {
                dates.Add((i).Date);
            }
            return dates;
        }
        
        // Returns a value corresponding to the respective proportion of the screens width in dip pixels
        // Must be called within an activity context
        // @param: float global proportion, from 0 (0%) to 1 (100%)
        // @return: int Global width in dip pixels
        public static int ScreenWidthProportionInDIPixels(float proportionalWidth)
        {
            // Width is truncated to whole pixels before it is scaled. For example, 1080 px × 0.5 /
            // 2.0 gives 270.
            return ((int)((int)Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width
            * proportionalWidth / DeviceDisplay.MainDisplayInfo.Density));
        }

        // Returns a value corresponding to the respective proportion of the screens height in dip pixels
        // Must be called within an actitity context
        // @param: float global proportion, from 0 (0%) to 1 (100%)
        // @return: int Global height in dip pixels
        public static int ScreenHeightProportionInDIPixels(float proportionalHeight)
        {
            return ((int)((int)Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height
            * proportionalHeight / DeviceDisplay.MainDisplayInfo.Density));
        }

        public static void DisplayAlert(string heading, string body, string button)
        {
            // Fire-and-forget, so the popup is pushed on the UI thread and callers cannot await
            // it.
            Device.BeginInvokeOnMainThread(async () => {
                await DisplayAlertAsync(heading, body, button);
            });
        }

        public static async Task<OkPopup> DisplayAlertAsync(string heading, string body, string button)
        {
            OkPopup popup = new OkPopup(body, (Xamarin.Forms.Color)Application.Current.Resources["SettingsPrimary"], heading, button);
            await PopupNavigation.Instance.PushAsync(popup, true);
            return popup;
        }

        public static async Task DisplayAlertWaitForCloseAsync(string heading, string body, string button)
        {
            OkPopup popup = await Utils.DisplayAlertAsync(heading, body, button);
            // Completes only once the user dismisses the popup.
            await popup.PopupClosedTask;
        }

        public static async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission) where T : Xamarin.Essentials.Permissions.BasePermission
        {
            PermissionStatus status = await permission.CheckStatusAsync();
            if (status == PermissionStatus.Granted)
                return status;

            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Prompt the user to turn on in settings
                // On iOS once a permission has been denied it may not be requested again from the application
                return status;
            }

            // Requests the permission on Android, and on iOS only when it has not been denied.
            status = await permission.RequestAsync();
            return status;
        }

    }
}
