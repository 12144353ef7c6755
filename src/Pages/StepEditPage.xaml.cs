using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace LeftForYou.Pages;

[QueryProperty(nameof(ItemId), "id")]
public partial class StepEditPage : ContentPage
{
    /// <summary>
    /// إنشاء صفحة تعديل خطوة وربطها بـ ViewModel.
    /// الهدف: تحميل بيانات الخطوة قبل دخول المستخدم للتعديل.
    /// </summary>
    public StepEditPage()
    {
        InitializeComponent();
        // The view model comes from the app's service container.
        BindingContext = App.Services.GetRequiredService<ViewModels.StepEditViewModel>();
    }

    /// <summary>
    /// تلقي معرف الخطوة من مسار الصفحة وتحميل التفاصيل.
    /// الهدف: فتح الصفحة مباشرة على خطوة معروفة من قائمة الدليل.
    /// </summary>
    public string ItemId
    {
        set
        {
            // A route id that fails to parse, or a missing view model, leaves ItemId unchanged, so
            // the page opens without loading any step.
            if (BindingContext is ViewModels.StepEditViewModel viewModel && int.TryParse(value, out var itemId))
                viewModel.ItemId = itemId;
        }
    }

    /// <summary>
    /// تحميل قائمة الروابط عند ظهور الصفحة.
    /// الهدف: تجهيز اختيار الحسابات وجهات الاتصال عند فتح صفحة التعديل.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Pickers reload on every appearance, so accounts or contacts added elsewhere show up on
        // return.
        if (BindingContext is ViewModels.StepEditViewModel viewModel)
            await viewModel.LoadLinkPickersAsync();
    }
}
