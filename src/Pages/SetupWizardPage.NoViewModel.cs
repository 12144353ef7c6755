/*
 * Page code-behind that only builds its XAML-defined layout.
 */
using Microsoft.Maui.Controls;
using LeftForYou.ViewModels;

namespace LeftForYou.Pages;

public partial class SetupWizardPage : ContentPage
{
    public SetupWizardPage()
    {
        InitializeComponent();
    }
}
