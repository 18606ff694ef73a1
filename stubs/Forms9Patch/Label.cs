// Stand-in for the Forms9Patch package's Label: a Xamarin.Forms Label that keeps the number of
// lines it may wrap to (0 for no limit); nothing fits or draws text here.
using Xamarin.Forms;

namespace Forms9Patch
{
    public class Label : Xamarin.Forms.Label
    {
        public static readonly BindableProperty LinesProperty = BindableProperty.Create(nameof(Lines), typeof(int), typeof(Label), 0);

        public int Lines
        {
            get { return (int)GetValue(LinesProperty); }
            set { SetValue(LinesProperty, value); }
        }
    }
}
