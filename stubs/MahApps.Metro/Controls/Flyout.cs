// Stand-in for MahApps.Metro (not the real library): a panel over its parent, shown while IsOpen.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public enum Position
    {
        Left, Right
    }

    /// <summary>
    /// Shows its header, a close button and its content at the <see cref="Position"/> edge while <see cref="IsOpen"/>;
    /// collapsed otherwise. <see cref="ClosingFinished"/> fires whenever IsOpen turns false.
    /// </summary>
    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((Flyout)d).onIsOpenChanged()));
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(Position), typeof(Flyout),
            new PropertyMetadata(Position.Left, (d, e) => ((Flyout)d).applyPosition()));
        public static readonly RoutedEvent ClosingFinishedEvent = EventManager.RegisterRoutedEvent("ClosingFinished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Flyout));

        static Flyout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Flyout), new FrameworkPropertyMetadata(typeof(Flyout)));
        }

        public Flyout()
        {
            Visibility = Visibility.Collapsed;
            applyPosition();
        }

        public event RoutedEventHandler ClosingFinished
        {
            add { AddHandler(ClosingFinishedEvent, value); }
            remove { RemoveHandler(ClosingFinishedEvent, value); }
        }

        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
        public Position Position { get { return (Position)GetValue(PositionProperty); } set { SetValue(PositionProperty, value); } }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var close = GetTemplateChild("PART_Close") as Button;
            if (close != null)
            {
                close.Click += (s, e) => SetCurrentValue(IsOpenProperty, false);
            }
        }

        private void onIsOpenChanged()
        {
            Visibility = IsOpen ? Visibility.Visible : Visibility.Collapsed;
            if (!IsOpen)
            {
                RaiseEvent(new RoutedEventArgs(ClosingFinishedEvent, this));
            }
        }

        private void applyPosition()
        {
            HorizontalAlignment = Position == Position.Left ? HorizontalAlignment.Left : HorizontalAlignment.Right;
        }
    }

    /// <summary>
    /// Holds flyouts on top of each other (a Grid as panel), each aligned to its own edge.
    /// </summary>
    public class FlyoutsControl : ItemsControl
    {
        static FlyoutsControl()
        {
            var panel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
            panel.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(FlyoutsControl), new FrameworkPropertyMetadata(panel));
        }
    }
}
