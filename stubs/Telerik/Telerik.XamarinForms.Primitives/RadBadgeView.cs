// Stand-in for Telerik's RadBadgeView: its Content followed by a Label with BadgeText, shown
// while BadgeVisibility is Visible.
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    /// <summary>
    /// BadgeBorderColor, BadgeBorderThickness, BadgeCornerRadius and BadgeOffsetX are stored but
    /// never applied in this stub, and the badge sits beside Content in a row rather than over its
    /// corner as in Telerik's RadBadgeView.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class RadBadgeView : StackLayout
    {
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(RadBadgeView), null,
                propertyChanged: (b, o, n) => ((RadBadgeView)b).OnContentChanged((View)o, (View)n));

        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(RadBadgeView), null,
                propertyChanged: (b, o, n) => ((RadBadgeView)b).badge.Text = (string)n);

        public static readonly BindableProperty BadgeVisibilityProperty =
            BindableProperty.Create(nameof(BadgeVisibility), typeof(Visibility), typeof(RadBadgeView), Visibility.Visible,
                propertyChanged: (b, o, n) => ((RadBadgeView)b).badge.IsVisible = (Visibility)n == Visibility.Visible);

        readonly Label badge = new Label { VerticalOptions = LayoutOptions.Start };

        public RadBadgeView()
        {
            Orientation = StackOrientation.Horizontal;
            Children.Add(badge);
        }

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public string BadgeText
        {
            get => (string)GetValue(BadgeTextProperty);
            set => SetValue(BadgeTextProperty, value);
        }

        public Visibility BadgeVisibility
        {
            get => (Visibility)GetValue(BadgeVisibilityProperty);
            set => SetValue(BadgeVisibilityProperty, value);
        }

        public Color BadgeTextColor { get => badge.TextColor; set => badge.TextColor = value; }

        public Color BadgeBackgroundColor { get => badge.BackgroundColor; set => badge.BackgroundColor = value; }

        public double BadgeFontSize { get => badge.FontSize; set => badge.FontSize = value; }

        public FontAttributes BadgeFontAttributes { get => badge.FontAttributes; set => badge.FontAttributes = value; }

        public double BadgeMinimumWidth { get => badge.MinimumWidthRequest; set => badge.MinimumWidthRequest = value; }

        public double BadgeMinimumHeight { get => badge.MinimumHeightRequest; set => badge.MinimumHeightRequest = value; }

        public Color BadgeBorderColor { get; set; }

        public Thickness BadgeBorderThickness { get; set; }

        public double BadgeCornerRadius { get; set; }

        public double BadgeOffsetX { get; set; }

        void OnContentChanged(View oldContent, View newContent)
        {
            if (oldContent != null)
                Children.Remove(oldContent);
            if (newContent != null)
                Children.Insert(0, newContent);
        }
    }
}
