/*
 * Code-behind for a content view that only loads its XAML layout and adds no behavior.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using LeftForYou.Models;
using LeftForYou.ViewModels;

namespace LeftForYou.Controls;

public partial class AccountCardView : ContentView
{
    public AccountCardView()
    {
        InitializeComponent();
    }
}
