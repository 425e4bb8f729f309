namespace SoltaRia.GALRILOR
{
    /// <summary>
    /// A Lexical class to read only the commands from a pdf document into string buffer.
    /// </summary>
    public class PDFParserS
    {
        /// <summary>
        /// Number of recently seen chars to track.
        /// </summary>
        private const int _numberOfCharsToKeep = 15;

        /// <summary>
        /// Read all of the pdf and pull out the commands only exposing a string.
        /// </summary>
        /// <param name="input">A Valid PDF as a byte array.</param>
        /// <returns>Extracted PDF text.</returns>
        public string ExtractTextFromPDFBytes(byte[] input)
        {
            // Null or empty input returns an empty string, as does any exception below.
            if (input == null || input.Length == 0)
            {
                return "";
            }
            try
            {
                string resultString = string.Empty;
                // Flag showing if we are we currently inside a text object.
                bool inTextObject = false;
                // Flag showing if the next character is literal e.g. '\\' to allow for  escaped things like \r in the text.
                bool nextLiteral = false;
                // () Bracket nesting level. Text appears inside a pair of unquoted brackets.
                int bracketDepth = 0;
                // A buffer which can be used to detected double character commands 'Td'
                char[] previousCharacters
                    = new char[_numberOfCharsToKeep];

                // The window starts as spaces so that a token at the very start of the data has
                // the leading whitespace CheckToken requires.
                for (int j = 0; j < _numberOfCharsToKeep; j++)
                {
                    previousCharacters[j] = ' ';
                }
                for (int i = 0; i < input.Length; i++)
                {
                    // Each byte maps straight to one char from 0 to 255. Stream filters are not
                    // decoded, so only text stored uncompressed is found.
                    char c = (char)input[i];
                    if (inTextObject)
                    {
                        // Position the text
                        if (bracketDepth == 0)
                        {
                            // This check runs before the current char enters the window. An
                            // operator therefore matches the last four chars: whitespace, two
                            // letters, whitespace. For example, " Td " adds "\n\r".
                            if (CheckToken(new string[] { "TD", "Td" }, previousCharacters))
                            {
                                resultString += "\n\r";

                            }
                            else
                                if (CheckToken(new string[] { "'", "T*", "\"" }, previousCharacters))
                                {
                                    resultString += "\n";
                                }
                                else
                                    if (CheckToken(new string[] { "Tj" }, previousCharacters))
                                    {
                                        resultString += " ";
                                    }
                        }

                        // End of a text object, also go to a new line.
                        if (bracketDepth == 0 &&
                            CheckToken(new string[] { "ET" }, previousCharacters))
                        {
                            inTextObject = false;
                            resultString += " ";
                        }
                        else
                            // See section 5.3 of the PDF 1.4 reference.
                            // Start of a string.
                            if (c == '(' &&
                                bracketDepth == 0 &&
                                nextLiteral == false)
                            {
                                // Only depths 0 and 1 are tracked. A nested "(" is kept as text,
                                // and the first unescaped ")" ends the string.
                                bracketDepth = 1;

                            }
                            else
                                // End of a string.
                                if (c == ')' &&
                                    bracketDepth == 1 &&
                                    nextLiteral == false)
                                {
                                    bracketDepth = 0;

                                }
                                else
                                    // Text inside of string delimiters - append to the result.
                                    if (bracketDepth == 1)
                                    {
                                        // A backslash makes the next char literal, so "\)" is kept
                                        // as ")" and does not close the string. An escape such as
                                        // "\n" is kept as the letter n.
                                        if (c == '\\' && nextLiteral == false)
                                        {
                                            nextLiteral = true;

                                        }
                                        else
                                        {
                                            // Only chars 32 to 126 and 128 to 254 are kept.
                                            // Control chars, 127 and 255 are dropped.
                                            if (c >= 32 && c <= 126 ||
                                                (c >= 128 && c < 255))
                                                resultString
                                                    += c.ToString(System.Globalization.CultureInfo.InvariantCulture);

                                            nextLiteral = false;

                                        }

                                    }
                    }
                    // Store the recent characters for
                    // when we have to go back for a checking.
                    for (int j = 0; j < (_numberOfCharsToKeep - 1); j++)
                    {
                        previousCharacters[j] = previousCharacters[j + 1];
                    }
                    // The window shifts left by one each byte, so the newest char is always at
                    // index 14.
                    previousCharacters[_numberOfCharsToKeep - 1]
                        = c;
                    // Start of a text object.
                    if (!inTextObject)
                    {
                        // BT is seen only once the whitespace after it has been read, so text
                        // collection starts with the next byte.
                        if (CheckToken(new string[] { "BT" }, previousCharacters))
                        {
                            inTextObject = true;

                        }
                    }
                }

                return resultString;
            }
            catch
            {
                return "";
            }

        }


        /// <summary>
        /// A two-letter token must sit at indexes 12 and 13, with a space, CR or LF at 11 and at
        /// 14. A one-char token is skipped, so it never matches.
        /// </summary>
        private bool CheckToken(string[] tokens, char[] recent)
        {
            foreach (string token in tokens)
            {
                if (token.Length > 1)
                {
                    if ((recent[_numberOfCharsToKeep - 3] == token[0]) &&
                        (recent[_numberOfCharsToKeep - 2] == token[1]) &&
                        ((recent[_numberOfCharsToKeep - 1] == ' ') ||
                         (recent[_numberOfCharsToKeep - 1] == 0x0d) ||
                         (recent[_numberOfCharsToKeep - 1] == 0x0a)) &&
                        ((recent[_numberOfCharsToKeep - 4] == ' ') ||
                         (recent[_numberOfCharsToKeep - 4] == 0x0d) ||
                         (recent[_numberOfCharsToKeep - 4] == 0x0a))
                       )
                    {
                        return true;
                    }
                }
                else
                {
                    continue;
                }
            }
            return false;

        }
    }
}
