// Stand-in for the SkiaSharp.Views.Forms package: a canvas view that paints into a raster surface.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    /// <summary>
    /// A view whose PaintSurface handler draws on an off-screen surface of the view's size in
    /// pixels (a default size while it has none).
    /// </summary>
    public class SKCanvasView : View
    {
        private const int DefaultSize = 300;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            // Pixels per unit, as the platform's Device.Info gives them.
            double scale = Device.Info.ScalingFactor;
            int width = Width > 0 ? (int)Math.Ceiling(Width * scale) : DefaultSize;
            int height = Height > 0 ? (int)Math.Ceiling(Height * scale) : DefaultSize;
            var info = new SKImageInfo(width, height);

            using (SKSurface surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }
    }
}
