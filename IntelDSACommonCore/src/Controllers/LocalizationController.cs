/*
 * Converts between culture names and UserLanguage members, whose names use an underscore where the
 * culture name has a hyphen. Names that map to no member throw ArgumentException, and
 * SetThreadCulture applies a member to the calling thread.
 */
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using System;
using System.Globalization;
using System.Threading;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// Maps language and country codes and culture names to the supported cultures; an
    /// unsupported one throws ArgumentException.
    /// </summary>
    public class LocalizationController : ILocalization
    {
        public UserLanguage GetUserLanguageFromUriPath(string language, string country)
        {
            // Joins the two path parts with a hyphen, so "de" and "DE" become "de-DE", and then
            // checks them as GetUserLanguageFromCultureName does.
            return GetUserLanguageFromCultureName(language + "-" + country);
        }

        public void SetThreadCulture(UserLanguage userLanguage)
        {
            // Swaps the underscore back to a hyphen, as in "en_US" to "en-US". Both the culture
            // and the UI culture are set, so formatting and resource lookup agree.
            var culture = new CultureInfo(userLanguage.ToString().Replace('_', '-'));
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        public static UserLanguage GetUserLanguageFromCultureName(string cultureName)
        {
            string name = cultureName?.Replace('-', '_');
            // After the hyphen becomes an underscore, as in "en-US" to "en_US", the name must be
            // five characters long, parse without regard to case, and match its member's ToString.
            // This means "EN-us" gives the same member as "en-US".
            if (name == null || name.Length != 5 || !Enum.TryParse(name, true, out UserLanguage userLanguage) ||
                !string.Equals(userLanguage.ToString(), name, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"Unsupported culture '{cultureName}'", nameof(cultureName));
            }

            return userLanguage;
        }
    }
}
