/*
 * Shows a modal message popup with an optional heading and button label, and lets callers await
 * its dismissal. Appearing creates a fresh completion source, and disappearing raises OnClose and
 * completes it with true.
 */
using System;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obroza.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class OkPopup : PopupPage
  {
    private TaskCompletionSource<bool> taskCompletionSource;
    public event EventHandler OnClose;

    /// <summary>
    /// Read this only after the popup has appeared, because the completion source is created in
    /// OnAppearing.
    /// </summary>
    public Task<bool> PopupClosedTask { get { return taskCompletionSource.Task; } }

    public OkPopup(string text, Color buttonColor, string heading = null, string buttonText = null)
    {
      InitializeComponent();

      labelText.Text = text;
      okButton.BackgroundColor = buttonColor;

      if (!String.IsNullOrWhiteSpace(heading))
      {
        labelHeading.Text = heading;
        labelHeading.IsVisible = true;
      }

      if (!String.IsNullOrWhiteSpace(buttonText))
      {
        okButton.Text = buttonText;
      }
    }

    /// <summary>
    /// Popping the popup leads to OnDisappearing, which signals closure.
    /// </summary>
    private async void okButton_Clicked(object sender, EventArgs e)
    {
      await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      taskCompletionSource = new TaskCompletionSource<bool>();
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
      // Handlers run on a thread-pool thread, not the UI thread.
      Task.Run(() => OnClose?.Invoke(this, EventArgs.Empty));
      taskCompletionSource.SetResult(true);
    }
  }
}
