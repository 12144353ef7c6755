namespace LeftForYou.Controls;

/// <summary>One row of an account list.</summary>
public partial class AccountCardView : ContentView
{
    /// <summary>
    /// The card's layout and bindings come from its XAML, which InitializeComponent loads.
    /// </summary>
    public AccountCardView()
    {
        InitializeComponent();
    }
}
