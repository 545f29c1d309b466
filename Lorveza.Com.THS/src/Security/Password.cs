using System.Linq;
using System.Security.Cryptography;
using Xamarin.Forms;

namespace Lorveza.Com.THS.Security
{
    public static class Password
    {
        const string AlphaNumerics = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        const string NonAlphaNumerics = "!@#$%^&*()_-+=[{]};:<>|./?";

        /// <summary>
        /// Score, colour and label of a password's strength for the password entry's status line.
        /// </summary>
        public class StrengthInfo
        {
            public StrengthScore PasswordStrengthScore { get; set; }
            public Color PasswordStrengthColor { get; set; }
            public string PasswordStrengthLabel { get; set; }
        }

        /// <summary>
        /// One point each for: any text, 8 or more characters, 12 or more, both letter cases, a
        /// digit, a non-alphanumeric character; so 1 (Useless) to 6 (VeryStrong), 0 (None) when
        /// empty.
        /// </summary>
        public static StrengthInfo GetPasswordStrengthScore(string password)
        {
            int score = 0;
            if (!string.IsNullOrEmpty(password))
            {
                score = 1;
                if (password.Length >= 8) score++;
                if (password.Length >= 12) score++;
                if (password.Any(char.IsLower) && password.Any(char.IsUpper)) score++;
                if (password.Any(char.IsDigit)) score++;
                if (password.Any(c => !char.IsLetterOrDigit(c))) score++;
            }

            var strengthScore = (StrengthScore)score;
            Color color;
            switch (strengthScore)
            {
                case StrengthScore.Weak: color = Color.OrangeRed; break;
                case StrengthScore.Medium: color = Color.DarkOrange; break;
                case StrengthScore.Strong: color = Color.Green; break;
                case StrengthScore.VeryStrong: color = Color.DarkGreen; break;
                default: color = Color.Red; break;
            }

            return new StrengthInfo
            {
                PasswordStrengthScore = strengthScore,
                PasswordStrengthColor = color,
                PasswordStrengthLabel = strengthScore.ToString()
            };
        }

        /// <summary>
        /// Random password of the given length holding nonAlphaNumericCount characters that are
        /// neither letters nor digits.
        /// </summary>
        public static string Generate(int length, int nonAlphaNumericCount)
        {
            var chars = new char[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < length; i++)
                {
                    var set = i < nonAlphaNumericCount ? NonAlphaNumerics : AlphaNumerics;
                    chars[i] = set[RandomIndex(rng, set.Length)];
                }
                // Shuffle so the special characters do not all lead.
                for (int i = length - 1; i > 0; i--)
                {
                    int j = RandomIndex(rng, i + 1);
                    (chars[i], chars[j]) = (chars[j], chars[i]);
                }
            }
            return new string(chars);
        }

        static int RandomIndex(RandomNumberGenerator rng, int count)
        {
            var bytes = new byte[4];
            rng.GetBytes(bytes);
            return (int)(System.BitConverter.ToUInt32(bytes, 0) % (uint)count);
        }
    }
}
