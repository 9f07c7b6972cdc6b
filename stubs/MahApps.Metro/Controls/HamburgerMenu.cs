// Stand-in for MahApps.Metro (not the real library): a pane of two lists (items, options) beside the content.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(object clickedItem)
        {
            ClickedItem = clickedItem;
        }

        public object ClickedItem { get; private set; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs args);

    /// <summary>
    /// Menu entry. A Freezable, so bindings on it see the DataContext of the element holding its collection.
    /// </summary>
    public class HamburgerMenuItem : Freezable
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(HamburgerMenuItem));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(HamburgerMenuItem));
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(HamburgerMenuItem), new PropertyMetadata(true));
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(HamburgerMenuItem));

        public string Label { get { return (string)GetValue(LabelProperty); } set { SetValue(LabelProperty, value); } }
        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }

        protected override Freezable CreateInstanceCore()
        {
            return new HamburgerMenuItem();
        }
    }

    public class HamburgerMenuIconItem : HamburgerMenuItem
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(object), typeof(HamburgerMenuIconItem));

        public object Icon { get { return GetValue(IconProperty); } set { SetValue(IconProperty, value); } }

        protected override Freezable CreateInstanceCore()
        {
            return new HamburgerMenuIconItem();
        }
    }

    public class HamburgerMenuItemCollection : FreezableCollection<HamburgerMenuItem>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new HamburgerMenuItemCollection();
        }
    }

    /// <summary>
    /// Shows <see cref="ContentControl.Content"/> beside a pane listing <see cref="ItemsSource"/> on top and
    /// <see cref="OptionsItemsSource"/> at the bottom. A change of <see cref="SelectedIndex"/> to an item, in code or by a click,
    /// and a click on the selected item raise <see cref="ItemClick"/> and run <see cref="ItemCommand"/> once; the program sets Content.
    /// </summary>
    public class HamburgerMenu : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(HamburgerMenu));
        public static readonly DependencyProperty OptionsItemsSourceProperty = DependencyProperty.Register("OptionsItemsSource", typeof(IEnumerable), typeof(HamburgerMenu));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(HamburgerMenu));
        public static readonly DependencyProperty OptionsItemTemplateProperty = DependencyProperty.Register("OptionsItemTemplate", typeof(DataTemplate), typeof(HamburgerMenu));
        public static readonly DependencyProperty ItemCommandProperty = DependencyProperty.Register("ItemCommand", typeof(ICommand), typeof(HamburgerMenu));
        public static readonly DependencyProperty IsPaneOpenProperty = DependencyProperty.Register("IsPaneOpen", typeof(bool), typeof(HamburgerMenu),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(HamburgerMenu),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((HamburgerMenu)d).onSelectedIndexChanged()));

        private ListBox _buttons;
        private ListBox _options;

        static HamburgerMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HamburgerMenu), new FrameworkPropertyMetadata(typeof(HamburgerMenu)));
        }

        public event ItemClickEventHandler ItemClick;
        public event ItemClickEventHandler OptionsItemClick;

        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public IEnumerable OptionsItemsSource { get { return (IEnumerable)GetValue(OptionsItemsSourceProperty); } set { SetValue(OptionsItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public DataTemplate OptionsItemTemplate { get { return (DataTemplate)GetValue(OptionsItemTemplateProperty); } set { SetValue(OptionsItemTemplateProperty, value); } }
        public ICommand ItemCommand { get { return (ICommand)GetValue(ItemCommandProperty); } set { SetValue(ItemCommandProperty, value); } }
        public bool IsPaneOpen { get { return (bool)GetValue(IsPaneOpenProperty); } set { SetValue(IsPaneOpenProperty, value); } }
        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _buttons = GetTemplateChild("PART_ButtonsListBox") as ListBox;
            _options = GetTemplateChild("PART_OptionsListBox") as ListBox;
            if (_buttons != null)
            {
                _buttons.SelectedIndex = SelectedIndex;
                _buttons.SelectionChanged += (s, e) =>
                {
                    if (_buttons.SelectedIndex != SelectedIndex)
                    {
                        SetCurrentValue(SelectedIndexProperty, _buttons.SelectedIndex);
                    }
                };
                // A click on the selected item changes no selection, so it raises the item events itself.
                _buttons.PreviewMouseLeftButtonDown += (s, e) =>
                {
                    var item = enabledItemAt(_buttons, e);
                    if (item != null && item == _buttons.SelectedItem)
                    {
                        raiseItemClick(item);
                    }
                };
            }
            if (_options != null)
            {
                _options.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler((s, e) => onOptionClick(e)), true);
            }
        }

        private void onSelectedIndexChanged()
        {
            if (_buttons != null && _buttons.SelectedIndex != SelectedIndex)
            {
                _buttons.SelectedIndex = SelectedIndex;
            }
            var item = SelectedIndex >= 0 && ItemsSource != null ? ItemsSource.Cast<object>().ElementAtOrDefault(SelectedIndex) : null;
            if (item != null)
            {
                // Raised once the change has reached the bindings of SelectedIndex, as after a click.
                Dispatcher.BeginInvoke(new Action(() => raiseItemClick(item)));
            }
        }

        private void raiseItemClick(object item)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(item));
            execute(ItemCommand, item);
        }

        /// <summary>
        /// An enabled options entry was clicked: it clears the selection; then the click event and its command run.
        /// </summary>
        private void onOptionClick(MouseButtonEventArgs e)
        {
            var item = enabledItemAt(_options, e);
            if (item == null)
            {
                return;
            }
            _options.SelectedIndex = -1;
            SetCurrentValue(SelectedIndexProperty, -1);
            OptionsItemClick?.Invoke(this, new ItemClickEventArgs(item));
            var menuItem = item as HamburgerMenuItem;
            if (menuItem != null)
            {
                execute(menuItem.Command, null);
            }
        }

        /// <summary>
        /// The enabled entry of the list under the mouse, else null.
        /// </summary>
        private static object enabledItemAt(ListBox list, MouseButtonEventArgs e)
        {
            var container = ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (container == null || !container.IsEnabled)
            {
                return null;
            }
            var item = list.ItemContainerGenerator.ItemFromContainer(container);
            var menuItem = item as HamburgerMenuItem;
            return item == DependencyProperty.UnsetValue || (menuItem != null && !menuItem.IsEnabled) ? null : item;
        }

        private static void execute(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
