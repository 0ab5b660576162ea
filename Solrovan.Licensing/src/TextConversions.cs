/*
 * Turns arbitrary text into a name usable as a file name: each character the platform forbids in
 * file names becomes an underscore, and an underscore is prefixed when the result does not start
 * with a letter or underscore.
 */
using System.IO;
using System.Text;

namespace Solrovan.Licensing
{
    public static class TextConversions
    {
        public static string ReplaceInvalidCharacters(string text)
        {
            var stringBuilder = new StringBuilder();
            foreach (var character in text)
            {
                stringBuilder.Append(IsInvalidCharacter(character) ? '_' 
					: character);
            }

            var result = stringBuilder.ToString();
            // Example: "1/2" becomes "1_2" and then "_1_2". Empty input throws here because
            // result[0] does not exist.
            if (!char.IsLetter(result[0]) && result[0] != '_')
            {
                return '_' + result;
            }

            return result;
        }

        private static bool IsInvalidCharacter(char character)
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            foreach (var invalidChar in invalidChars)
            {
                if (character == invalidChar)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
