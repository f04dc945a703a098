namespace BRARETEC.CsvFile {
    /// <summary>
    ///     Defines common properties and value for <see cref="CsvFileReader" /> and <see cref="CsvFileWriter" />.
    /// </summary>
    public abstract class CsvFileCommon {
        /// <summary>
        ///     Delimiter, quote and line break characters.
        /// </summary>
        protected char[] SpecialChars = { ';', '"', '\r', '\n' };

        /// <summary>
        ///     Field delimiter character.
        /// </summary>
        public char Delimiter {
            // Reads and writes go through SpecialChars, so the array always holds the current
            // delimiter and quote for scanning.
            get => SpecialChars[DelimiterIndex];
            set => SpecialChars[DelimiterIndex] = value;
        }

        /// <summary>
        ///     Field quote character.
        /// </summary>
        /// <remarks>
        ///     This character is used to quote field values which, for example, contain a <see cref="Delimiter" />.
        ///     <para>
        ///         The default value is '"' (without the single quotes).
        ///     </para>
        /// </remarks>
        public char Quote {
            get => SpecialChars[QuoteIndex];
            set => SpecialChars[QuoteIndex] = value;
        }

        /// <summary>
        /// These must match the positions Delimiter and Quote use in SpecialChars, 0 and 1. The
        /// line breaks occupy 2 and 3.
        /// </summary>
        private const int DelimiterIndex = 0;
        private const int QuoteIndex = 1;
    }
}
