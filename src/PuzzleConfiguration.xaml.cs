/*
 * Start screen that fills three lists from folders on background threads: pictures, saved games
 * and music. It reports the player's choice through events. Each list is rebuilt by starting a new
 * collector and recording it in a field. That collector's results arrive off the UI thread, where
 * thumbnails are loaded. Items are then added through the Dispatcher only if that collector is
 * still the latest one. The selected picture's size and the difficulty index give a live
 * piece-count preview. A preview flag tracks music started through BGMPreviewControl, and the
 * start, resume and finish actions all stop it before raising their event.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JigsawPuzzle
{
    /// <summary>
    /// 開始画面: 画像、難易度、保存データ、BGM を選び、選択を MainWindow に通知する
    /// </summary>
    public partial class PuzzleConfiguration : UserControl
    {
        /// <summary>難易度 0..4 のピースサイズ。0 が最も大きい</summary>
        private readonly double[] pieceSizeList = { 100, 80, 60, 50, 40 };
        /// <summary>
        /// Thumbnail width in pixels. It is passed to the loader and set as the Image width in both
        /// the picture list and the saved-game list.
        /// </summary>
        private const int ThumbnailWidth = 100;

        /// <summary>
        /// Write-only from outside and read only by CollectExportedGameData, so a new value shows
        /// in the list only after the next Initialize.
        /// </summary>
        private string dataFolder;
        private string imageFolder;
        private string bgmFolder;
        private string bgmFile;
        /// <summary>
        /// Holds the loaded picture's pixel size. It is meaningful only while buttonStart is
        /// enabled; a failed load leaves the previous size in place.
        /// </summary>
        private Size selectedImageSize;
        /// <summary>
        /// True from a started preview until StopPreview. It gates volume forwarding and makes
        /// StopPreview do nothing when no preview is running.
        /// </summary>
        private bool previewing;

        // 最後に開始した収集だけが一覧に追加できる
        private CollectImageThread imageCollector;
        private CollectExportedGameDataThread exportedGameDataCollector;
        private CollectBGMThread bgmCollector;

        public delegate void NewPuzzleSelectedHandler(string imagePath, double pieceSize, bool rotatable);
        public event NewPuzzleSelectedHandler NewPuzzleSelected;

        public delegate void ExportedPuzzleSelectedHandler(string exportDataPath);
        public event ExportedPuzzleSelectedHandler ExportedPuzzleSelected;

        public delegate void FinishButtonClickedHandler();
        public event FinishButtonClickedHandler FinishButtonClicked;

        /// <summary>command: 0 停止、1 filename を volume で再生、2 音量のみ変更</summary>
        public delegate void BGMPreviewControlHandler(int command, string filename, int volume);
        public event BGMPreviewControlHandler BGMPreviewControl;

        public PuzzleConfiguration()
        {
            InitializeComponent();
        }

        public string DataFolder
        {
            set { dataFolder = value; }
        }

        public string ImageFolder
        {
            get { return imageFolder; }
            set
            {
                // The setter only stores the folder and mirrors it in the text box. The list is
                // rebuilt by the Enter handler or by the next Initialize.
                imageFolder = value;
                textBoxImageFolder.Text = value;
            }
        }

        public string BGMFolder
        {
            get { return bgmFolder; }
            set
            {
                bgmFolder = value;
                textBoxBGMFolder.Text = value;
            }
        }

        /// <summary>選択した BGM のフルパス。null は BGM なし</summary>
        public string BGMFile
        {
            get { return bgmFile; }
            set { bgmFile = value; }
        }

        public int BGMVolume
        {
            // The slider value is truncated to an int. Setting it raises
            // sliderVolume_ValueChanged, which forwards the volume only during a preview.
            get { return (int)sliderVolume.Value; }
            set { sliderVolume.Value = value; }
        }

        /// <summary>
        /// 表示のたびに呼ばれる。三つの一覧を作り直し、画像と保存データの選択を解除する
        /// </summary>
        public void Initialize()
        {
            // Each call starts its own thread and returns at once, so the three lists fill
            // independently and in no fixed order.
            CollectImage();
            CollectExportedGameData();
            CollectBGM();
        }

        private void CollectImage()
        {
            listBoxImage.Items.Clear();
            // The folder is captured at start, so paths stay tied to the scanned folder even if
            // ImageFolder changes while the thread runs.
            string folder = imageFolder;
            CollectImageThread collector = new CollectImageThread(folder);
            imageCollector = collector;
            // This handler runs on the collector's thread. Each thumbnail is decoded there, and
            // each file gets its own BeginInvoke so items appear one by one.
            collector.ImageCollected += (filenames) =>
            {
                foreach (string filename in filenames)
                {
                    string path = Path.Combine(folder, filename);
                    ImageSource thumbnail = Utility.LoadImageFile(path, ThumbnailWidth);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The check runs on the UI thread. After a newer CollectImage has cleared
                        // the list and replaced the field, queued items from the old thread are
                        // dropped.
                        if (imageCollector == collector)
                            listBoxImage.Items.Add(new ListBoxItem { Content = new Image { Source = thumbnail, Width = ThumbnailWidth }, Tag = path, ToolTip = filename });
                    }));
                }
            };
            // A background thread, so an unfinished scan does not keep the process alive at exit.
            new Thread(collector.ThreadMain) { IsBackground = true }.Start();
        }

        private void CollectExportedGameData()
        {
            listBoxExported.Items.Clear();
            CollectExportedGameDataThread collector = new CollectExportedGameDataThread(dataFolder);
            exportedGameDataCollector = collector;
            collector.ExportedGameDataSummaryCollected += (summaries) =>
            {
                foreach (ExportedGameDataSummary summary in summaries)
                {
                    // 画像が読めなくなった保存データは再開できない
                    ImageSource thumbnail = Utility.LoadImageFile(summary.imagePath, ThumbnailWidth);
                    // A save whose picture no longer loads gets a null thumbnail and becomes a
                    // disabled item below.
                    summary.available = (thumbnail != null);
                    // exportedDate must be exactly in yyyyMMddHHmmss form or ParseExact throws.
                    // Elapsed time splits spendSeconds into hours, minutes and seconds; for
                    // example, 3725 gives 1:02:05.
                    string text = DateTime.ParseExact(summary.exportedDate, "yyyyMMddHHmmss", CultureInfo.InvariantCulture).ToString("yyyy/MM/dd HH:mm") + "\n"
                                + "完成: " + summary.solvedPieceCount + " / " + summary.totalPieceCount + " ピース\n"
                                + string.Format("経過時間: {0}:{1:00}:{2:00}", summary.spendSeconds / 3600, summary.spendSeconds / 60 % 60, summary.spendSeconds % 60)
                                + (summary.rotatable ? "  回転あり" : "  回転なし");
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (exportedGameDataCollector != collector) return;
                        StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
                        panel.Children.Add(new Image { Source = thumbnail, Width = ThumbnailWidth, Margin = new Thickness(0, 0, 8, 0) });
                        panel.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
                        // The Tag carries the save file's full name that buttonResume_Click passes
                        // on. Disabled items cannot be selected, so they never enable Resume.
                        listBoxExported.Items.Add(new ListBoxItem { Content = panel, Tag = summary.fileFullname, IsEnabled = summary.available });
                    }));
                }
            };
            new Thread(collector.ThreadMain) { IsBackground = true }.Start();
        }

        private void CollectBGM()
        {
            listBoxBGM.Items.Clear();
            // This first item has no Tag, so selecting it sets bgmFile to null, meaning no music.
            listBoxBGM.Items.Add(new ListBoxItem { Content = "BGMなし" });
            // With no music chosen, the first item is selected at once. Otherwise the selection
            // returns when a matching path arrives from the collector.
            if (bgmFile == null) listBoxBGM.SelectedIndex = 0;
            string folder = bgmFolder;
            CollectBGMThread collector = new CollectBGMThread(folder);
            bgmCollector = collector;
            // Unlike the other two lists, the whole batch is added in one Dispatcher call.
            collector.bgmCollected += (filenames) => Dispatcher.BeginInvoke(new Action(() =>
            {
                if (bgmCollector != collector) return;
                foreach (string filename in filenames)
                {
                    ListBoxItem item = new ListBoxItem { Content = filename, Tag = Path.Combine(folder, filename) };
                    listBoxBGM.Items.Add(item);
                    // Exact string comparison. If the folder text differs from the folder bgmFile
                    // came from, nothing is selected, but bgmFile is kept.
                    if ((string)item.Tag == bgmFile) listBoxBGM.SelectedItem = item;
                }
            }));
            new Thread(collector.ThreadMain) { IsBackground = true }.Start();
        }

        private void textBoxImageFolder_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Goes through the setter so the field matches the text box before the rescan
                // reads it.
                ImageFolder = textBoxImageFolder.Text;
                CollectImage();
            }
        }

        private void textBoxBGMFolder_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                BGMFolder = textBoxBGMFolder.Text;
                CollectBGM();
            }
        }

        private void listBoxImage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)listBoxImage.SelectedItem;
            // The full picture is loaded just to read its size. The result is null when nothing is
            // selected, and also after the list is cleared.
            ImageSource image = (item == null) ? null : Utility.LoadImageFile((string)item.Tag, 0);
            if (image != null) selectedImageSize = new Size(image.Width, image.Height);
            // The button state also serves as the flag that selectedImageSize belongs to the
            // current selection, which DisplayPieceCount relies on.
            buttonStart.IsEnabled = (image != null);
            DisplayPieceCount();
        }

        private void slideBarComplexity_ValueChanged(int value)
        {
            DisplayPieceCount();
        }

        // CreatePuzzle と同じ規則で、選択中の画像から切り出すピース数を表示する
        private void DisplayPieceCount()
        {
            if (!buttonStart.IsEnabled)
            {
                textBlockPieceCount.Text = "";
                return;
            }
            // The slider value is used directly as an index into the five sizes, so it must stay
            // within 0..4.
            double pieceSize = pieceSizeList[slideBarComplexity.Value];
            // The picture is scaled so its longer side fits the rendering size, then padding is
            // removed from both edges. For example, with a rendering size of 1000 and padding of
            // 50, an 800x600 picture scales by 1.25 to 1000x750. At index 2 (size 60) that gives
            // floor(900/60)=15 by floor(650/60)=10, or 150 pieces.
            double expansion = Math.Min(Utility.ImageRenderingSize / selectedImageSize.Width, Utility.ImageRenderingSize / selectedImageSize.Height);
            int horizontalPieceCount = (int)Math.Floor((selectedImageSize.Width * expansion - Utility.PuzzleEdgePadding * 2) / pieceSize);
            int verticalPieceCount = (int)Math.Floor((selectedImageSize.Height * expansion - Utility.PuzzleEdgePadding * 2) / pieceSize);
            textBlockPieceCount.Text = horizontalPieceCount + " x " + verticalPieceCount + " = " + (horizontalPieceCount * verticalPieceCount) + " ピース";
        }

        private void buttonStart_Click(object sender, RoutedEventArgs e)
        {
            // Music preview is stopped before control leaves this screen.
            StopPreview();
            if (NewPuzzleSelected != null)
                NewPuzzleSelected((string)((ListBoxItem)listBoxImage.SelectedItem).Tag, pieceSizeList[slideBarComplexity.Value], checkBoxRotatable.IsChecked == true);
        }

        private void listBoxExported_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selected item enables Resume, since disabled items cannot be selected.
            buttonResume.IsEnabled = (listBoxExported.SelectedItem != null);
        }

        private void buttonResume_Click(object sender, RoutedEventArgs e)
        {
            StopPreview();
            if (ExportedPuzzleSelected != null)
                ExportedPuzzleSelected((string)((ListBoxItem)listBoxExported.SelectedItem).Tag);
        }

        private void listBoxBGM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 一覧の作り直しで選択が外れても、選んだ BGM はそのまま残す
            ListBoxItem item = (ListBoxItem)listBoxBGM.SelectedItem;
            if (item == null) return;
            StopPreview();
            bgmFile = (string)item.Tag;
        }

        private void sliderVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Command 2 changes only the volume of the running preview.
            if (previewing && (BGMPreviewControl != null)) BGMPreviewControl(2, bgmFile, BGMVolume);
        }

        private void buttonPreview_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles: a second click stops the running preview.
            if (previewing)
            {
                StopPreview();
            }
            else if ((bgmFile != null) && (BGMPreviewControl != null))
            {
                previewing = true;
                buttonPreview.Content = "停止";
                // Command 1 plays the selected file. Nothing starts when "no music" is chosen or
                // nobody listens.
                BGMPreviewControl(1, bgmFile, BGMVolume);
            }
        }

        private void StopPreview()
        {
            if (!previewing) return;
            previewing = false;
            buttonPreview.Content = "試聴";
            // Command 0 stops playback; the file and volume arguments are unused placeholders.
            if (BGMPreviewControl != null) BGMPreviewControl(0, null, 0);
        }

        private void buttonFinish_Click(object sender, RoutedEventArgs e)
        {
            StopPreview();
            if (FinishButtonClicked != null) FinishButtonClicked();
        }
    }
}
