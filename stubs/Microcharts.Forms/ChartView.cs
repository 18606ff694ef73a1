// Stand-in for the Microcharts.Forms package: the Forms view that holds a chart.
using Xamarin.Forms;

namespace Microcharts.Forms
{
    /// <summary>
    /// A view showing Chart; it keeps the chart for whoever reads the screen.
    /// </summary>
    public class ChartView : View
    {
        public static readonly BindableProperty ChartProperty =
            BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView));

        public Chart Chart
        {
            get => (Chart)GetValue(ChartProperty);
            set => SetValue(ChartProperty, value);
        }
    }
}
