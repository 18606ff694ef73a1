/*
 * Declares the display data an activity-feed entry exposes, which Session implements. It also
 * declares a Task-returning event-handler delegate that callers can await.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace obroza.Classes
{
    public delegate Task AsyncEventHandler(object sender, EventArgs e);

    public interface IActivityFeedEvent
    {
        string Title { get; }
        string Subtitle { get; }
        DateTime DateAndTime { get; }
        string Color { get; }
        Color BackgroundColor { get; }
        string IconSource { get; }
    }
}
