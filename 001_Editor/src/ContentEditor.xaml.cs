/*
 * Edits an indented outline in a RichTextBox, where each paragraph is one line and its count of
 * leading spaces gives its nesting level. LoadContent turns text into one paragraph per non-empty
 * line, and getAllText joins the first run of each paragraph back into text. Key, mouse, focus and
 * text-change handlers all lead to markIntend, which resets paragraph formatting and then
 * highlights the caret line's same-level neighbours, its parent and its direct children. After
 * each edit the whole text goes to the optional Verify callback, whose result shows or hides
 * warningButton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Editor
{
    public partial class ContentEditor
    {
        /// <summary>
        /// Called with the full text on every text change once the control is loaded; a false
        /// result shows warningButton, and null or true hides it.
        /// </summary>
        public Func<string, bool> Verify { get; set; }

        /// <summary>
        /// Whitespace-only content counts as empty, because getAllText reads only the first run of
        /// each paragraph.
        /// </summary>
        public bool HasText => !string.IsNullOrWhiteSpace(getAllText());

        /// <summary>
        /// The Blocks.Clear and the new paragraphs sit inside one BeginChange/EndChange pair, so
        /// they are applied as one change. A null text leaves the document empty.
        /// </summary>
        public void LoadContent(string text)
        {
            tbox.BeginChange();
            tbox.Document.Blocks.Clear();

            // Splitting on both CR and LF with RemoveEmptyEntries drops blank lines, so "a\r\n\r\n
            // b" yields two paragraphs. Only trailing whitespace is trimmed below, because leading
            // spaces encode the level.
            var parags = text?.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (parags != null)
            {
                foreach (var p in parags)
                {
                    var parag = new Paragraph(new Run(p.TrimEnd()));
                    tbox.Document.Blocks.Add(parag);
                }
            }
            tbox.EndChange();
            tbox.CaretPosition= tbox.Document.ContentStart;
        }

        /// <summary>
        /// A one-unit dashed grey underline (3 on, 3 off), applied by markIntend to the direct
        /// sub-items that follow the caret line.
        /// </summary>
        TextDecoration subitemDecor = new TextDecoration(TextDecorationLocation.Underline, new Pen(SystemColors.GrayTextBrush, 1)
        { DashStyle =new DashStyle( new[] { 3d, 3d }, 0) }
        , 0, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended);

        public ContentEditor()
        {
            InitializeComponent();
            warningButton.Visibility = Visibility.Hidden;
        }

        public void Clear()
        {
            tbox.Document.Blocks.Clear();
        }

        /// <summary>
        /// Tab is swallowed and replaced by one space, since a level is one space deeper than its
        /// parent.
        /// </summary>
        private void keyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                e.Handled = true;
                tbox.CaretPosition.InsertTextInRun(" ");
            }
            if (e.Key == Key.Return)
            {
                // The indent is read before Return is processed; the deferred call runs after the
                // new paragraph exists and copies that indent into it. A -1 result (empty or
                // non-run paragraph) inserts nothing.
                int curintend = getintend(tbox.CaretPosition.Paragraph);
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (curintend >= 0)
                    {
                        tbox.CaretPosition.InsertTextInRun(new string(' ', curintend));
                    }
                }));
            }

            // Highlighting is deferred for every key so that it sees the caret and text after the
            // key has been applied.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                markIntend();
            }));
        }
        /// <summary>
        /// Counts leading spaces only: "   ab" gives 3, and an all-space string gives its full
        /// length.
        /// </summary>
        int getintend(string str)
        {
            int i = 0;
            foreach (var c in str)
            {
                if (c != ' ') break;
                i++;
            }
            return i;
        }
        /// <summary>
        /// Returns -1 for a null paragraph, one without inlines, or one whose first inline is not a
        /// Run with text, so such lines rank below every real level.
        /// </summary>
        int getintend(Paragraph parag)
        {
            if (parag?.Inlines == null || (parag != null && parag.Inlines.Count == 0)) return -1;
            var text = (parag?.Inlines?.FirstOrDefault() as Run)?.Text;
            if (text == null) return -1;
            return getintend(text);
        }

        /// <summary>
        /// Set while markIntend runs so that the TextChanged events raised by its own formatting
        /// changes do not re-enter it through textChanged.
        /// </summary>
        private bool IsMarking { get; set; }

        /// <summary>
        /// Highlights relative to the caret line's depth; for example, with lines "A", " b", " c",
        /// "  d", " e", "F" and the caret on " c", " b" and " e" turn bold, "A" gets a solid
        /// underline, "  d" gets the dashed one, and the scan stops at "F".
        /// </summary>
        void markIntend()
        {
            IsMarking = true;
            var cur = tbox.CaretPosition?.Paragraph;
            int deep = getintend(cur);

            var blocks = tbox.Document.Blocks.ToList();
            string maxtext = "";
            tbox.BeginChange();
            var nested = new List<Block>();
            // The first pass resets every paragraph to the box's font and clears decorations, so
            // old highlights never persist between calls.
            foreach (var block in blocks)
            {
                Paragraph p = null;
                if (block is Paragraph)
                {
                    p = block as Paragraph;
                }
                else
                {
                    nested.Add(block);
                    continue;
                }
                p.FontWeight = FontWeights.Normal;
                p.FontFamily = tbox.FontFamily;
                p.FontSize = tbox.FontSize;
                p.FontStretch = tbox.FontStretch;
                p.FontStyle = tbox.FontStyle;
                p.TextDecorations = null;

                var intext = p.Inlines?.FirstOrDefault() as Run;
                var text = intext?.Text;
                if (text == null)
                {
                    // Paragraphs whose first inline is not a Run are queued with non-paragraph
                    // blocks and removed only after the loop ends.
                    nested.Add(block);
                }
                else
                {
                    intext.Text = text.Replace('\r', ' ').Replace('\n', ' ');
                    if (text.Length > maxtext.Length)
                        maxtext = text;
                }
            }
            nested.ForEach(block => tbox.Document.Blocks.Remove(block));
            tbox.EndChange();
            // The longest line, plus four spaces, is copied into maxLenBox.
            maxLenBox.Text = maxtext + "    ";

            bool marksubitem = false;
            if (tbox.IsKeyboardFocused)
            {
                if (cur != null)
                {
                    cur.FontWeight = FontWeights.Bold;
                }
            }

            for (int i = blocks.IndexOf(cur) - 1; i >= 0; i--)
            {
                if (i < 0) break;
                var p = blocks[i] as Paragraph;

                if (!checkstyle(p)) // если это группа
                {
                    if (!tbox.IsKeyboardFocused || getintend(p) >= deep) break;
                    p.TextDecorations = TextDecorations.Underline;
                    break;
                }
            }
            // Enabled only for the forward scan, so dashed marks go to the children after the
            // caret line, until a line at the caret depth clears the flag.
            marksubitem = true;

            for (int i = blocks.IndexOf(cur) + 1; i < blocks.Count; i++)
            {
                if (i >= 0 && !checkstyle(blocks[i] as Paragraph))
                {
                    break;
                }
            }
            IsMarking = false;

            // Returns false when the box is unfocused or the line is shallower than the caret
            // line, which ends either scan; the same depth becomes bold, and depth plus one
            // becomes dashed while marksubitem holds.
            bool checkstyle(Paragraph p)
            {
                if (!tbox.IsKeyboardFocused) return false;
                int d = getintend(p);
                if (d < deep) return false;
                if (d == deep)
                {
                    p.FontWeight = FontWeights.Bold;
                    marksubitem = false;
                }
                if ((d == (deep + 1)) && marksubitem)
                {
                    p.TextDecorations = new TextDecorationCollection(new[] { subitemDecor });
                }
                return true;
            }
        }

        private void textChanged(object sender, TextChangedEventArgs e)
        {
            // Skips changes made during highlighting and those before the control is loaded, such
            // as initial content.
            if (IsMarking || !IsLoaded) return;
            markIntend();
            if(Verify != null && !Verify(getAllText()))
                warningButton.Visibility = Visibility.Visible;
            else
                warningButton.Visibility = Visibility.Hidden;
    }

        /// <summary>
        /// Each paragraph adds only the text of its first Run as one line; the final Trim removes
        /// the trailing line break and also the first line's leading spaces.
        /// </summary>
        public string getAllText()
        {
            var sb = new StringBuilder();
            foreach (Paragraph block in tbox.Document.Blocks)
            {
                if (block?.Inlines == null ||
                    (block != null && block.Inlines.Count == 0)) continue;
                var text = (block?.Inlines?.FirstOrDefault() as Run)?.Text;
                if (text != null) sb.AppendLine(text);
            }
            return sb?.ToString()?.Trim();
        }

        private void warningClick(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Строка нижненго подуровня должна иметь отступ на ОДИН ПРОБЕЛ больше чем верхнего.\r\nДля возврата на ОДИН ПРОБЕЛ используйте Backspace\r\nДля перехода к НОВОЙ строке нажать Enter(Return, Ввод)", "Правила разметки для содержания книги");
        }

        /// <summary>
        /// Deferred so that the caret has moved to the clicked position before highlighting.
        /// </summary>
        private void mouseUp(object sender, MouseButtonEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                markIntend();
            }));
        }

        /// <summary>
        /// Runs without delay, because bolding and underlining depend on IsKeyboardFocused, and an
        /// unfocused box keeps only the reset formatting.
        /// </summary>
        private void focusChanged(object sender, KeyboardFocusChangedEventArgs e)
        {
            markIntend();
        }
    }
}
