using LeftForYou.Services;

namespace LeftForYou.Markup;

/// <summary>
/// {markup:Translate Key=Nav_Home}: a binding to LocalizationService's indexer, so the text is
/// read again when the language changes.
/// </summary>
[ContentProperty(nameof(Key)), AcceptEmptyServiceProvider]
public sealed class TranslateExtension : IMarkupExtension<BindingBase>
{
    public string Key { get; set; } = string.Empty;

    public BindingBase ProvideValue(IServiceProvider serviceProvider) =>
        new Binding($"[{Key}]", BindingMode.OneWay, source: LocalizationService.Instance);

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
