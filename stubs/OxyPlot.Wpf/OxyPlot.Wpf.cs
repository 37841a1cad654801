// Stand-in for OxyPlot.Wpf, which no registry here serves. Only what the utility uses: a PlotView that
// shows a PlotModel (drawn to a picture by OxyPlot.SkiaSharp whenever the model is invalidated or the
// view resized) and a PngExporter, both handing the drawing on to OxyPlot.SkiaSharp.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PngExporter
    {
        public int Width { get; set; } = 800;
        public int Height { get; set; } = 600;

        public void Export(IPlotModel model, Stream stream)
        {
            new OxyPlot.SkiaSharp.PngExporter { Width = this.Width, Height = this.Height }.Export(model, stream);
        }
    }

    public class PlotView : Border, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(PlotModel),
            typeof(PlotView), new PropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged((PlotModel)e.OldValue)));

        private readonly Image image = new Image();

        public PlotView()
        {
            this.Child = this.image;
            this.SizeChanged += (s, e) => this.InvalidatePlot(false);
        }

        public PlotModel Model
        {
            get { return (PlotModel)this.GetValue(ModelProperty); }
            set { this.SetValue(ModelProperty, value); }
        }

        public PlotModel ActualModel { get { return this.Model; } }
        Model IView.ActualModel { get { return this.Model; } }
        public IPlotController ActualController { get { return null; } }
        IController IView.ActualController { get { return null; } }
        public OxyRect ClientArea { get { return new OxyRect(0, 0, this.ActualWidth, this.ActualHeight); } }

        private void OnModelChanged(PlotModel old)
        {
            if (old != null)
                ((IPlotModel)old).AttachPlotView(null);
            if (this.Model != null)
                ((IPlotModel)this.Model).AttachPlotView(this);
            this.InvalidatePlot(true);
        }

        /// <summary>
        /// Draws the model again on the UI thread; the model may be changed from any thread.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            // The updateData flag is not used: OxyPlot.Wpf hands it on to the model's update,
            // while here each redraw is a full PNG export at the view's current size.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var model = this.Model;
                if (model == null || this.ActualWidth < 1 || this.ActualHeight < 1)
                    return;
                var stream = new MemoryStream();
                lock (model.SyncRoot)
                    new PngExporter { Width = (int)this.ActualWidth, Height = (int)this.ActualHeight }.Export(model, stream);
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = new MemoryStream(stream.ToArray());
                bitmap.EndInit();
                this.image.Source = bitmap;
            }));
        }

        /// <summary>
        /// These calls do nothing and ActualController is null, so unlike OxyPlot.Wpf this view has
        /// no tracker, zooming, panning or clipboard copy.
        /// </summary>
        public void HideTracker() { }
        public void HideZoomRectangle() { }
        public void SetClipboardText(string text) { }
        public void SetCursorType(CursorType cursorType) { }
        public void ShowTracker(TrackerHitResult trackerHitResult) { }
        public void ShowZoomRectangle(OxyRect rectangle) { }
    }
}
