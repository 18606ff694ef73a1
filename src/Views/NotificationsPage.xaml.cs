/*
 * Code-behind for a page whose one switch shows the saved notification preference from the shared
 * App instance and writes each change back.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        public NotificationsPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates toggleSwitch.
            toggleSwitch.IsToggled = App.instance.GetNotificationPreference();
        }

        protected void OnToggled(object sender, ToggledEventArgs e)
        {
            App.instance.SetNotificationPreference(e.Value);
        }
    }
}
