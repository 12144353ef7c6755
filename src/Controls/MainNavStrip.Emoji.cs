/*
 * Builds a horizontally scrolling strip of six tappable cards, each navigating to one app section
 * and highlighting itself when App.CurrentSection matches that section. Each card gets its own
 * highlight closure, kept in _highlightAppliers so ApplyCurrentHighlight can refresh every card at
 * once on the main thread, while a tap reruns only the tapped card's closure after navigating.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;

namespace LeftForYou.Controls;

public sealed class MainNavStrip : ContentView
{
    /// <summary>
    /// One closure per card, in the order added; each reads App.CurrentSection when run, so running
    /// them all after a section change recolors the whole strip.
    /// </summary>
    readonly List<Action> _highlightAppliers = new();

    public MainNavStrip()
    {
        var scroll = new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
        };
        var row = new HorizontalStackLayout
        {
            Spacing = 8,
            Padding = new Thickness(12, 8),
        };
        AddButton(row, "home", "Home", "🏠", "🏠", () => Nav.Replace("/"));
        AddButton(row, "menu", "Menu", "🥬", "🥬", () => Nav.Replace("/menu"));
        AddButton(row, "map", "Map", "🗺", "🗺", () => Nav.Replace("/map"));
        AddButton(row, "donate", "$1 Fridge+", "☕️", "☕️", () => Nav.Replace("/donate"));
        AddButton(row, "grow", "Gardens", "🌱", "🌱", () => Nav.Replace("/grow"));
        AddButton(row, "more", "More", "⋯", "⋯", () => Nav.Replace("/more"));
        scroll.Content = row;
        Content = scroll;
    }

    /// <summary>
    /// Callable from any thread; the closures change UI elements, so they are queued to the main
    /// thread.
    /// </summary>
    public void ApplyCurrentHighlight() =>
        MainThread.BeginInvokeOnMainThread(() =>
        {
            foreach (var apply in _highlightAppliers)
                apply();
        });

    void AddButton(
        HorizontalStackLayout row,
        string section,
        string label,
        string icon,
        string iconOn,
        Func<Task> navigate)
    {
        var emoji = new Label
        {
            Text = icon,
            FontSize = 20,
            HorizontalOptions = LayoutOptions.Center,
        };
        var text = new Label
        {
            Text = label,
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
        };
        var stack = new VerticalStackLayout
        {
            Spacing = 2,
            HorizontalOptions = LayoutOptions.Center,
        };
        stack.Add(emoji);
        stack.Add(text);
        // Colors change only when stack sits inside wrap inside a Border, because
        // stack.Parent?.Parent must be that Border; otherwise only the emoji text is set.
        var apply = () =>
        {
            var on = App.CurrentSection == section;
            emoji.Text = on ? iconOn : icon;
            if (stack.Parent?.Parent is Border b)
            {
                b.BackgroundColor = on ? AppTheme.HeroGreen : AppTheme.CardBackground;
                b.Stroke = on ? AppTheme.HeroGreen : Color.FromArgb("#E6E0D8");
                text.TextColor = on ? Colors.White : AppTheme.CardLabel;
            }
        };
        // At this point the stack has no parent yet, so only the emoji is updated.
        apply();
        var tap = new TapGestureRecognizer();
        // Only the tapped card is refreshed here, after navigation and a 50 ms delay; the other
        // cards keep their old look until ApplyCurrentHighlight runs.
        tap.Tapped += async (_, _) =>
        {
            await navigate();
            await Task.Delay(50);
            MainThread.BeginInvokeOnMainThread(apply);
        };
        var wrap = new Grid
        {
            WidthRequest = 50,
            HeightRequest = 50,
        };
        wrap.Add(stack);
        wrap.GestureRecognizers.Add(tap);
        var card = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = 12 },
            StrokeThickness = 1,
            Padding = 0,
            Content = wrap,
        };
        // Now stack.Parent is wrap and wrap.Parent is card, so background, stroke and label colors
        // are applied too.
        apply();
        _highlightAppliers.Add(apply);
        row.Add(card);
    }
}
