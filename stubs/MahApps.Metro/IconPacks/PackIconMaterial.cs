// Stand-in for MahApps.Metro.IconPacks (not the real library): icons are blank placeholders of fixed size.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.IconPacks
{
    /// <summary>
    /// The icons the program names.
    /// </summary>
    public enum PackIconMaterialKind
    {
        ViewDashboardOutline, PackageVariant, Tools, TruckDelivery, InformationVariant, ShieldAccount, ShieldAlert,
        Delete, Plus, Update
    }

    /// <summary>
    /// A blank 24x24 placeholder that only keeps its <see cref="Kind"/>.
    /// </summary>
    public class PackIconMaterial : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            "Kind", typeof(PackIconMaterialKind), typeof(PackIconMaterial));

        public PackIconMaterial()
        {
            Width = 24;
            Height = 24;
        }

        public PackIconMaterialKind Kind
        {
            get { return (PackIconMaterialKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
    }
}
