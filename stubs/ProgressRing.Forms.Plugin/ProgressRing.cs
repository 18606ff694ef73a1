// Stand-in for the ProgressRing.Forms.Plugin package: a ring showing progress; nothing is drawn.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ProgressRingControl.Forms.Plugin
{
    /// <summary>
    /// A ring filled to Progress (0 to 1) in RingProgressColor over RingBaseColor.
    /// </summary>
    public class ProgressRing : View
    {
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressRing), 0d);

        public static readonly BindableProperty RingThicknessProperty =
            BindableProperty.Create(nameof(RingThickness), typeof(double), typeof(ProgressRing), 5d);

        public static readonly BindableProperty RingBaseColorProperty =
            BindableProperty.Create(nameof(RingBaseColor), typeof(Color), typeof(ProgressRing), Color.Gray);

        public static readonly BindableProperty RingProgressColorProperty =
            BindableProperty.Create(nameof(RingProgressColor), typeof(Color), typeof(ProgressRing), Color.Blue);

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public double RingThickness
        {
            get => (double)GetValue(RingThicknessProperty);
            set => SetValue(RingThicknessProperty, value);
        }

        public Color RingBaseColor
        {
            get => (Color)GetValue(RingBaseColorProperty);
            set => SetValue(RingBaseColorProperty, value);
        }

        public Color RingProgressColor
        {
            get => (Color)GetValue(RingProgressColorProperty);
            set => SetValue(RingProgressColorProperty, value);
        }

        /// <summary>
        /// Animates Progress to value over length milliseconds; the task gives true if the
        /// animation was cancelled.
        /// </summary>
        public Task<bool> ProgressTo(double value, uint length, Easing easing)
        {
            var done = new TaskCompletionSource<bool>();
            var animation = new Animation(v => Progress = v, Progress, value, easing);
            animation.Commit(this, nameof(ProgressTo), 16, length, finished: (v, cancelled) => done.TrySetResult(cancelled));
            return done.Task;
        }
    }
}
