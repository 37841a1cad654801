/*
 * Polls one device for status at a fixed interval and shows the results. MonitorCommandExec
 * toggles a DispatcherTimer, and each tick fetches an OppdStatus on a worker thread. RefreshPlot
 * then appends the sample to nine OxyPlot line series, publishes it as LatestPlot to drive the
 * alert visibility properties, and adds a line to MonitorLog. Samples are also buffered in
 * PlotList and, when CSV saving is on, appended to CsvFile every SamplingCount samples and again
 * when monitoring stops or fails. Interval, unit, CSV options and latest-view tracking read and
 * write straight through Settings.Default. Client and Current must be set from outside before
 * monitoring starts.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using BELTEDOR.OPPD_IO;
using System.IO;
using System.Threading;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Net;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using Microsoft.Win32;
using CsvHelper;
using System.Windows;
using BELTEDOR.Oppd30eUtility.Properties;
using System.Threading.Tasks;
using BELTEDOR.Oppd30eUtility.View;

namespace BELTEDOR.Oppd30eUtility.ViewModel
{
    /// <summary>
    /// Errors, notifications and the CSV overwrite question go out only through the inherited
    /// MessengerInstance, so they reach the user through whatever recipient is registered on that
    /// messenger.
    /// </summary>
    public class MonitorControlViewModel : ViewModelBase
    {

        /// <summary>
        /// Every tick reads Client.IsBusy and calls GetStatus on it, and nothing here assigns it,
        /// so it has to be set before the timer first fires.
        /// </summary>
        public OppdClient Client;
        /// <summary>
        /// Its Interval is set only in MonitorCommandExec, so changing Interval or SamplingIndex
        /// while monitoring takes effect at the next start.
        /// </summary>
        private DispatcherTimer monitorTimer;
        /// <summary>
        /// Raised with null event args once per start, after the axis is reset and just before the
        /// first immediate sample is taken.
        /// </summary>
        public event EventHandler PreviewClient;

        public MonitorControlViewModel()
        {
            MonitorCommand = new RelayCommand(MonitorCommandExec);
            // DialogEvent starts unsignalled, and MonitorCommandExec resets it again before each
            // overwrite question.
            monitorTimer = new DispatcherTimer();
            monitorTimer.Tick += monitorTimer_Tick;
            WritePngCommand = new RelayCommand(WritePngCommandExec);
            OpenFlyoutCommand = new RelayCommand(OpenFlyoutCommandExec);
            SelectCsvFileCommand = new RelayCommand(SelectCsvFileCommandExec);
            MonitorHelpCommand = new RelayCommand(MonitorHelpCommandExec);
            DialogEvent = new ManualResetEvent(false);
            // Capacity is one CSV batch, since PlotList is flushed and cleared each time
            // SamplingCount samples accumulate.
            PlotList = new List<OppdStatus>(Settings.Default.SamplingCount);
            InitializePlotModel();
        }
        /// <summary>
        /// Raised with null args on every assignment to IsMonitoring, including assignments that
        /// leave the value unchanged.
        /// </summary>
        public event EventHandler IsMonitoringChanged;

        /// <summary>
        /// Device being monitored: GetIpAddress supplies the endpoint for each status request, and
        /// IpAddress is passed into each report line. Starting while it is null reports the
        /// NotFoundClient error.
        /// </summary>
        private OppdClass _Current;
        public OppdClass Current
        {
            get { return _Current; }
            set { _Current = value; }
        }

        private bool _ClientReady = true;
        /// <summary>
        /// Reads as true while monitoring regardless of the stored flag, so ticks keep polling even
        /// if _ClientReady is cleared mid-run. The setter raises change only for this property, not
        /// when IsMonitoring flips.
        /// </summary>
        public bool IsClientReady
        {
            get { return _ClientReady || IsMonitoring; }
            set
            {
                _ClientReady = value;
                RaisePropertyChanged(() => IsClientReady);
            }
        }

        public RelayCommand MonitorCommand
        {
            get;
            private set;
        }

        private bool _IsMonitoring;
        /// <summary>
        /// Setting it also refreshes MonitoringButtonText, whose text is derived from this flag.
        /// </summary>
        public bool IsMonitoring
        {
            get { return _IsMonitoring; }
            set
            {
                _IsMonitoring = value;
                RaisePropertyChanged(() => IsMonitoring);
                RaisePropertyChanged(() => MonitoringButtonText);
                if (IsMonitoringChanged != null)
                {
                    IsMonitoringChanged(this, null);
                }
            }
        }

        /// <summary>
        /// This pair turns the messenger's callback-style overwrite question into something
        /// MonitorCommandExec can await: the callback stores the answer and then signals the event.
        /// </summary>
        private ManualResetEvent DialogEvent;
        private MessageDialogResult DialogResult;

        /// <summary>
        /// Callback handed to the dialog message. DialogResult is written before Set so that the
        /// waiting task sees the answer once WaitOne returns.
        /// </summary>
        private void WaitingForDialog(MessageDialogResult result)
        {
            DialogResult = result;
            DialogEvent.Set();
        }

        /// <summary>
        /// Maps the unit combo index to a duration, with cases in the same order as the items in
        /// SamplingUnitSource. For example, interval 5 with index 1 gives five minutes, and an
        /// index outside 0 to 3 throws ArgumentOutOfRangeException.
        /// </summary>
        private TimeSpan GetTimeSpanByUnit(double interval, int index)
        {
            switch (index)
            {
                case 0:
                    return TimeSpan.FromSeconds(interval);
                case 1:
                    return TimeSpan.FromMinutes(interval);
                case 2:
                    return TimeSpan.FromHours(interval);
                case 3:
                    return TimeSpan.FromDays(interval);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// While running, a call stops the timer and flushes. Otherwise it checks the device and
        /// CSV target, resets buffers and axis, takes one sample at once and starts the timer. Any
        /// exception, including the missing-device one thrown below, is reported through the
        /// messenger rather than propagated.
        /// </summary>
        private async void MonitorCommandExec()
        {
            try
            {
                if (IsMonitoring)
                {
                    IsMonitoring = false;
                    monitorTimer.Stop();
                    // PlotList holds only samples not yet written, so PlotNumber above zero means
                    // part of the current batch is unsaved.
                    if (IsSaveCsv == true && PlotNumber > 0)
                    {
                        WriteCsv(PlotList);
                    }
                    return;
                }
                // Checked before any CSV prompt, so a missing device fails before the file is
                // touched.
                if (Current == null)
                {
                    throw new Exception(Properties.Resources.NotFoundClientException);
                }
                if (IsSaveCsv == true)
                {
                    if (File.Exists(CsvFile))
                    {
                        // Resetting first stops a signal left over from an earlier answer from
                        // releasing the wait before the user responds.
                        DialogEvent.Reset();
                        MessengerInstance.Send(new NotificationMessageAction<MessageDialogResult>(this, Properties.Resources.MonitoringStart, Properties.Resources.CsvRewrite, WaitingForDialog));
                        // WaitOne blocks a pool thread instead of the UI thread, which stays free
                        // to show the dialog and run the callback. Execution resumes here on the
                        // UI thread.
                        await Task.Run(() => { DialogEvent.WaitOne(); });
                        if (DialogResult == MessageDialogResult.Negative)
                        {
                            return;
                        }
                        // Removing the old file means the first flush of this run creates it
                        // fresh, so WriteCsv writes a header row.
                        File.Delete(CsvFile);
                    }
                    else
                    {
                        // Only an empty path is rejected; a path to a file that does not exist yet
                        // is accepted and created by the first flush.
                        if (CsvFile == string.Empty)
                        {
                            MessengerInstance.Send(new NotificationMessage(this, "Error", Properties.Resources.CsvFileEmpty));
                            return;
                        }
                    }
                }
                IsMonitoring = true;
                // Buffer and batch counter restart for each run. Points already in the series and
                // the text in MonitorLog are not cleared here.
                PlotList.Clear();
                PlotNumber = 0;
                var now = DateTime.Now;
                var axis = PlotStatusModel.Axes[0] as OxyPlot.Axes.DateTimeAxis;
                axis.Minimum = OxyPlot.Axes.DateTimeAxis.ToDouble(now);
                // The visible window spans 100 sampling intervals in the selected unit. With
                // Interval 2 and index 0 it runs from now to now plus 200 seconds.
                axis.Maximum = OxyPlot.Axes.DateTimeAxis.ToDouble(now + GetTimeSpanByUnit(Interval * 100, SamplingIndex));
                if (PreviewClient != null)
                {
                    PreviewClient(this, null);
                }
                // Called directly so the first sample arrives at once instead of after a full
                // interval. It returns at its first await, so the timer starts while that request
                // is still in flight; plotBusy keeps a timer tick from overlapping it.
                monitorTimer_Tick(this, null);
                // The timer period is fixed from Interval and SamplingIndex as they stand at this
                // moment.
                monitorTimer.Interval = GetTimeSpanByUnit(Interval, SamplingIndex);
                monitorTimer.Start();
            }
            catch (Exception e)
            {
                MessengerInstance.Send(new NotificationMessage(this, e, e.Message));
            }
        }

        public string MonitoringButtonText
        {
            get
            {
                if (IsMonitoring)
                {
                    return Properties.Resources.MonitoringStop;
                }
                else
                {
                    return Properties.Resources.MonitoringStart;
                }
            }
        }

        /// <summary>
        /// Starts empty so RefreshPlot does not put a newline before the first report.
        /// </summary>
        private string _MonitorLog = string.Empty;
        public string MonitorLog
        {
            get { return _MonitorLog; }
            set { _MonitorLog = value; RaisePropertyChanged(() => MonitorLog); }
        }


        /// <summary>
        /// Persisted setting holding only the number; SamplingIndex supplies its unit.
        /// </summary>
        public double Interval
        {
            get
            {
                return Settings.Default.Interval;
            }
            set
            {
                Settings.Default.Interval = value;
                RaisePropertyChanged(() => Interval);
            }
        }

        ObservableCollection<string> _SamplingUnitSource;
        /// <summary>
        /// Built lazily on first read. Item order must stay seconds, minutes, hours, days to match
        /// GetTimeSpanByUnit.
        /// </summary>
        public ObservableCollection<string> SamplingUnitSource
        {
            get
            {
                if (_SamplingUnitSource == null)
                {
                    _SamplingUnitSource = new ObservableCollection<string>();
                    _SamplingUnitSource.Add(Properties.Resources.ComboBoxSeconds);
                    _SamplingUnitSource.Add(Properties.Resources.ComboBoxMinutes);
                    _SamplingUnitSource.Add(Properties.Resources.ComboBoxHours);
                    _SamplingUnitSource.Add(Properties.Resources.ComboBoxDays);
                }
                return _SamplingUnitSource;
            }
        }

        /// <summary>
        /// Persisted index into SamplingUnitSource; values outside 0 to 3 make GetTimeSpanByUnit
        /// throw when monitoring starts.
        /// </summary>
        public int SamplingIndex
        {
            get { return Settings.Default.IntervalUnit; }
            set
            {
                Settings.Default.IntervalUnit = value;
                RaisePropertyChanged(() => SamplingIndex);
            }
        }

        private object syncObj = new object();
        /// <summary>
        /// Set while a status request is outstanding so later ticks return early instead of issuing
        /// overlapping requests. It is cleared on both the success and the failure path.
        /// </summary>
        private bool plotBusy;
        /// <summary>
        /// DispatcherTimer raises Tick on the UI thread, so the code after the await can update the
        /// plot and bound properties directly.
        /// </summary>
        private async void monitorTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (IsClientReady)
                {
                    // Skipping instead of queueing means a slow device drops samples rather than
                    // letting requests pile up.
                    if (Client.IsBusy || plotBusy)
                    {
                        return;
                    }
                    plotBusy = true;
                    // GetStatus runs on a pool thread so a slow or unanswered request does not
                    // freeze the window. Exceptions it throws resurface at this await and land in
                    // the catch below.
                    var status = await Task.Run(() => Client.GetStatus(new IPEndPoint(Current.GetIpAddress(), OppdUdpClient.OPPDPORT)));
                    // グラフ・CSV用リスト・ログはUIスレッドで更新する
                    RefreshPlot(status);
                    plotBusy = false;
                }
            }
            catch (Exception ex)
            {
                // Cleared first so that a failing request cannot leave all later ticks permanently
                // skipped.
                plotBusy = false;
                // Errors are reported and monitoring torn down only while the timer is enabled. A
                // failure after the timer has been stopped produces no message.
                if (monitorTimer.IsEnabled)
                {
                    monitorTimer.Stop();
                    IsMonitoring = false;
                    var error_message = string.Empty;
                    // Inner messages are joined with no separator; any other exception contributes
                    // just its own message.
                    if (ex is AggregateException)
                    {
                        var all = ex as AggregateException;
                        foreach (var item in all.InnerExceptions)
                        {
                            error_message += item.Message;
                        }
                    }
                    else
                    {
                        error_message = ex.Message;
                    }

                    MessengerInstance.Send(new NotificationMessage(this, ex, error_message));
                    // Flushes the partial batch so samples collected before the failure still
                    // reach the file.
                    if (IsSaveCsv == true)
                    {
                        if (PlotNumber > 0)
                        {
                            WriteCsv(PlotList);
                        }
                    }
                }
            }
        }

        #region Plot

        /// <summary>
        /// Bound by the view. Axes[0] is the date axis and Series 0 to 8 follow the add order in
        /// InitializePlotModel; other members index into both.
        /// </summary>
        public PlotModel PlotStatusModel { get; set; }
        public PlotModel TemprModel;
        public PlotModel VolumeModel;
        /// <summary>
        /// One colour per series by index, in series creation order. Each lamp's temperature and
        /// intensity series share a colour and are told apart by their separate axes.
        /// </summary>
        static ReadOnlyCollection<OxyColor> colorList = Array.AsReadOnly<OxyColor>(new OxyColor[] 
            {   OxyColors.Green,            //Controller 1
                OxyColors.Blue,             //Temprature 1
                OxyColors.Blue,             //LED1
                OxyColors.CornflowerBlue,       //LED1 correct
                OxyColors.CadetBlue,            //Monitor1
                OxyColors.Orange,           //Temprature2
                OxyColors.Orange,           //LED2
                OxyColors.Orchid,           //LED2 correct
                OxyColors.OrangeRed             //Monitor2
            });
        /// <summary>
        /// Samples since the last CSV flush. It always equals PlotList.Count, because the two are
        /// reset together and each RefreshPlot adds one to each.
        /// </summary>
        private int PlotNumber = 0;
        private List<OppdStatus> PlotList;

        /// <summary>
        /// Converts an axis value back to a DateTime and formats it as a 24-hour clock time with
        /// seconds.
        /// </summary>
        private string GetDoubleToString(double x)
        {
            DateTime xval = OxyPlot.Axes.DateTimeAxis.ToDateTime(x);
            return xval.ToString("HH:mm:ss");
        }




        /// <summary>
        /// Label formatter for the date axis: converts the axis double back to a DateTime and shows
        /// it in the current culture's short time format, without the date.
        /// </summary>
        private string XLabelFormatter(Double d)
        {
            DateTime time = OxyPlot.Axes.DateTimeAxis.ToDateTime(d);
            return time.ToShortTimeString();
        }

        /// <summary>
        /// Builds one date X axis, two stacked Y axes and nine line series. The add order fixes the
        /// indexes used by the checkbox properties, RefreshPlot and colorList.
        /// </summary>
        private void InitializePlotModel()
        {

            PlotStatusModel = new PlotModel();
            var now = DateTime.Now;
            //X Axis
            var axis = new OxyPlot.Axes.DateTimeAxis();
            axis.Title = Properties.Resources.DateTime;
            axis.Position = AxisPosition.Bottom;
            axis.LabelFormatter = XLabelFormatter;
            axis.Minimum = OxyPlot.Axes.DateTimeAxis.ToDouble(now);
            // At construction the window is 100 intervals counted in seconds, whatever
            // SamplingIndex holds. MonitorCommandExec recomputes it with the chosen unit on each
            // start.
            axis.Maximum = OxyPlot.Axes.DateTimeAxis.ToDouble(now + TimeSpan.FromSeconds(this.Interval * 100));
            // One major tick per sampling interval, counted in seconds.
            axis.MajorTickSize = OxyPlot.Axes.Axis.ToDouble(TimeSpan.FromSeconds(this.Interval));
            axis.Pan(0);
            PlotStatusModel.Axes.Add(axis);

            //LEFT Y-AXIS Temperature
            var leftAxis = new OxyPlot.Axes.LinearAxis();
            leftAxis.Position = AxisPosition.Left;
            leftAxis.Minimum = -20;
            leftAxis.Maximum = 155;
            leftAxis.Title = Properties.Resources.Temperature;
            // Vertical zoom comes from a setting read once here, so changing that setting later
            // has no effect on this model.
            leftAxis.IsZoomEnabled = Settings.Default.VerticalZoom;
            leftAxis.Key = "tempr";
            // The temperature axis covers the lower 45 percent of the plot height and the
            // intensity axis covers the part from 0.5 upward. Both sit on the left side without
            // overlapping.
            leftAxis.EndPosition = 0.45;
            PlotStatusModel.Axes.Add(leftAxis);
            //Y-AXIS Intensity
            var rightAxis = new OxyPlot.Axes.LinearAxis();
            rightAxis.Position = AxisPosition.Left;
            rightAxis.Minimum = 0;
            rightAxis.Maximum = 1200 - 1;
            rightAxis.Title = Properties.Resources.Volume_Monitor;
            rightAxis.IsZoomEnabled = Settings.Default.VerticalZoom;
            rightAxis.Key = "light";
            rightAxis.StartPosition = 0.5;
            PlotStatusModel.Axes.Add(rightAxis);

            //Controller Temperature
            var controller_temper = new LineSeries();
            controller_temper.Title = Properties.Resources.ControllerTempr;
            // YAxisKey must match one of the axis Key values above, or the series is not bound to
            // its intended axis.
            controller_temper.YAxisKey = "tempr";
            controller_temper.Color = colorList[0];
            // Tracker text shows the series title, then each axis title with the point's value on
            // that axis.
            controller_temper.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
            PlotStatusModel.Series.Add(controller_temper);
            //LED1 Temperature
            var led1_temper = new LineSeries();
            led1_temper.Title = Properties.Resources.Lamp1Tempr;
            led1_temper.YAxisKey = "tempr";
            led1_temper.Color = colorList[1];
            led1_temper.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
            PlotStatusModel.Series.Add(led1_temper);
            //LED1 Intensity
            var led1_intensity = new LineSeries();
            // Presized to PlotCount because RefreshPlot caps each series at that many points.
            led1_intensity.Points.Capacity = Settings.Default.PlotCount;
            led1_intensity.Title = Properties.Resources.Lamp1Volume;
            led1_intensity.YAxisKey = "light";
            led1_intensity.Color = colorList[2];
            led1_intensity.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
            PlotStatusModel.Series.Add(led1_intensity);
            //LED1 Correct

            var led1_correct = new LineSeries();
            led1_correct.Points.Capacity = Settings.Default.PlotCount;
            led1_correct.Title = Properties.Resources.Lamp1Correct;
            led1_correct.YAxisKey = "light";
            led1_correct.Color = colorList[3];
            led1_correct.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
            // The corrected-intensity series start hidden; IsCheckedLamp1Correct and
            // IsCheckedLamp2Correct switch them on.
            led1_correct.IsVisible = false;
            PlotStatusModel.Series.Add(led1_correct);
            //Monitor1
            var monitor1 = new LineSeries();
            monitor1.Points.Capacity = Settings.Default.PlotCount;
            monitor1.Title = Properties.Resources.Lamp1Monitor;
            monitor1.YAxisKey = "light";
            monitor1.Color = colorList[4];
            monitor1.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
            PlotStatusModel.Series.Add(monitor1);
            //LED2 Temperature
            var led2_temper = new LineSeries();
            led2_temper.Points.Capacity = Settings.Default.PlotCount;
            led2_temper.Title = Properties.Resources.Lamp2Tempr;
            led2_temper.YAxisKey = "tempr";
            led2_temper.Color = colorList[5];
            led2_temper.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
            PlotStatusModel.Series.Add(led2_temper);
            //LED2 Intensity
            var led2_intensity = new LineSeries();
            led2_intensity.Points.Capacity = Settings.Default.PlotCount;
            led2_intensity.Title = Properties.Resources.Lamp2Volume;
            led2_intensity.YAxisKey = "light";
            led2_intensity.Color = colorList[6];
            led2_intensity.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
            PlotStatusModel.Series.Add(led2_intensity);
            //LED2 Correct 
            var led2_correct = new LineSeries();
            led2_correct.Points.Capacity = Settings.Default.PlotCount;
            led2_correct.Title = Properties.Resources.Lamp2Correct;
            led2_correct.YAxisKey = "light";
            led2_correct.Color = colorList[7];
            led2_correct.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
            led2_correct.IsVisible = false;
            PlotStatusModel.Series.Add(led2_correct);
            //Monitor2
            var monitor2 = new LineSeries();
            monitor2.Points.Capacity = Settings.Default.PlotCount;
            monitor2.Title = Properties.Resources.Lamp2Monitor;
            monitor2.YAxisKey = "light";
            monitor2.Color = colorList[8];
            monitor2.TrackerFormatString = "{0}\n{1}: {2}\n{3}: {4}";
            PlotStatusModel.Series.Add(monitor2);

        }


        /// <summary>
        /// Checkbox binding for series 0. A null from a three-state checkbox hides the series,
        /// since only true counts. InvalidatePlot(false) redraws without re-reading point data, and
        /// the count guard returns false instead of throwing when the series are absent. The
        /// following IsChecked properties do the same for series 1 to 8.
        /// </summary>
        public bool? IsCheckedControllerTempr
        {
            get
            {
                if (PlotStatusModel.Series.Count < 1) return false;
                return (PlotStatusModel.Series[0] as LineSeries).IsVisible;
            }
            set
            {
                if (PlotStatusModel.Series.Count < 1) return;
                (PlotStatusModel.Series[0] as LineSeries).IsVisible = value == true;
                RaisePropertyChanged(() => IsCheckedControllerTempr);
                PlotStatusModel.InvalidatePlot(false);
            }
        }

        public bool? IsCheckedLamp1Tempr
        {
            get
            {
                if (PlotStatusModel.Series.Count <= 1) return false;
                return (PlotStatusModel.Series[1] as LineSeries).IsVisible;
            }
            set
            {
                if (PlotStatusModel.Series.Count <= 1) return;
                (PlotStatusModel.Series[1] as LineSeries).IsVisible = value == true;
                RaisePropertyChanged(() => IsCheckedLamp1Tempr);
                PlotStatusModel.InvalidatePlot(false);
            }
        }
        public bool? IsCheckedLamp1Volume
        {
            get
            {
                if (PlotStatusModel.Series.Count <= 2) return false;
                return (PlotStatusModel.Series[2] as LineSeries).IsVisible;
            }
            set
            {
                if (PlotStatusModel.Series.Count <= 2) return;
                (PlotStatusModel.Series[2] as LineSeries).IsVisible = value == true;
                RaisePropertyChanged(() => IsCheckedLamp1Volume);
                PlotStatusModel.InvalidatePlot(false);
            }
        }
        public bool? IsCheckedLamp1Correct
        {
            get
            {
                if (PlotStatusModel.Series.Count <= 3) return false;
                return (PlotStatusModel.Series[3] as LineSeries).IsVisible;
            }
            set
            {
                if (PlotStatusModel.Series.Count <= 3) return;
                (PlotStatusModel.Series[3] as LineSeries).IsVisible = value == true;
                RaisePropertyChanged(() => IsCheckedLamp1Correct);
                PlotStatusModel.InvalidatePlot(false);
            }
        }
        public bool? IsCheckedLamp1Monitor
        {
            get
            {
                if (PlotStatusModel.Series.Count <= 4) return false;
                return (PlotStatusModel.Series[4] as LineSeries).IsVisible;
            }
            set
            {
                if (PlotStatusModel.Series.Count <= 4) return;
                (PlotStatusModel.Series[4] as LineSeries).IsVisible = value == true;
                RaisePropertyChanged(() => IsCheckedLamp1Monitor);
                PlotStatusModel.InvalidatePlot(false);
            }
        }
        public bool? IsCheckedLamp2Tempr
        {
            get
            {
                if (PlotStatusModel.Series.Count <= 5) return false;
                return (PlotStatusModel.Series[5] as LineSeries).IsVisible;
            }
            set
            {
                if (PlotStatusModel.Series.Count <= 5) return;
                (PlotStatusModel.Series[5] as LineSeries).IsVisible = value == true;
                RaisePropertyChanged(() => IsCheckedLamp2Tempr);
                PlotStatusModel.InvalidatePlot(false);
            }
        }
        public bool? IsCheckedLamp2Volume
        {
            get
            {
                if (PlotStatusModel.Series.Count <= 6) return false;
                return (PlotStatusModel.Series[6] as LineSeries).IsVisible;
            }
            set
            {
                if (PlotStatusModel.Series.Count <= 6) return;
                (PlotStatusModel.Series[6] as LineSeries).IsVisible = value == true;
                RaisePropertyChanged(() => IsCheckedLamp2Volume);
                PlotStatusModel.InvalidatePlot(false);
            }
        }
        public bool? IsCheckedLamp2Correct
        {
            get
            {
                if (PlotStatusModel.Series.Count <= 7) return false;
                return (PlotStatusModel.Series[7] as LineSeries).IsVisible;
            }
            set
            {
                if (PlotStatusModel.Series.Count <= 7) return;
                (PlotStatusModel.Series[7] as LineSeries).IsVisible = value == true;
                RaisePropertyChanged(() => IsCheckedLamp2Correct);
                PlotStatusModel.InvalidatePlot(false);
            }
        }
        public bool? IsCheckedLamp2Monitor
        {
            get
            {
                if (PlotStatusModel.Series.Count <= 8) return false;
                return (PlotStatusModel.Series[8] as LineSeries).IsVisible;
            }
            set
            {
                if (PlotStatusModel.Series.Count <= 8) return;
                (PlotStatusModel.Series[8] as LineSeries).IsVisible = value == true;
                RaisePropertyChanged(() => IsCheckedLamp2Monitor);
                PlotStatusModel.InvalidatePlot(false);
            }
        }

        /// <summary>
        /// Persisted setting that RefreshPlot reads to decide whether the X axis follows new
        /// samples; null is stored as false.
        /// </summary>
        public bool? AlwaysLatestView
        {
            get { return Settings.Default.AlwaysLatestView; }
            set { Settings.Default.AlwaysLatestView = value == true; RaisePropertyChanged(() => AlwaysLatestView); }
        }

        private OppdStatus _LatestPlot;
        /// <summary>
        /// Most recent sample. Its setter raises change for every alert visibility property because
        /// they are all computed from it; while it is null, all of them are Collapsed.
        /// </summary>
        public OppdStatus LatestPlot
        {
            get { return _LatestPlot; }
            set
            {
                _LatestPlot = value;
                RaisePropertyChanged(() => LatestPlot);
                RaisePropertyChanged(() => AlertCircuitErrorVisibility);
                RaisePropertyChanged(() => AlertBodyTempErrorVisibility);
                RaisePropertyChanged(() => AlertEEPROMErrorVisibility);
                RaisePropertyChanged(() => Alert18VLowerErrorVisibility);
                RaisePropertyChanged(() => AlertIPConflictErrorVisibility);
                RaisePropertyChanged(() => AlertDhcpWarningVisibility);

                RaisePropertyChanged(() => AlertL1FeedbackErrorVisibility);
                RaisePropertyChanged(() => AlertL1Supply6VVisibility);
                RaisePropertyChanged(() => AlertL1ConnectVisibility);
                RaisePropertyChanged(() => AlertL1MonitorAlarmVisibility);
                RaisePropertyChanged(() => AlertL1OverCurrentVisibility);
                RaisePropertyChanged(() => AlertL1OutputOFFVisibility);

                RaisePropertyChanged(() => AlertL2FeedbackErrorVisibility);
                RaisePropertyChanged(() => AlertL2Supply6VVisibility);
                RaisePropertyChanged(() => AlertL2ConnectVisibility);
                RaisePropertyChanged(() => AlertL2MonitorAlarmVisibility);
                RaisePropertyChanged(() => AlertL2OverCurrentVisibility);
                RaisePropertyChanged(() => AlertL2OutputOFFVisibility);
                
                
            }
        }

        #region LEDWarning
        /// <summary>
        /// Each alert in this region is Visible when its flag on LatestPlot is set, and Collapsed
        /// when there is no sample yet.
        /// </summary>
        public Visibility AlertCircuitErrorVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.CircuitError)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertBodyTempErrorVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.TempError)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertEEPROMErrorVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.EEPROMError)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility Alert18VLowerErrorVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.LowVoltage)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertIPConflictErrorVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.IPConflict)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertDhcpWarningVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.DhcpError)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertL1FeedbackErrorVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.FeedbackError1)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Inverted compared with the neighbouring alerts: Visible when Supply6V1 is false.
        /// </summary>
        public Visibility AlertL1Supply6VVisibility
        {
            get
            {
                if (LatestPlot != null && !LatestPlot.Supply6V1)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertL1ConnectVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.Connected1)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertL1MonitorAlarmVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.Alarm1)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertL1OverCurrentVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.OverCurrent1)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertL1OutputOFFVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.OutputStop1)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertL2FeedbackErrorVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.FeedbackError2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// As with lamp 1, this is Visible when Supply6V2 is false.
        /// </summary>
        public Visibility AlertL2Supply6VVisibility
        {
            get
            {
                if (LatestPlot != null && !LatestPlot.Supply6V2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertL2ConnectVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.Connected2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertL2MonitorAlarmVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.Alarm2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertL2OverCurrentVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.OverCurrent2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility AlertL2OutputOFFVisibility
        {
            get
            {
                if (LatestPlot != null && LatestPlot.OutputStop2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        #endregion

        /// <summary>
        /// Runs on the UI thread for each new sample. It buffers the sample for CSV, publishes it
        /// as LatestPlot and adds one point to every series. It then optionally scrolls the axis,
        /// either flushes the CSV batch or extends the log, and finally redraws with updated data.
        /// </summary>
        private void RefreshPlot(OppdStatus obj)
        {
            PlotList.Add(obj);

            LatestPlot = obj;
            //Adding Item on Series
            var now = OxyPlot.Axes.DateTimeAxis.ToDouble(obj.Date);
            var w_count = (PlotStatusModel.Series[0] as LineSeries).Points.Count;
            // Rolling window keyed on series 0. With PlotCount 500, the 501st sample first removes
            // the oldest point of each series, so each holds at most 500. This relies on every
            // series getting exactly one point per call, which keeps their counts equal.
            if (w_count >= Settings.Default.PlotCount)
            {
                //Remove Records
                for (int i = 0; i < PlotStatusModel.Series.Count; i++)
                {
                    (PlotStatusModel.Series[i] as LineSeries).Points.RemoveAt(0);
                }
            }

            //Added Controller Temperature
            (PlotStatusModel.Series[0] as LineSeries).Points.Add(new DataPoint(now, obj.Temperature));
            //Add Lamp1 Temperature
            (PlotStatusModel.Series[1] as LineSeries).Points.Add(new DataPoint(now, obj.LedTempr1));
            //add Lamp1 Intensity
            (PlotStatusModel.Series[2] as LineSeries).Points.Add(new DataPoint(now, obj.Light1));
            //add Lamp1 Correct
            (PlotStatusModel.Series[3] as LineSeries).Points.Add(new DataPoint(now, obj.CorrLight1));
            //add Monitor1
            (PlotStatusModel.Series[4] as LineSeries).Points.Add(new DataPoint(now, obj.Monitor1));
            //Add Lamp2 Temperature
            (PlotStatusModel.Series[5] as LineSeries).Points.Add(new DataPoint(now, obj.LedTempr2));
            //Add Lamp2 Intensity
            (PlotStatusModel.Series[6] as LineSeries).Points.Add(new DataPoint(now, obj.Light2));
            //Add Lamp2 Correct
            (PlotStatusModel.Series[7] as LineSeries).Points.Add(new DataPoint(now, obj.CorrLight2));
            //Add Monitor2
            (PlotStatusModel.Series[8] as LineSeries).Points.Add(new DataPoint(now, obj.Monitor2));



            //Refresh Graph
            if (AlwaysLatestView == true)
            {
                // Shifts right only when the new point lies past the visible edge, and keeps the
                // visible width. A range of 0 to 100 with a point at 103 becomes 3 to 103. A view
                // zoomed back to earlier data is pulled forward as well.
                var xaxis = PlotStatusModel.DefaultXAxis as OxyPlot.Axes.DateTimeAxis;
                if (now > xaxis.ActualMaximum)
                {
                    var shift = now - xaxis.ActualMaximum;
                    xaxis.Zoom(xaxis.ActualMinimum + shift, xaxis.ActualMaximum + shift);
                }
            }

            //Save CSV
            if (++PlotNumber >= Settings.Default.SamplingCount)
            {
                // The prefix increment counts this sample before the test. With SamplingCount 10,
                // the tenth sample triggers the flush, and PlotList then holds exactly those ten
                // samples.
                PlotNumber = 0;

                if (IsSaveCsv == true)
                {
                    WriteCsv(PlotList);
                }
                PlotList.Clear();
                // The log restarts with the sample that closed the batch, so after the first batch
                // it never holds more than SamplingCount lines.
                MonitorLog = obj.Report(Current.IpAddress);
            }
            else
            {
                // A newline goes in only when text already exists, so the log never starts with a
                // blank line.
                if (MonitorLog.Length > 0) MonitorLog += "\n";
                MonitorLog += obj.Report(Current.IpAddress);

            }

            
            RaisePropertyChanged(() => LatestPlot);
            // True makes OxyPlot re-read the series data, which is needed after points were added
            // and removed.
            PlotStatusModel.InvalidatePlot(true);
        }
        #endregion

        public RelayCommand WritePngCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Exports the current plot model to the chosen file at PngExporter's default size.
        /// File.Create replaces an existing file, and cancelling the dialog writes nothing.
        /// </summary>
        private void WritePngCommandExec()
        {
            var ofd = new SaveFileDialog();
            ofd.AddExtension = true;
            ofd.DefaultExt = ".png";
            ofd.Filter = "PNG file (*.png)|*.png";
            if (ofd.ShowDialog() == true)
            {
                using (var fs = File.Create(ofd.FileName))
                {
                    var png = new OxyPlot.Wpf.PngExporter();
                    png.Export(this.PlotStatusModel, fs);
                }
            }
        }

        public RelayCommand OpenFlyoutCommand
        {
            get;
            private set;
        }

        private void OpenFlyoutCommandExec()
        {
            // Broadcasts a notification tagged FLY with content 0. Whatever recipient is
            // registered for it acts on it; this class keeps no flyout state.
            MessengerInstance.Send(new NotificationMessage<int>(0, "FLY"));
        }

        /// <summary>
        /// Persisted flag read at start, at each batch, on stop and on failure, so toggling it
        /// mid-run changes whether later flushes are written.
        /// </summary>
        public bool? IsSaveCsv
        {
            get { return Settings.Default.IsSaveCsv; }
            set
            {
                Settings.Default.IsSaveCsv = value == true;
                RaisePropertyChanged(() => IsSaveCsv);
            }
        }

        /// <summary>
        /// Persisted target path. MonitorCommandExec deletes an existing file here after
        /// confirmation, and WriteCsv appends to it.
        /// </summary>
        public string CsvFile
        {
            get { return Settings.Default.CsvFile; }
            set
            {
                Settings.Default.CsvFile = value;
                RaisePropertyChanged(() => CsvFile);
            }
        }

        /// <summary>
        /// Appends the given samples using the OppdStatusMap column mapping. A header row is
        /// written only if the file did not exist before opening, so one run yields a single header
        /// however many batches are flushed.
        /// </summary>
        private void WriteCsv(List<OppdStatus> list)
        {
            //ファイルの存在確認(新規か上書きか)
            bool exists = File.Exists(CsvFile);

            // Append mode creates the file if it is missing, and disposing the writer flushes the
            // rows to disk.
            using (StreamWriter sw = new StreamWriter(CsvFile, true))//append 
            {
                CsvWriter writer = new CsvWriter(sw);
                //Class map register
                writer.Configuration.RegisterClassMap<OppdStatusMap>();
                //header
                writer.Configuration.HasHeaderRecord = !exists;
                //auto write
                writer.WriteRecords(list);
            }
        }

        public RelayCommand SelectCsvFileCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Only an accepted dialog changes CsvFile; cancelling keeps the previous path.
        /// </summary>
        private void SelectCsvFileCommandExec()
        {
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.AddExtension = true;
            ofd.DefaultExt = ".csv";
            ofd.Filter = "CSV file (*.csv)|*.csv";

            if (ofd.ShowDialog() == true)
            {
                CsvFile = ofd.FileName;
            }
        }

        public RelayCommand MonitorHelpCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Single help window instance, null whenever no window is open.
        /// </summary>
        private MonitorHelpWindow HelpWindow;

        /// <summary>
        /// Opens the help window once; later calls bring the existing window to the front instead
        /// of opening another.
        /// </summary>
        private void MonitorHelpCommandExec()
        {
            if (HelpWindow == null)
            {
                HelpWindow = new MonitorHelpWindow();
                HelpWindow.Closed += HelpWindow_Closed;
                HelpWindow.Show();
            }
            else
            {
                HelpWindow.Activate();
            }
        }

        /// <summary>
        /// Clearing the reference lets the next command create a new window instead of activating
        /// one that is already closed.
        /// </summary>
        private void HelpWindow_Closed(object sender, EventArgs e)
        {
            HelpWindow = null;
        }
    }
}
