// Stand-in for the Rg.Plugins.Popup package: the page type shown over the app by PopupNavigation.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A content page shown on top of the app's pages; PopupNavigation sends it Appearing and
    /// Disappearing as it is pushed and popped.
    /// </summary>
    public class PopupPage : ContentPage
    {
    }
}
