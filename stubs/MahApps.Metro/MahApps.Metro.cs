// Stand-in for MahApps.Metro, which no registry here serves. Only what the installer UI and the utility
// use, written from their calls: a window that shows its flyouts over its content, flyouts that open
// and close, and message dialogs (shown as WPF message boxes), under MahApps' XAML namespace.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using MahApps.Metro.Controls;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty FlyoutsProperty =
            DependencyProperty.Register("Flyouts", typeof(FlyoutsControl), typeof(MetroWindow));

        public MetroWindow()
        {
            // 内容の上にフライアウトを重ねるテンプレート
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            var decorator = new FrameworkElementFactory(typeof(AdornerDecorator));
            decorator.AppendChild(content);
            var flyouts = new FrameworkElementFactory(typeof(ContentPresenter));
            flyouts.SetBinding(ContentPresenter.ContentProperty, new Binding("Flyouts") { RelativeSource = RelativeSource.TemplatedParent });
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(decorator);
            grid.AppendChild(flyouts);
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetBinding(Border.BackgroundProperty, new Binding("Background") { RelativeSource = RelativeSource.TemplatedParent });
            border.AppendChild(grid);
            // Unlike MahApps' MetroWindow, which draws its own title bar and window commands, this
            // template holds only the background, the content and the flyouts laid over it.
            this.Template = new ControlTemplate(typeof(MetroWindow)) { VisualTree = border };
        }

        public FlyoutsControl Flyouts
        {
            get { return (FlyoutsControl)this.GetValue(FlyoutsProperty); }
            set { this.SetValue(FlyoutsProperty, value); }
        }
    }

    public class FlyoutsControl : ItemsControl
    {
    }

    /// <summary>
    /// Shown at the window's right edge while IsOpen.
    /// </summary>
    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(Flyout), new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((Flyout)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public Flyout()
        {
            this.Visibility = Visibility.Collapsed;
            this.HorizontalAlignment = HorizontalAlignment.Right;
            this.Background = SystemColors.ControlBrush;
        }

        public bool IsOpen
        {
            get { return (bool)this.GetValue(IsOpenProperty); }
            set { this.SetValue(IsOpenProperty, value); }
        }
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }

    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative)
        {
            var buttons = style == MessageDialogStyle.Affirmative ? MessageBoxButton.OK : MessageBoxButton.OKCancel;
            // This blocks on a standard WPF message box and returns an already completed task,
            // whereas MahApps shows a dialog inside the window and completes the task when it
            // closes.
            var result = MessageBox.Show(window, message, title, buttons);
            return Task.FromResult(result == MessageBoxResult.OK ? MessageDialogResult.Affirmative : MessageDialogResult.Negative);
        }
    }
}
