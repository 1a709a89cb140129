using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RennoVik.SSO.Utils.User
{
    public static class PasswordGenerator
    {
        private const string UpperCase = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string LowerCase = "abcdefghijklmnopqrstuvwxyz";
        private const string Digits = "0123456789";
        private const string SpecialChars = "!@#$%^&*()-+=~.";
        private const int MinLength = 6;

        /// <summary>
        /// Lengths below 6 become 6. One character from each required class goes in first, the rest
        /// come from the combined pool, and the whole is shuffled. With specials, length 6 means 4
        /// fixed and 2 pooled characters.
        /// </summary>
        public static string GeneratePassword(int length, bool specialChars = false)
        {

            if (length < MinLength)
            {
                length = MinLength;
            }

            // Create a string builder to hold the password
            var passwordBuilder = new StringBuilder();

            if(specialChars == true)
            {
                // Add special chars to the password builder
                passwordBuilder.Append(GetRandomChar(SpecialChars));
            }

            // Add one character from each character type
            passwordBuilder.Append(GetRandomChar(UpperCase));
            passwordBuilder.Append(GetRandomChar(LowerCase));
            passwordBuilder.Append(GetRandomChar(Digits));

            // Build a string of all the characters we can use in the remaining positions
            var charPool = $"{UpperCase}{LowerCase}{Digits}";

            if (specialChars == true)
            {
                charPool = $"{charPool}{SpecialChars}";
            }

            // Add remaining characters to fill up to the desired length
            var remainingLength = length - passwordBuilder.Length;
            for (var i = 0; i < remainingLength; i++)
            {
                passwordBuilder.Append(GetRandomChar(charPool));
            }

            // Shuffle the password characters
            return new string(passwordBuilder.ToString().OrderBy(_=> RandomNumberGenerator.GetInt32(int.MaxValue)).ToArray());
        }

        private static char GetRandomChar(string source)
        {
            return source[RandomNumberGenerator.GetInt32(source.Length)];
        }
    }
}
