/*
 * Provides the dialog for editing one book record: its description fields and its stored
 * annotation, which holds plain or HTML text, pictures and a text table of contents. The
 * constructor takes a Record, or builds one from a fixed line when given null, and copies its
 * editLine; while the dialog is open, IEditor getValue and setValue read and write only that
 * private copy. _Loaded restores the window geometry from config, shows a preview of the book file
 * and fills the image list, text boxes and content editor from the record's existing annotation
 * data. OK writes editLine back and saves a FictionBook XML document built by createAnno. Closing
 * stores the geometry and reports the result through CloseAction.
 */
using System;
using Base;
using Microsoft.Win32;
using System.Windows.Input;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Controls;
using System.Xml;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Threading;

namespace Editor
{
    /// <summary>
    /// EditorWindow.xaml
    /// </summary>
    public partial class EditorWindow : Window, IEditor
    {
        #region public properties
        /// <summary>
        /// Редактируемая строка описания
        /// </summary>
        public string editLine;
        /// <summary>
        /// Информация о книге
        /// </summary>
        public Record record { get; set; }
        /// <summary>
        /// Список изображений аннотации
        /// </summary>
        public ObservableCollection<ImageInfo> ImagesList { get; set; } = new ObservableCollection<ImageInfo>();
        /// <summary>
        /// масштаб картинок аннотации с учетом DPI
        /// </summary>
        public double DpiZoom { get; set; }
        /// <summary>
        /// действие при закытии окна
        /// </summary>
        public Action<bool> CloseAction { get; set; }
        /// <summary>
        /// действие "открыть книгу"
        /// </summary>
        public Action OpenBookAction { get; set; }
        #endregion
        
        #region constructor
        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="rec"></param>
        public EditorWindow(Record rec)
        {
            if (rec == null)
            {
                record = new Record();
                record.bookLine = "Кормер,Владимир,Федорович:\u0004prose_su_classics:\u0004Предания случайного семейства\u0004\u0004\u0004167125\u0004590673\u0004\u0004\u0004fb2\u00042009 - 01 - 01\u0004ru\u0004\u0004ru\u0004\u0004\u0004Время; Москва; 2009;";
                editLine = new string('\u0004', sys.descCount);
                // Runtime mode is set only on this branch. It is false when the window is created
                // by the designer.
                config.IsRuntimeMode = !DesignerProperties.GetIsInDesignMode(this);
            }
            else
            {
                // The window edits a copy of editLine, not record.editLine itself. The record
                // changes only when okClick copies the line back, so Cancel and Escape leave it
                // untouched.
                record = rec;
                editLine = record.editLine;
            }

            // The commands are created before InitializeComponent, while the named controls are
            // still null. This is why their can-execute predicates use null-conditional access.
            initCommands();
            InitializeComponent();
            PreviewKeyDown += (sender, e) =>
            {
                // Escape closes with a false result and marks the key handled, so no other handler
                // sees it.
                if (e.Key == Key.Escape)
                {
                    Close(false);
                    e.Handled = true;
                }
                // The test is true whenever Control is held, even together with other modifiers.
                // F6 in keyDown opens the book in the same way.
                if (e.Key == Key.R && (Keyboard.Modifiers & ModifierKeys.Control) > 0)
                    openbookClick(null, null);
            };
            ImagesList.CollectionChanged += ImagesList_CollectionChanged;
            // The content editor accepts text only when Fb2BookInfo.readAnnoContent can parse it,
            // that is, when the call returns a non-null value.
            contentEditor.Verify += (text) => Fb2BookInfo.readAnnoContent(text) != null;
            // Column proportions changed inside the preview control are passed back here, so both
            // grids keep the same split.
            Preview.ColumnSizeChanged = previewColumnChanged;
            // Gives a title such as "Book name (file name)", taken from the record's original
            // values, not from the edited line.
            Title = record.bookReader(desc.book) + " (" + record.bookReader(desc.fileName) + ")";
            Loaded += _Loaded;
            Closed += _Closed;
        }
        #endregion

