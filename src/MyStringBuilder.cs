/*
 * Builds display text in a fluent chain, placing a separator before each non-empty piece according
 * to flags set by the preceding calls. A blank paragraph beats a line break, which beats a comma;
 * with no flag set, pieces are joined directly. For example
 * AddText("a").AddTextAfterComma("b").AddTextNextLine("c") yields "a, b", then a newline and "c".
 */
using System.Linq;
using System.Text;
using UnityEngine;

namespace Infrastructure
{
    public class MyStringBuilder
    {
        private StringBuilder str;
        public int Length { get => str.Length; }
        private bool nextParagraph = false;
        private bool nextLine = false;
        /// <summary>
        /// Starts true but has no effect on the first piece, since separators are only written once
        /// the buffer is non-empty.
        /// </summary>
        private bool nextComma = true;

        public MyStringBuilder()
        {
            str = new StringBuilder();
        }

        public MyStringBuilder AddText(string text)
        {
            // Empty text returns before the flags are cleared, so a requested separator stays
            // pending for the next non-empty piece.
            if (string.IsNullOrEmpty(text))
            {
                return this;
            }

            if (str.Length > 0)
            {
                if (nextParagraph)
                {
                    str.AppendLine();
                    str.AppendLine();
                }
                else if (nextLine)
                {
                    str.AppendLine();
                }
                else if (nextComma)
                {
                    str.Append(", ");
                }
            }

            nextParagraph = false;
            nextLine = false;
            nextComma = false;

            str.Append(text);
            return this;
        }

        public MyStringBuilder NextParagraph()
        {
            nextParagraph = true;

            return this;
        }

        public MyStringBuilder NextLine()
        {
            nextLine = true;

            return this;
        }

        public MyStringBuilder AddComma()
        {
            nextComma = true;

            return this;
        }

        public MyStringBuilder AddTextNextParagraph(string text = "")
        {
            NextParagraph();
            AddText(text);

            return this;
        }

        public MyStringBuilder AddTextNextLine(string text = "")
        {
            NextLine();
            AddText(text);

            return this;
        }

        public MyStringBuilder AddTextAfterComma(string text = "")
        {
            AddComma();
            AddText(text);

            return this;
        }

        public override string ToString()
        {
            return str.ToString();
        }
    }
}
