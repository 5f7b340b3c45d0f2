// Stand-in for Telerik's Visibility enum (RadBadgeView.BadgeVisibility).
namespace Telerik.XamarinForms.Common
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }
}