        #region relyCommand
        /// <summary>
        /// Команды
        /// </summary>
        public RelayCommand CopyCommand { get; set; }
        public RelayCommand DeleteCommand { get; set; }
        public RelayCommand DeleteAllCommand { get; set; }
        public RelayCommand UpImageCommand { get; set; }
        public RelayCommand DownImageCommand { get; set; }
        public RelayCommand DeleteTextCommand { get; set; }
        public RelayCommand CopyTextCommand { get; set; }
        public RelayCommand CopyContentCommand { get; set; }
        public RelayCommand ClearContentCommand { get; set; }

        /// <summary>
        /// Связать команды с действиями
        /// </summary>
        void initCommands()
        {
            // In these predicates a null anywhere in the chain makes a comparison false. For
            // example, with no preview loaded, "Preview?.Preview?.Images.Count>0" compares null
            // with 0, so Copy stays disabled.
            CopyCommand = new RelayCommand(()=> copyAllImage(null,null ),()=>Preview?.Preview?.Images.Count>0);
            DeleteCommand = new RelayCommand(()=> removeImage(null,null ),()=> imagesBox?.SelectedItem != null);
            DeleteAllCommand = new RelayCommand(()=> removeAllImage(null,null ),()=>ImagesList.Count > 0);
            UpImageCommand = new RelayCommand(()=> moveImage(true ),()=>imagesBox?.SelectedIndex > 0);
            // Down is enabled only when an item is selected and it is not the last one. With 3
            // items, index 2 disables it.
            DownImageCommand = new RelayCommand(()=> moveImage(false ),()=>imagesBox?.SelectedIndex >=0 && imagesBox?.SelectedIndex < imagesBox?.Items.Count-1);
            DeleteTextCommand = new RelayCommand(() => {
                // Answering Yes clears the plain text, the HTML text, the images and the content.
                // createAnno then returns null, so okClick sets HasAnno to false.
                if (MessageBox.Show("Удалить все рисунки и описание?\r\nПосле удаления активными станут оригинальные данные.", "Удаление рисунков и описания", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    annobox.Text = "";
                    htmlbox.Text = "";
                    ImagesList.Clear();
                    contentEditor.Clear();
                }
            }, () => annobox?.Text.Trim().Length != 0 || ImagesList.Count != 0 || htmlbox.Text.Trim().Length != 0 || contentEditor.HasText);
            CopyTextCommand = new RelayCommand(() =>
            {
                TextBox box = null;
                // The preview's annotation is copied into whichever tab is active. Any tab other
                // than the plain-text one receives it in the HTML box.
                if (annoControl.SelectedItem == simpleItem)
                    box = annobox;
                else
                    box = htmlbox;
                box.Text = Preview?.Preview?.Anno;
            }, () => !string.IsNullOrWhiteSpace(Preview?.Preview?.Anno?.Trim()));
            CopyContentCommand = new RelayCommand(() => {
                // The preview's table of contents is flattened to indented plain text and replaces
                // the editor's content.
                var content = getOriginalContent(Preview?.Preview?.ContentList);
                contentEditor.LoadContent(content);

            }, () => Preview?.Preview?.ContentList!= null && Preview?.Preview?.ContentList.Count > 0);
        }
        #endregion

        #region images-services
        /// <summary>
        /// Переместить изображение в другое место списка
        /// </summary>
        /// <param name="up"></param>
        void moveImage(bool up)
        {
            // The item moves one place up or down from the selected index. An out-of-range move,
            // such as no selection (-1) or a step past either end, throws, and the exception is
            // ignored.
            var n = imagesBox.SelectedIndex;
            try { ImagesList.Move(n, n + (up ? -1 : 1)); } catch { }
            imagesBox.ScrollIntoView(imagesBox.SelectedItem);
        }

        /// <summary>
        /// Список изображений изменился
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImagesList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The placeholder over the image list is visible only while the list is empty. Every
            // add, remove, move or clear updates it.
            hideimagebox.Visibility = ImagesList.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region close

        /// <summary>
        /// Закрыть окно редактора
        /// </summary>
        /// <param name="result">результат возвращаемый в DialogResult</param>
        public void Close(bool result)
        {
            // The action is cleared after the call. The Closed handler also invokes
            // CloseAction(false), and this prevents it from reporting a second time after an
            // explicit close.
            CloseAction?.Invoke(result);
            CloseAction = null;
            Close();
        }

        /// <summary>
        /// Окно закрыто
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _Closed(object sender, EventArgs e)
        {
            // Window geometry and splitter sizes are stored under "editor\" keys. _Loaded reads
            // several of them back the next time the window opens.
            config.SetData(@"editor\height", Height);
            config.SetData(@"editor\width", Width);
            config.SetData(@"editor\left", Left);
            config.SetData(@"editor\top", Top);
            config.SetData(@"editor\previewHeight", previewRow.ActualHeight);
            config.SetData(@"editor\imageColumn", imageColumn.ActualWidth);
            config.SetData(@"editor\contentColumn", contentColumn.ActualWidth);
            // This call has an effect only when the window was closed without Close(bool), for
            // example from the title bar, and then reports false.
            CloseAction?.Invoke(false);
        }
        #endregion

        #region initialize
        /// <summary>
        /// Окно полностью загружено
        /// </summary>
        void _Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the setup run only on the first Loaded event.
            Loaded -= _Loaded;
            // Turning off SizeToContent allows the stored Height and Width below to take effect.
            // Defaults are used when no value is stored.
            SizeToContent = SizeToContent.Manual;
            Height += 8;
            previewRow.Height = new GridLength(config.GetDouble(@"editor\previewHeight", 100), GridUnitType.Pixel);
            Height = config.GetDouble(@"editor\height", 255);
            Width = config.GetDouble(@"editor\width", 255);
            Left = config.GetDouble(@"editor\left", 155);
            Top = config.GetDouble(@"editor\top", 155);

            var name = record.FullFileName;
            // The preview of the book file itself feeds the Copy commands and the preview pane.
            var preview = Adapter.getPreview(ref name, null);
            Preview.Preview = preview;
            // The stored annotation data is read only when the record says it has one.
            var annoData = record.HasAnno ? record.annoData : null;
            if (annoData != null)
            {
                // The stored data is parsed as an FB2 document under a fixed .fb2 name, and its
                // parts are copied into the editor's controls.
                name = "type.fb2";
                var fb2 = FlowFb2.getPreview(ref name, annoData);

                fb2.Images.ForEach(imginfo =>
                {
                    // Each image is bound to this window's Dispatcher before it is added. Each Add
                    // also updates the image-list placeholder through CollectionChanged.
                    imginfo.init(Dispatcher);
                    ImagesList.Add(imginfo);
                });

                // HTML annotations go to the HTML box and select its tab. Otherwise the text goes
                // to the plain box, and the tab stays on its default.
                if (fb2.IsAnnoHtml)
                {
                    htmlbox.Text = fb2.Anno;
                    annoControl.SelectedItem = htmlItem;
                }
                else
                {
                    annobox.Text = fb2.Anno;
                }
                if (fb2.ContentList != null)
                {
                    var sb = getOriginalContent(fb2.ContentList);
                    contentEditor.LoadContent(sb);
                }
                // The parsed document is disposed once its text, images and content have been
                // copied out.
                fb2.Dispose();

            }

            annoControl.Focus();
            var client = PresentationSource.FromVisual(this);
            // The factor is read only when the window has a presentation source. Otherwise images
            // are scaled by 1.
            if (client != null)
            {
                DpiZoom = client.CompositionTarget.TransformToDevice.M11;
                // Logical-to-device factor, e.g. a 144 DPI screen has M11 1.5, so DpiZoom is
                // 1/1.5 = 0.67.
                DpiZoom = 1 / DpiZoom;
            }
            else
            {
                DpiZoom = 1;
            }
            // The web box previews the HTML annotation. Navigating sends outside links to the
            // shell.
            webbox.Navigating += Webbox_Navigating;
            webbox.DocumentCompleted += delegate
            {
                var document = webbox.Document;
                if (document != null && document.Body != null)
                {
                    // The inline body style is replaced, not appended to, so each loaded document
                    // gets exactly a 105% font size.
                    document.Body.Style = "";
                    document.Body.Style += ";font-size:105%";
                }
            };
        }

