using System.Text.RegularExpressions;

namespace LeftForYou.Services;

/// <param name="Text">Literal segment text (for <see cref="StepLinkKind"/> tokens, the label before <c>::</c>).</param>
public readonly record struct StepLinkSegment(string Text, StepLinkKind? Kind, int? Id);

/// <summary>
/// Bracket markup: plain text plus optional <c>[[account::Title]]</c> / <c>[[contact::Name]]</c> tokens.
/// An empty kind <c>[[::Label]]</c> is literal text only.
/// </summary>
public static class StepLinkMarkup
{
    public const string ContactKind = "contact";
    public const string AccountKind = "account";

    /// <summary>
    /// The kind match is case-insensitive and the label is lazy, so "[[a]] x [[b]]" yields two
    /// separate tokens; a bare "::" marks a literal label.
    /// </summary>
    static readonly Regex Token = new(
        @"\[\[(?<kind>(account|contact)::|::)(?<label>.+?)\]\]",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
}
