using System.Text.RegularExpressions;

namespace LeftForYou.Services;

public enum StepLinkKind
{
    Account,
    Contact
}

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

    /// <summary>
    /// Splits a body into text and link segments; each link's Id is the account (by title) or the
    /// contact (by name) that its label names, or null when nothing has that name.
    /// </summary>
    public static IReadOnlyList<StepLinkSegment> Parse(string? body)
    {
        var segments = new List<StepLinkSegment>();
        if (string.IsNullOrEmpty(body))
            return segments;

        var database = Application.Current is null ? null : App.Services?.GetService<Data.AppDatabase>();
        var position = 0;
        foreach (Match match in Token.Matches(body))
        {
            if (match.Index > position)
                segments.Add(new StepLinkSegment(body[position..match.Index], null, null));
            var label = match.Groups["label"].Value;
            var kindText = match.Groups["kind"].Value.TrimEnd(':');
            if (kindText.Length == 0)
            {
                segments.Add(new StepLinkSegment(label, null, null));
            }
            else
            {
                var kind = string.Equals(kindText, AccountKind, StringComparison.OrdinalIgnoreCase) ? StepLinkKind.Account : StepLinkKind.Contact;
                segments.Add(new StepLinkSegment(label, kind, database?.FindLinkTargetId(kind, label)));
            }

            position = match.Index + match.Length;
        }

        if (position < body.Length)
            segments.Add(new StepLinkSegment(body[position..], null, null));
        return segments;
    }
}
