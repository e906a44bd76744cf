namespace Cyrotor.Extension
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text cut to at most maxLength characters; null stays null.
        /// </summary>
        public static string ExtractField(this string text, int maxLength)
        {
            if ((text == null) || (text.Length <= maxLength))
                return text;

            return text.Substring(0, maxLength);
        }
    }
}
