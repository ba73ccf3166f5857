// Stands in for the built-in reader's book renderer, which is not rebuilt: it shows the book's
// text (the paragraphs of an FB2, the chapters of an EPUB stripped of their markup, a text file's
// lines) in a scrolled document, and answers IReader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Base
{
    public class BookReader : UserControl, IReader
    {
        readonly string type;
        readonly FlowDocumentScrollViewer view = new FlowDocumentScrollViewer();
        ReaderInfo info;

        internal BookReader(string type)
        {
            this.type = type;
            Content = view;
            KeyDown += (s, e) =>
            {
                if (e.Key == Key.F5 || e.Key == Key.F7 || e.Key == Key.F8 || e.Key == Key.F9)
                    info?.DataChanged?.Invoke(e.Key);
            };
            // The program captures the mouse for the reader once a book loads; it is kept only
            // while a button drags, so the menus and the scroll bar still answer the mouse.
            MouseMove += (s, e) =>
            {
                if (e.LeftButton == MouseButtonState.Released)
                    ReleaseMouseCapture();
            };
        }

        static IEnumerable<string> lines(string type, Stream data)
        {
            switch (type)
            {
                case "fb2":
                    return FlowFb2.Bodies(FlowFb2.Load(data)).SelectMany(FlowFb2.Lines);
                case "epub":
                    return VersOne.Epub.EpubReader.ReadBook(data).ReadingOrder
                        .SelectMany(c => PreviewControl.HtmlText(c.Content).Split('\n'));
                default:
                    return new StreamReader(data).ReadToEnd().Split('\n');
            }
        }

        public bool Load(ReaderInfo info)
        {
            this.info = info;
            try
            {
                var rec = new FileRec(info.file);
                if (rec.bookStream == null)
                    throw new FileNotFoundException(rec.ErrorMsg);
                var doc = new FlowDocument();
                foreach (var line in lines(type, rec.bookStream).Where(l => l.Trim() != ""))
                    doc.Blocks.Add(new Paragraph(new Run(line.Trim())));
                view.Document = doc;
                return true;
            }
            catch (Exception e)
            {
                info.Exception = e;
                info.error = e.Message;
                return false;
            }
        }

        public void ClearReader() => view.Document = null;

        public void SetFocus() => Keyboard.Focus(view);

        public void Close()
        {
            ClearReader();
            if (IsMouseCaptured)
                ReleaseMouseCapture();
        }
    }
}
