// Stand-in for the password rules of Ignite.Common, the maker's shared library, which is not
// served here. The checks follow the flag names and the messages the app shows for each flag.
using System.Collections.Generic;
using System.Linq;
using Ignite.Common.Models.PasswordRestrictionsWeb;

namespace Ignite.Common.Models.PasswordRestrictionsWeb
{
    public class PasswordRestrictionFlags
    {
        /// <summary>The password is shorter than 12 characters.</summary>
        public bool TwelveCharactersFail { get; set; }

        /// <summary>The password holds three consecutive characters of a name or the user name.</summary>
        public bool ThreeConsecutiveFail { get; set; }

        /// <summary>Fewer than three of: an upper case letter, a lower case letter, a digit, a special character.</summary>
        public bool RequirementsScoreFail { get; set; }
    }
}

namespace Ignite.Common.PasswordRestricionsWeb
{
    public static class PasswordRestrictions
    {
        public static PasswordRestrictionFlags CheckPasswordRequirements(string password, List<string> personalInfo)
        {
            password = password ?? "";
            int score = (password.Any(char.IsUpper) ? 1 : 0)
                + (password.Any(char.IsLower) ? 1 : 0)
                + (password.Any(char.IsDigit) ? 1 : 0)
                + (password.Any(c => !char.IsLetterOrDigit(c)) ? 1 : 0);
            return new PasswordRestrictionFlags
            {
                TwelveCharactersFail = password.Length < 12,
                ThreeConsecutiveFail = (personalInfo ?? new List<string>()).Any(info => SharesThreeConsecutive(password, info)),
                RequirementsScoreFail = score < 3
            };
        }

        static bool SharesThreeConsecutive(string password, string info)
        {
            if (string.IsNullOrEmpty(info))
                return false;
            string lowerPassword = password.ToLowerInvariant(), lowerInfo = info.ToLowerInvariant();
            for (int i = 0; i + 3 <= lowerInfo.Length; i++)
                if (lowerPassword.Contains(lowerInfo.Substring(i, 3)))
                    return true;
            return false;
        }
    }
}