        /// <summary>
        /// Попытка перейти по ссылке
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Webbox_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            if (e.Url == null)
                return; //валидно, при загрузке текста
            if (e.Url.IsFile)
                return; //валидно, внутренние ссылки типа #1 
            if (e.Url.Host == "") //валидно, при начале загрузки текста
                return;
            // Any other URL, such as an http link, is cancelled inside the embedded browser and
            // opened with the shell's default handler.
            e.Cancel = true;
            Process.Start(new ProcessStartInfo(e.Url.AbsoluteUri) { UseShellExecute = true });
        }
        #endregion

        #region buttons
        /// <summary>
        /// Кнопка "грузить"
        /// </summary>
        void okClick(object sender, RoutedEventArgs e)
        {
            // This copy is the only point where field edits made through IEditor.setValue reach
            // the record.
            record.editLine = editLine;
            // doc is null when there is nothing to save or the built XML fails to parse. HasAnno
            // is then set to false, so a cleared annotation is recorded as absent.
            var doc = createAnno();


            record.saveAnno(ref doc);
            record.HasAnno = doc != null;

            // WPF throws when DialogResult is set on a window that was not opened with ShowDialog.
            // Ignoring the exception lets the window work whether it was opened modally or
            // modelessly.
            try { DialogResult = true; } catch { }
            // Close(true) reports success through CloseAction and then closes the window.
            Close(true);
        }

