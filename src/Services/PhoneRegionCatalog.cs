namespace LeftForYou.Services;

public sealed record PhoneRegion(string Code, string DisplayName);

/// <summary>The regions the phone settings offer, by ISO code.</summary>
public static class PhoneRegionCatalog
{
    public static readonly IReadOnlyList<PhoneRegion> All =
    [
        new("AR", "阿根廷"), new("AE", "阿联酋"), new("BR", "巴西"), new("MY", "马来西亚"),
        new("PH", "菲律宾"), new("JP", "日本"), new("IT", "意大利"), new("FR", "法国"),
        new("TH", "泰国"), new("CH", "瑞士"), new("KR", "韩国"), new("US", "美国"),
        new("LA", "老挝"), new("PL", "波兰"), new("KH", "柬埔寨"), new("TW", "台湾"),
        new("MX", "墨西哥"), new("PT", "葡萄牙"), new("IN", "印度"), new("RU", "俄罗斯"),
        new("VN", "越南"), new("GB", "英国"), new("HK", "中国香港"), new("QA", "卡塔尔"),
    ];

    public static PhoneRegion Default { get; } = All.First(r => r.Code == AppConfig.DefaultCountryCode);

    /// <summary>Finds a region by its code or its name; anything else gives the default.</summary>
    public static PhoneRegion ResolveOrDefault(string? codeOrName) =>
        All.FirstOrDefault(r => string.Equals(r.Code, codeOrName?.Trim(), StringComparison.OrdinalIgnoreCase) || r.DisplayName == codeOrName)
        ?? Default;
}
