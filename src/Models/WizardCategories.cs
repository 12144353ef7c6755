namespace LeftForYou.Models;

/// <summary>Account categories that the setup wizard files its logins under.</summary>
public static class DocumentCategories
{
    public const string EmailAccounts = "Email and online accounts";
    public const string IdsDocuments = AccountCategories.Other;
}

/// <summary>The wizard's logins; each is one account, found again by its CredentialPage.</summary>
public static class CredentialPages
{
    public const string EmailAccount = "Email Account";
    public const string Phone = "Phone";
    public const string Authenticator = "Authenticator";
    public const string Bank = "Bank";
    public const string Electric = "Electric";
    public const string Water = "Water";
    public const string Gas = "Gas";
    public const string Internet = "Internet";

    public static string CategoryOf(string page) => page switch
    {
        EmailAccount => DocumentCategories.EmailAccounts,
        Phone or Authenticator or Bank => DocumentCategories.IdsDocuments,
        _ => AccountCategories.Bills
    };
}
