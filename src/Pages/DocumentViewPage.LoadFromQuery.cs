/*
 * Document view page where setting the "id" query value starts the view model's load, and the
 * returned task is discarded rather than awaited.
 */
using LeftForYou.ViewModels;
using Microsoft.Maui.Controls;

namespace LeftForYou.Pages;

[QueryProperty(nameof(ItemId), "id")]
public partial class DocumentViewPage : ContentPage
{
    public DocumentViewPage() { InitializeComponent(); }
    public string ItemId
    {
        set => _ = ((DocumentViewViewModel)BindingContext).LoadAsync(value);
    }
}
