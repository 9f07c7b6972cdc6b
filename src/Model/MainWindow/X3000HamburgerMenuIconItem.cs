/*
 * Adds a bindable IsVisible flag to a MahApps hamburger menu icon item, so menu entries can be
 * shown or hidden.
 */
using System.Windows;
using MahApps.Metro.Controls;

namespace X3000ControlCenterServer.Model.MainWindow
{
    /// <summary>
    /// HamburgerMenuIconItem, das sich über IsVisible ein- und ausblenden lässt.
    /// </summary>
    public class X3000HamburgerMenuIconItem : HamburgerMenuIconItem
    {
        /// <summary>
        /// Defaults to true, so an item is visible unless set otherwise.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(X3000HamburgerMenuIconItem), new PropertyMetadata(true));

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// Freezable copies are created through this method. Without it a copy would be the base
        /// type and would lose IsVisible.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new X3000HamburgerMenuIconItem();
        }
    }
}
