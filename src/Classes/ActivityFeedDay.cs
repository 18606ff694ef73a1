/*
 * Groups the activity feed events of one calendar day and supplies that day's heading and
 * background colour. Today and yesterday get localized labels, and other days get a medium date in
 * the device format. Only today takes the darker background resource.
 */
using obroza.Interfaces;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace obroza.Classes
{
    /// <summary>
    /// Being a list itself, the day is its own event collection, so Events returns this same
    /// instance.
    /// </summary>
    public class ActivityFeedDay: List<IActivityFeedEvent>
    {
        public DateTime Date { get; set; }
        public List<IActivityFeedEvent> Events { get { return this; } }

        public string Heading
        {
            get
            {
                if (Date.Date == DateTime.Today)
                {
                    return Resources.Localization.AppResources.ActivityFeedToday;
                }
                else if (Date.Date == DateTime.Today.AddDays(-1))
                {
                    return Resources.Localization.AppResources.ActivityFeedYesterday;
                }
                else
                {
                    // With no registered date-time service, the null-conditional call leaves the
                    // heading null.
                    return DependencyService.Get<IDeviceDateTimeService>()?.ConvertToDeviceMediumDateFormat(Date);
                }
            }
        }

        public Color BackgroundColor
        {
            get
            {
                if (Date.Date == DateTime.Today)
                {
                    return (Color)Application.Current.Resources["DarkerBackgroundColor"];
                }
                else
                {
                    return (Color)Application.Current.Resources["AppBackgroundColor"];
                }
            }
        }
    }
}
