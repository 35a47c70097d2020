namespace System
{
    /// <summary>
    /// string.Split(string) as .NET Core has it, for net48; shared by the OCR service and the client.
    /// </summary>
    public static class StringExtensions
    {
        public static string[] Split(this string text, string separator, StringSplitOptions options = StringSplitOptions.None)
        {
            return text.Split(new[] { separator }, options);
        }
    }
}
