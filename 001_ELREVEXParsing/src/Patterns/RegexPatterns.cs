/*
 * Shared regular-expression fragments for leading characters, trailing checksums, bracketed text,
 * numbers and version strings.
 */
namespace ELREVEX.Parsing.Patterns
{
    public static class RegexPatterns
    {
        public const string Any = ".*";
        public const string AnyChecksum = @"\*..$";
        /// <summary>
        /// The first character may be anything, such as a sign or digit, and the digits and dot
        /// after it are all optional.
        /// </summary>
        public const string AnyDouble = @".\d*\.?\d*";
        public const string AnyInBrackets = @"\[.*\]";
        public const string AnySignedDouble = "[-+]?[0-9]+\\.?[0-9]*";
        public const string EndOfLine = "$";
        public const string StartWithAmpersand = @"^\&";
        public const string StartWithAt = @"^\@";
        public const string StartWithBang = @"^\!";
        public const string StartWithHash = @"^\#";
        public const string StartWithStar = @"^\*";
        public const string VersionNumber = @"\d+\.\d+\.\d+";
    }
}
