/*
 * Draws a label's text word by word so that spans between "<Bold>" and "</Bold>" tags render in a
 * bold copy of the label's font, with its own line wrapping. OnPaint pads the tags with spaces,
 * splits on single spaces and switches the current font at each tag. It then measures each word.
 * PaintWord draws a word at a running point and moves that point right, wrapping to the left edge
 * when the word would reach the right edge. A word wider than the label goes to
 * SplitWordByCharacters, which breaks it into chunks that each fit and paints each chunk through
 * PaintWord.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsSyranexInstaller.src.com.SyriNia.PanelTypes.CustomControls {
    public class FormattedLabel : Label {
        protected override void OnPaint(PaintEventArgs e) {
            Point currentPoint = new Point(0, 0);
            Font defaultFont = this.Font;
            Font boldFont = new Font(defaultFont, FontStyle.Bold);
            Font currentFont = defaultFont;

            // Tags are matched only as whole words, which PadBoldTags ensures by surrounding each
            // tag with spaces.
            foreach (string word in PadBoldTags(Text).Split(' ')) {
                switch (word) {
                    case ("<Bold>"):
                        currentFont = boldFont;
                        continue;
                    case ("</Bold>"):
                        currentFont = defaultFont;
                        continue;
                }

                SizeF size = TextRenderer.MeasureText(word, currentFont);
                // Words that fit go straight to PaintWord; only a word wider than the whole label
                // is broken by character.
                if (size.Width > Width) {
                    SplitWordByCharacters(e, word, size, ref currentPoint, currentFont);
                    continue;
                }
                PaintWord(e, word, size, ref currentPoint, currentFont);
            } 
            boldFont.Dispose();
        }

        private void SplitWordByCharacters(PaintEventArgs e, string word, SizeF size, ref Point currentPoint, Font currentFont) {
            string newWord = "";
            SizeF newWordSize = new Size(0,0);
            foreach (char character in word) {
                SizeF candidateSize = TextRenderer.MeasureText(newWord + character.ToString(), currentFont);
                // When the next character would push the chunk past the label width, the chunk
                // built so far is painted and a new chunk starts with that character. With width
                // 100 and chunk "abcd" measuring 95, a candidate "abcde" measuring 118 paints
                // "abcd" and starts a new chunk "e".
                if (candidateSize.Width > Width) {
                    PaintWord(e, newWord, newWordSize, ref currentPoint, currentFont);
                    newWord = character.ToString();
                    newWordSize = TextRenderer.MeasureText(newWord, currentFont);
                }
                else {
                    newWord += character.ToString();
                    newWordSize = candidateSize;
                }                 
            }  
            // The last chunk is painted after the loop.
            if (newWord.Length > 0) {
                PaintWord(e, newWord, newWordSize, ref currentPoint, currentFont);
            }
        }

        private void PaintWord(PaintEventArgs e, string word, SizeF size, ref Point currentPoint, Font currentFont) {  
            int width = Convert.ToInt32(size.Width, System.Globalization.CultureInfo.InvariantCulture);
            int height = Convert.ToInt32(size.Height, System.Globalization.CultureInfo.InvariantCulture);
            Rectangle wordRectangle = new Rectangle(currentPoint, new Size(width, height));

            // Wraps to a new line, one word-height down, when the word would reach the right edge
            // of the label.
            if (currentPoint.X + wordRectangle.Width >= Width) {
                currentPoint = new Point(0, currentPoint.Y + wordRectangle.Height);
            }
            TextRenderer.DrawText(e.Graphics, word, currentFont, currentPoint, ForeColor, TextFormatFlags.SingleLine);
            currentPoint = new Point(currentPoint.X + wordRectangle.Width, currentPoint.Y);
        }

        private string PadBoldTags(string text) {
            text = text.Replace("<Bold>", " <Bold> ");
            text = text.Replace("</Bold>", " </Bold> ");
            // Collapses the double spaces left where a tag already had a space beside it; "a
            // <Bold>b" becomes "a  <Bold> b" and then "a <Bold> b".
            text = text.Replace("  ", " ");
            return text;
        }
   }
}
