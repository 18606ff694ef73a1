using Xamarin.Forms;

namespace obroza.Controls
{
    /// <summary>
    /// Shows a GIF embedded in this assembly, named by its resource ID, and plays it on demand.
    /// </summary>
    public class AnimatedGif : Image
    {
        public static readonly BindableProperty ResourceIDProperty = BindableProperty.Create(nameof(ResourceID), typeof(string), typeof(AnimatedGif), null,
            propertyChanged: (bindable, oldValue, newValue) => ((AnimatedGif)bindable).Source = ImageSource.FromResource((string)newValue, typeof(AnimatedGif).Assembly));

        public string ResourceID
        {
            get { return (string)GetValue(ResourceIDProperty); }
            set { SetValue(ResourceIDProperty, value); }
        }

        public void Start()
        {
            IsAnimationPlaying = true;
        }

        public void Stop()
        {
            IsAnimationPlaying = false;
        }
    }
}