        /// <summary>
        /// Кнопка "выйти""
        /// </summary>
        void cancelClick(object sender, RoutedEventArgs e)
        {
            try { DialogResult = false; } catch { }
            Close(false);
        }
        #endregion buttons

        #region images

        /// <summary>
        /// Нажата клавиша в списке картинок
        /// </summary>
        void image_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter opens the selected picture in the external viewer, and Delete removes it.
            if (e.Key == Key.Return) //вход в картинку
            {
                showImage(imagesBox.SelectedItem);
            }
            if (e.Key == Key.Delete) //удалить картинку
            {
                removeImage(null, null);
            }
        }

        /// <summary>
        /// Двойной клик в картинке из списка картинок
        /// </summary>
        void imageClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double click opens the picture. Single clicks just select it.
            if (e.ClickCount != 2) return;
            showImage(imagesBox.SelectedItem);

        }

        /// <summary>
        /// Показать картинку
        /// </summary>
        void showImage(object img)
        {
            var info = img as ImageInfo;
            if (info == null)
                return;
            // The bitmap is re-encoded as PNG into a randomly named file in config.TempDir, so the
            // shell can open it with the default image viewer.
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(info.BmpImage));
            var tempFileName = config.TempDir + "\\" + Path.GetRandomFileName() + ".png";
            try
            {
                var fileStream = new FileStream(tempFileName, FileMode.Create);
                encoder.Save(fileStream);
                fileStream.Close();
            }
            catch { return; }
            var process = new Process();
            process.EnableRaisingEvents = true;
            // When the viewer process exits, the temporary file is deleted. A failed delete is
            // ignored.
            process.Exited += delegate
            {
                try
                {
                    File.Delete(tempFileName);
                }
                catch
                {
                }
            };
            process.StartInfo.FileName = tempFileName;
            process.StartInfo.UseShellExecute = true;
            process.Start();
        }


        /// <summary>
        /// Изменился выбор в списке рисунков
        /// </summary>
        void imageChanged(object sender, SelectionChangedEventArgs e)
        {
            // The delete button follows the selection, apart from the DeleteCommand binding.
            delImageBut.IsEnabled = imagesBox.SelectedItem != null;
        }

        /// <summary>
        /// Удалить картинку из списка
        /// </summary>
        void removeImage(object sender, RoutedEventArgs e)
        {
            // The index is read before the removal, so it can be used to choose the next
            // selection.
            object img = imagesBox.SelectedItem;
            var idx = imagesBox.SelectedIndex;
            if (img != null)
                ImagesList.Remove(img as ImageInfo);
            // Removing the last item moves the selection to the new last item. For example,
            // removing index 2 of 3 leaves a count of 2, so idx becomes 1. Emptying the list gives
            // idx = 0 - 1 = -1, which clears the selection.
            if (idx == ImagesList.Count)
                idx--;
            try { imagesBox.SelectedIndex = idx; } catch { }
        }

        #endregion

        #region IEditor-services

        string IEditor.getBookValue(desc id)
        {
            // Returns the record's original value, which is unaffected by edits made in this
            // window.
            return record.bookReader(id);
        }

        string IEditor.getValue(desc id)
        {
            // Reads a field from the working copy of the edit line, not from the record.
            return RecordBase.DescToString(editLine, id);
        }

        void IEditor.setValue(desc name, string value)
        {
            // Writes into the working copy, which reaches the record only when okClick runs.
            RecordBase.WriteToLine(ref editLine, name, value);
        }
        #endregion IEditor-services

        #region anno
        /// <summary>
        /// Кнопка "тега" нажата
        /// </summary>
        void tagClick(object sender, RoutedEventArgs e)
        {
            // The tag is taken from the clicked button's caption, such as "<b>".
            var tag = (e.OriginalSource as Button).Content.ToString();
            int c = htmlbox.SelectionStart;
            // A line break is inserted on its own, and the caret is placed after it.
            if (tag == "<br>")
            {
                htmlbox.Text = htmlbox.Text.Insert(c, tag);
                htmlbox.SelectionStart = c + tag.Length;
                htmlbox.Focus();
                return;
            }
            int len = htmlbox.SelectionLength;
            string str = htmlbox.SelectedText;
            // The closing tag is made by inserting "/" after "<", so "<b>" becomes "<b></b>".
            var tagit = tag + tag.Insert(1, "/");
            // With more than one selected character, the selection is wrapped. For "abcde" with
            // "bc" selected (c=1, len=2) and tag "<i>", the text becomes "a<i>bc</i>de" and the
            // caret moves to 1+3+2=6, before "</i>". A selection of one character is not wrapped:
            // an empty tag pair is inserted before it.
            if (len > 1)
            {
                var text = htmlbox.Text.Remove(c, len);
                text = text.Insert(c, tagit);
                text = text.Insert(c + tag.Length, str);
                htmlbox.Text = text;
                htmlbox.SelectionStart = c + tag.Length + len;
            }
            else
            {
                htmlbox.Text = htmlbox.Text.Insert(c, tagit);
                htmlbox.SelectionStart = c + tag.Length;
            }
            htmlbox.Focus();
        }

        /// <summary>
        /// Текст html-аннотации изменился
        /// </summary>
        void htmlChanged(object sender, TextChangedEventArgs e)
        {
            // The placeholder is updated first, then the web preview is reloaded with the raw HTML
            // text.
            annoChanged(null, null);
            webbox.DocumentText = htmlbox.Text;
        }

        /// <summary>
        /// Текст аннотации изменился
        /// </summary>
        void annoChanged(object sender, TextChangedEventArgs e)
        {
            // The annotation placeholder shows only when both the plain and HTML boxes are blank.
            hidebox.Visibility = (string.IsNullOrWhiteSpace(annobox.Text) && string.IsNullOrWhiteSpace(htmlbox.Text)) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Добавить файлы в коллекцию картинок
        /// </summary>
        void addImage(object sender, RoutedEventArgs e)
        {
            var od = new System.Windows.Forms.OpenFileDialog();
            try
            {
                // A missing or unreadable stored folder is ignored, and the dialog opens at its
                // default location.
                od.InitialDirectory = config.GetString(@"editor\imagepath");
            }
            catch { }
            od.Filter = "изображения jpg, png, gif, bmp, ico, tif|*.jpeg;*.jpg;*.png;*.gif;*.bmp;*.ico;*.tif|все файлы|*.*";
            od.Multiselect = true;

            if (od.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The folder of the first chosen file is remembered for the next dialog.
                config.SetData(@"editor\imagepath", Path.GetDirectoryName(od.FileName));
                AddImages(od.FileNames);
            }
        }

        /// <summary>
        /// Добавить картинки
        /// </summary>
        public void AddImages(IEnumerable<string> files)
        {

            // Files that cannot be read or decoded are skipped silently, and the rest are still
            // added.
            if (files == null)
                return;
            foreach (string file in files)
            {
                var bmp = new BitmapImage();
                try
                {
                    bmp.BeginInit();
                    bmp.CreateOptions = BitmapCreateOptions.None;
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.UriSource = null;
                    // The whole file is copied into a MemoryStream that becomes the bitmap's
                    // StreamSource. With CacheOption OnLoad, decoding happens at EndInit.
                    // createAnno later reads these bytes back from StreamSource as a MemoryStream
                    // to write the image, so images must keep a MemoryStream source.
                    var fs = File.OpenRead(file);
                    var ms = new MemoryStream();
                    fs.CopyTo(ms);
                    fs.Close();
                    ms.Position = 0;
                    bmp.StreamSource = ms;
                    bmp.EndInit();
                    // A decode with zero width or height counts as a failure, and the file is
                    // skipped.
                    if (bmp.PixelHeight == 0 || bmp.PixelWidth == 0)
                    {
                        throw new Exception("сбой при загрузке изображения.");
                    }
                }
                catch (Exception)
                {
                    continue;
                }

                // The file name becomes the binary id, and the lowercased extension, with its dot,
                // becomes the content type in createAnno. For example, ".png" gives "image/png".
                var info = new ImageInfo()
                {
                    BmpImage = bmp,
                    Text = sys.GetFileName(file),
                    Extension = sys.GetExtension(file).ToLower()
                };
                ImagesList.Add(info);
                // Each newly added image is selected and scrolled into view, so after a batch the
                // last one is shown.
                imagesBox.SelectedItem = info;
                imagesBox.ScrollIntoView(info);
            }
        }

        /// <summary>
        /// Создать новый комментарий
        /// </summary>
        XmlDocument createAnno()
        {
            // With all four parts empty there is nothing to save, and null is returned, so the
            // record is marked as having no annotation.
            if (!DeleteTextCommand.CanExecute(null))
                return null;
            XmlDocument doc = new XmlDocument();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.AppendLine("<FictionBook xmlns=\"http://www.gribuser.ru/xml/fictionbook/2.0\" xmlns:l=\"http://www.w3.org/1999/xlink\">");
            sb.AppendLine("<description><title-info><annotation");
            // Non-blank HTML takes precedence. It is stored escaped in an html attribute of
            // <annotation>. Only when the HTML box is blank is the plain text written, as a single
            // escaped <p>, and an empty annotation element is written when both are blank.
            if (string.IsNullOrWhiteSpace(htmlbox.Text))
            {
                sb.Append(">");
                if (!string.IsNullOrWhiteSpace(annobox.Text))
                {
                    sb.Append("<p>");
                    sb.Append(SecurityElement.Escape(annobox.Text?.Trim()));
                    sb.Append("</p>");
                }
            }
            else
            {
                var x = SecurityElement.Escape(htmlbox.Text.Trim());
                sb.Append(" html=\"" + x + "\">");
            }
            sb.AppendLine("</annotation></title-info></description>");
            
            // аннотация    
            var body = contentEditor.getAllText();
            // The table-of-contents text is saved as an escaped body marked anno="true", and only
            // when it is not blank.
            if(!string.IsNullOrWhiteSpace(body))
            {
                sb.AppendLine("<body anno=\"true\">");
                sb.AppendLine(SecurityElement.Escape(body));
                sb.AppendLine("</body>");
            }

            //каждая картинка
            foreach (var imageInfo in ImagesList)
            {
                // The bitmap's original bytes are read from its MemoryStream source, so the image
                // is stored in its loaded format rather than re-encoded.
                var mem = imageInfo.BmpImage.StreamSource as MemoryStream;
                var arr = mem.ToArray();
                string b64;
                // An image whose bytes cannot be converted is left out, and the rest are still
                // written.
                try { b64 = Convert.ToBase64String(arr); } catch { continue; };
                sb.Append("<binary id=\"" + SecurityElement.Escape(imageInfo.Text) + "\" content-type=\"image/" + imageInfo?.Extension?.Replace(".", "") + "\">");
                sb.Append(b64);
                sb.AppendLine("</binary>");

            }
            sb.AppendLine("</FictionBook>");
            // The text is parsed to check it. On a parse error the message is shown and null is
            // returned, which okClick records as no annotation.
            try { doc.LoadXml(sb.ToString()); } catch(Exception e1) { MessageBox.Show(e1.Message,"Ошибка в документе"); doc = null; };
            return doc;
        }

        /// <summary>
        /// Получить содержание книги в виде plaintext
        /// </summary>
        /// <param name="contentList"></param>
        /// <returns></returns>
        string getOriginalContent(List<ContentItem> contentList)
        {
            StringBuilder sb = new StringBuilder();
            // Local recursive walk. Each title is written on its own line, indented by one space
            // per nesting level, and line breaks inside a title become spaces. For example, "Part
            // 1" containing "Chapter 1" gives "Part 1", then " Chapter 1".
            void additems(ContentItem section,int deep)
            {
                foreach (var item in section.Items)
                {
                    sb.AppendLine(new string(' ', deep) + item.Title?.Trim()?.Replace('\n',' ').Replace('\r',' '));
                    additems(item, deep + 1);
                }
            }
            if (contentList != null && contentList.Count > 0)
                additems(new ContentItem() { Items = contentList }, 0);

            if (sb.Length > 0)
                return sb.ToString();

            // Null is returned for a null or empty list. The content editor receives null in that
            // case.
            return null;
        }
        /// <summary>
        ///  Размер контрола картинки изменился 
        /// </summary>
        void imageSizeChanged(object sender, SizeChangedEventArgs e)
        {

            // Each image control resizes its ImageInfo to the new width, scaled by the DPI factor
            // computed in _Loaded.
            var c = sender as FrameworkElement;
            var item = c.DataContext as ImageInfo;
            item.resize(e.NewSize.Width, DpiZoom);
        }
        #endregion
        #region removeImage

        /// <summary>
        /// Скопировать картинки
        /// </summary>
        void copyAllImage(object sender, RoutedEventArgs e)
        {
            Preview.Preview?.Images?.ForEach(info =>
            {
                // Preview images already in the list are not added a second time.
                if (!ImagesList.Contains(info))
                    ImagesList.Add(info);
            });
        }

        /// <summary>
        /// Удалить все
        /// </summary>
        void removeAllImage(object sender, RoutedEventArgs e)
        {
            ImagesList.Clear();
        }



        #endregion
        #region dragdrop

        /// <summary>
        /// бросили на список
        /// </summary>
        void dropImage(object sender, DragEventArgs e)
        {
            // Dropped files go through AddImages, which skips files it cannot decode.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                AddImages(files);
            }
            // An ImageInfo dragged from another list is added only if it is absent, and it is
            // selected in either case.
            var img = e.Data.GetData(typeof(ImageInfo));
            if (img != null)
            {
                if (!ImagesList.Contains(img))
                    ImagesList.Add(img as ImageInfo);
                imagesBox.SelectedItem = img;
                imagesBox.ScrollIntoView(img);
            }
        }

        /// <summary>
        /// бросают на список
        /// </summary>
        void dragImageOver(object sender, DragEventArgs e)
        {
            // Dragged ImageInfo objects are accepted at once. Files are accepted when at least one
            // has a listed image extension.
            var img = e.Data.GetData(typeof(ImageInfo));
            if (img != null)
            {
                e.Effects = DragDropEffects.Copy;
                return;
            }
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                List<string> list = new List<string>(new string[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".ico", ".tif" });
                foreach (var file in files)
                {
                    var ext = sys.GetExtension(file).ToLower();
                    if (list.Contains(ext))
                    {
                        e.Effects = DragDropEffects.Copy;
                        return;
                    }
                }
            }
            // Anything else is refused, and the event is marked handled.
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        #endregion
        #region paste
        /// <summary>
        /// Вставить изображение
        /// </summary>
        void PasteImage(object sender, RoutedEventArgs e)
        {
            // A clipboard bitmap is used directly. Otherwise the clipboard is tried as a list of
            // files, and any error there is ignored.
            var clipObj = Clipboard.GetImage() as System.Windows.Interop.InteropBitmap;
            if (clipObj == null)
            {
                //пробуем получить имя файла или каталог картинок
                try
                {
                    var os = Clipboard.GetData(DataFormats.FileDrop) as string[];
                    if (os != null)
                        AddImages(os);
                }
                catch
                {
                }
                return;
            }
            // The clipboard bitmap is re-encoded as JPEG into a MemoryStream and reloaded as a
            // BitmapImage. This gives it the same MemoryStream source that createAnno expects from
            // images added from files.
            BitmapEncoder encoder = new JpegBitmapEncoder();
            var bmp = new BitmapImage();
            try
            {
                encoder.Frames.Add(BitmapFrame.Create(clipObj));
                var ms = new MemoryStream();
                encoder.Save(ms);
                ms.Position = 0;
                bmp.BeginInit();
                bmp.CreateOptions = BitmapCreateOptions.None;
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.UriSource = null;
                bmp.StreamSource = ms;
                bmp.EndInit();
            }
            catch (Exception)
            {
                return;
            }
            if (bmp.PixelHeight == 0 || bmp.PixelWidth == 0)
                return;
            // Names start at count+1 and count up until no image uses them. For example, with two
            // images where one is "pic_3", n goes from 3 to 4, giving "pic_4".
            var n = ImagesList.Count + 1;
            while (ImagesList.Any(i => i.Text == "pic_" + n))
                n++;
            var info = new ImageInfo()
            {
                BmpImage = bmp,
                Text = "pic_" + n,
                Extension = ".jpeg"
            };
            ImagesList.Add(info);
            imagesBox.SelectedItem = info;
            imagesBox.ScrollIntoView(info);
        }


        /// <summary>
        /// перед тем как открыть меню - проверяем буфер обмена
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void openPasteMenu(object sender, ContextMenuEventArgs e)
        {
            // Paste is enabled for a bitmap on the clipboard, or for a file list holding at least
            // one file with a listed image extension.
            if (Clipboard.GetImage() is System.Windows.Interop.InteropBitmap)
            {
                pasteMenuItem.IsEnabled = true;
            }
            else
            {
                var os = Clipboard.GetData(DataFormats.FileDrop) as string[];
                if (os != null)
                {
                    List<string> list = new List<string>() { ".jpeg", ".jpg", ".png", ".gif", ".bmp", ".ico", ".tif" };
                    foreach (var fn in os)
                    {
                        var ext = sys.GetExtension(fn).ToLower();
                        if (list.Contains(ext))
                        {
                            pasteMenuItem.IsEnabled = true;
                            return;
                        }

                    }
                }
                pasteMenuItem.IsEnabled = false;
            }
        }

        #endregion paste

        #region NotImplemented
        /// <summary>
        /// нажали строку с жанрами
        /// </summary>
        void genresClick(object sender, MouseButtonEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// иземениться пропорция контролов
        /// </summary>
        void previewColumnChanged(double c1, double c2, double c3)
        {
            // While a splitter in this window is pushing its sizes to the preview, sizes coming
            // back from the preview are ignored. This stops the two grids from overwriting each
            // other.
            if (splitterChanging) return;
            imageColumn.Width = new GridLength(c1, GridUnitType.Star);
            annoColumn.Width = new GridLength(c2, GridUnitType.Star);
            contentColumn.Width = new GridLength(c3, GridUnitType.Star);
        }

        private bool splitterChanging { get; set; }

        void ColumnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (splitterChanging)
                return;
            // Only a focused splitter, that is, one being dragged by the user, sends the star
            // widths to the preview.
            if (imgSplitter.IsFocused || annoSpliter.IsFocused)
            {
                splitterChanging = true;
                Preview.externalSizeChanged(imageColumn.Width.Value, annoColumn.Width.Value, contentColumn.Width.Value);
                // The flag is cleared through the dispatcher after the current work, so size
                // callbacks raised during this update are still ignored.
                Dispatcher.BeginInvoke(new Action(() => splitterChanging = false));
            }
        }

        /// <summary>
        /// Клик по кнопке открытия книги
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void openbookClick(object sender, RoutedEventArgs e)
        {
            // The window only invokes the action. What opening the book means is up to whoever
            // sets OpenBookAction.
            OpenBookAction?.Invoke();
        }

        /// <summary>
        /// нажата клавиша в окне
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void keyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F6)
            {
                openbookClick(null, null);
            }
        }
    }
}
