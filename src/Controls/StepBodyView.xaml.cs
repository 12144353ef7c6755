/*
 * Renders a step's body text as a single label made of spans, plus a row of chip buttons with one
 * chip per distinct link target. StepLinkMarkup.Parse splits the body into plain and link
 * segments. A change to Body or LinksEnabled runs a full Rebuild that recreates every span and
 * chip. Link spans and chips both route through OpenLinkAsync to the matching detail page. The
 * theme is read at rebuild time to pick the plain-text color.
 */
using LeftForYou.Services;

namespace LeftForYou.Controls
{
    public partial class StepBodyView : ContentView
    {
        private static readonly Color Ink = Color.FromArgb("#1A211C");
        private static readonly Color OnDark = Color.FromArgb("#F4EFE4");
        private static readonly Color LinkGreen = Color.FromArgb("#3D5A45");

        public static readonly BindableProperty BodyProperty =
            BindableProperty.Create(
                nameof(Body),
                typeof(string),
                typeof(StepBodyView),
                default(string),
                BindingMode.TwoWay,
                propertyChanged: OnBodyChanged);

        /// <summary>
        /// Shares Body's change handler, so toggling it rebuilds the view. When false, links keep
        /// their link styling but get no tap handler, and the chip row is hidden.
        /// </summary>
        public static readonly BindableProperty LinksEnabledProperty =
            BindableProperty.Create(
                nameof(LinksEnabled),
                typeof(bool),
                typeof(StepBodyView),
                true,
                BindingMode.TwoWay,
                propertyChanged: OnBodyChanged);

        public StepBodyView()
        {
            InitializeComponent();
        }

        public string Body
        {
            get => (string)GetValue(BodyProperty);
            set => SetValue(BodyProperty, value);
        }

        public bool LinksEnabled
        {
            get => (bool)GetValue(LinksEnabledProperty);
            set => SetValue(LinksEnabledProperty, value);
        }

        private static void OnBodyChanged(BindableObject bindable, object? oldValue, object? newValue)
        {
            ((StepBodyView)bindable).Rebuild();
        }

        private void Rebuild()
        {
            // Skips the rebuild if the XAML-defined label does not exist yet, so nothing renders
            // until it does.
            if (BodyLabel is null)
                return;

            var segments = StepLinkMarkup.Parse(Body);
            var formatted = new FormattedString();
            var chips = new List<(StepLinkKind Kind, int Id, string Text)>();
            // The theme is sampled only here, so spans keep this color until the next rebuild.
            var isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
            var textColor = isDark ? OnDark : Ink;

            foreach (var segment in segments)
            {
                // A segment counts as a link only when both kind and id are present. Everything
                // else is plain text, and empty plain segments are dropped.
                if (segment.Kind is not StepLinkKind kind || segment.Id is not int id)
                {
                    if (segment.Text.Length > 0)
                        formatted.Spans.Add(new Span { Text = segment.Text, TextColor = textColor });
                    continue;
                }

                var span = new Span
                {
                    Text = segment.Text,
                    TextColor = LinkGreen,
                    TextDecorations = TextDecorations.Underline,
                    FontAttributes = FontAttributes.Bold
                };

                if (LinksEnabled)
                {
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += async (_, _) => await OpenLinkAsync(kind, id);
                    span.GestureRecognizers.Add(tap);
                }

                formatted.Spans.Add(span);

                // Example: a body that links contact 7 twice gets two underlined spans but only
                // one chip, labeled with the first occurrence's text.
                if (chips.Exists(c => c.Kind == kind && c.Id == id))
                    continue;

                chips.Add((kind, id, segment.Text));
            }

            BodyLabel.IsVisible = !string.IsNullOrWhiteSpace(Body);
            // If parsing yields no spans, for example an empty body, the label falls back to plain
            // Text. FormattedText is cleared first so Text is what displays.
            if (formatted.Spans.Count == 0)
            {
                BodyLabel.FormattedText = null;
                BodyLabel.Text = Body ?? string.Empty;
            }
            else
            {
                BodyLabel.Text = string.Empty;
                BodyLabel.FormattedText = formatted;
            }

            // Old chips are removed on every rebuild so buttons don't pile up across changes.
            LinkRow.Children.Clear();
            var showChips = LinksEnabled && chips.Count > 0;
            LinkRow.IsVisible = showChips;
            if (!showChips)
                return;

            foreach (var (kind, id, text) in chips)
            {
                var button = new Button
                {
                    Text = text,
                    BackgroundColor = Colors.Transparent,
                    TextColor = LinkGreen,
                    BorderColor = LinkGreen,
                    BorderWidth = 1,
                    FontSize = 14,
                    Padding = new Thickness(12, 8),
                    CornerRadius = 12,
                    Margin = new Thickness(0, 0, 8, 8)
                };
                button.Clicked += async (_, _) => await OpenLinkAsync(kind, id);
                LinkRow.Children.Add(button);
            }
        }

        private static Task OpenLinkAsync(StepLinkKind kind, int id)
        {
            // Any kind other than Contact opens the account detail page.
            return kind == StepLinkKind.Contact
                ? GuideNavigation.ContactDetailAsync(id)
                : GuideNavigation.AccountDetailAsync(id);
        }
    }
}
