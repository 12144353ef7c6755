using LeftForYou.Models;

namespace LeftForYou.Services;

/// <summary>How many people to call and files a guide keeps.</summary>
public static class PersonListLimits
{
    public const int MaxContacts = 50;
    public const int MaxDocuments = 100;

    public static bool ContactsAreFull(IReadOnlyCollection<PersonContact> contacts) => contacts.Count >= MaxContacts;

    public static bool DocumentsAreFull(IReadOnlyCollection<GuideDocument> documents) => documents.Count >= MaxDocuments;
}
