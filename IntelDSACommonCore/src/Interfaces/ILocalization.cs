using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Maps caller languages to the supported cultures.
    /// </summary>
    public interface ILocalization
    {
        UserLanguage GetUserLanguageFromUriPath(string language, string country);

        void SetThreadCulture(UserLanguage userLanguage);
    }
}
