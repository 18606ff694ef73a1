/*
 * Turns a DateTime into display text in three forms: short date, abbreviated month with day and
 * year, and short time. It is registered with Xamarin.Forms DependencyService as the
 * IDeviceDateTimeService implementation.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using obroza.Helpers;
using obroza.Interfaces;

[assembly: Dependency(typeof(DeviceDateTimeService))]
namespace obroza.Helpers
{
    /// <summary>
    /// Formats dates and times in the current culture, the device's regional settings.
    /// </summary>
    public class DeviceDateTimeService : IDeviceDateTimeService
    {
        public string ConvertToDeviceShortDateFormat(DateTime inputDateTime)
        {
            return inputDateTime.ToString("d", CultureInfo.CurrentCulture);
        }

        public string ConvertToDeviceMediumDateFormat(DateTime inputDateTime)
        {
            // The fixed pattern keeps the month, day, year order in every culture; only the month
            // abbreviation is localized.
            return inputDateTime.ToString("MMM d, yyyy", CultureInfo.CurrentCulture);
        }

        public string ConvertToDeviceTimeFormat(DateTime inputDateTime)
        {
            return inputDateTime.ToString("t", CultureInfo.CurrentCulture);
        }
    }
}
