// Stand-in for MahApps.Metro (not served by any registry here): a window whose flyouts are shown
// over its content, with only the members that obrovik uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        /// <summary>
        /// In MahApps this is a dependency property that the window's template places; here it is
        /// wired in once, in OnInitialized, so a later assignment is never shown.
        /// </summary>
        public FlyoutsControl Flyouts { get; set; }

        // Puts the flyouts in one grid with the window's content, above it.
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (Flyouts == null)
            {
                return;
            }
            object content = Content;
            Grid host = new Grid();
            Content = host;
            if (content is UIElement)
            {
                host.Children.Add((UIElement)content);
            }
            host.Children.Add(Flyouts);
        }
    }

    public class FlyoutsControl : ItemsControl
    {
        // The flyouts overlap, each placing itself along its own edge.
        public FlyoutsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
        }
    }

    public enum Position
    {
        Left,
        Right,
        Top,
        Bottom
    }

    public class Flyout : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(Flyout), new PropertyMetadata(false, onisopenchanged));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(Position), typeof(Flyout), new PropertyMetadata(Position.Left, onpositionchanged));

        public Flyout()
        {
            Visibility = Visibility.Collapsed;
            place(Position);
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public Position Position
        {
            get { return (Position)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// Opening only switches Visibility here, while a MahApps flyout slides in with an
        /// animation.
        /// </summary>
        private static void onisopenchanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Flyout)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void onpositionchanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Flyout)d).place((Position)e.NewValue);
        }

        // A flyout lies along the edge that Position names.
        private void place(Position position)
        {
            HorizontalAlignment = position == Position.Left ? HorizontalAlignment.Left
                : position == Position.Right ? HorizontalAlignment.Right : HorizontalAlignment.Stretch;
            VerticalAlignment = position == Position.Top ? VerticalAlignment.Top
                : position == Position.Bottom ? VerticalAlignment.Bottom : VerticalAlignment.Stretch;
        }
    }

    /// <summary>
    /// Empty here, while MahApps' MetroContentControl plays a transition when it loads.
    /// </summary>
    public class MetroContentControl : ContentControl
    {
    }
}
