/*
 * Runs a jigsaw puzzle game window. It restores window and folder settings, builds or restores a
 * board of PuzzlePiece controls on canvasPlayArea, and shuffles them with an animation. Mouse and
 * touch input then drag, rotate, pan and zoom until every piece snaps into place. Shared state
 * ties the handlers together: currentPuzzleProperty holds the board, while
 * operatingPuzzlePieceList and operatingPlayAreaInfo record drags in progress so zooming, panning
 * and new grabs are refused meanwhile, and operationCaptureEnabled blocks input during dialogs and
 * animations. Z-index 0 marks a solved piece in creating, restoring, shuffling and saving, and the
 * play area's MatrixTransform holds both the pan offset and the scale that SetPlayAreaAppearance
 * mirrors on the zoom bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using WMPLib;
using System.Reflection;
using System.Xml.Serialization;
using System.ComponentModel;

namespace JigsawPuzzle
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Board of the current game; null until CreatePuzzle or RestorePuzzle succeeds, which is
        /// why the timer tick and canvasBase_SizeChanged test it before use. A new puzzle replaces
        /// it rather than clearing it.
        /// </summary>
        PuzzleProperty currentPuzzleProperty = null;

        /// <summary>ユーザー操作が可能かどうか</summary>
        bool operationCaptureEnabled = true;
 
        /// <summary>
        /// True from ShowRotationRing until HideRotationRing starts its fade-out; most input
        /// handlers check it first so that other input only dismisses the ring. It turns false
        /// before the fade ends, so the ring can still be visible while this is false.
        /// </summary>
        bool rotationRingActivated;
        /// <summary>
        /// Created anew by PuzzleStart for each board, after canvasPlayArea.Children.Clear has
        /// dropped the previous one; its Tag holds the PuzzlePiece it is rotating.
        /// </summary>
        RotationRing rotationRing;
        /// <summary>各ピースの操作状態を記録 </summary>
        Dictionary<PuzzlePiece, OperatingPuzzlePieceInfo> operatingPuzzlePieceList = new Dictionary<PuzzlePiece, OperatingPuzzlePieceInfo>();
        /// <summary>
        /// Non-null only while the view is being panned, by mouse (MouseOperatingPlayAreaInfo) or
        /// by touch (TouchOperatingPlayAreaInfo); the concrete type decides which move, up or
        /// manipulation handler may act on it.
        /// </summary>
        OperatingPlayAreaInfo operatingPlayAreaInfo = null;

        /// <summary>
        /// Kept in a field so storyboardSufflePiece_Completed can call Remove on the same
        /// storyboard after copying its final values into the pieces.
        /// </summary>
        Storyboard storyboardSufflePiece;
              
        /// <summary>
        /// Folder under the user's roaming application data where settings and saved games are read
        /// and written; the same path goes to puzzleConfiguration and to both save routines.
        /// </summary>
        string dataFolder;

        /// <summary>
        /// Counts play time in one-second ticks; Window_Loaded only wires it up, and it runs only
        /// between the end of the shuffle and a terminate request or completion.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Equal to PREPATION_SPACE in CreatePuzzle and RestorePuzzle, so shuffle targets land in
        /// the 300-unit margin that surrounds the picture.
        /// </summary>
        const double PlayAreaEdgePadding = 300;		// この値以下はシャッフル時によっては重なるエリア

        /// <summary>
        /// Because 20 squared is 400, the 400.0 in every zoom formula maps meter 20 exactly to
        /// scaleMax and meter 0 to scaleMin.
        /// </summary>
        const double ZoomMeterCount = 20.0;     //メーター一周をいくつにするか

        /// <summary>
        /// Size of canvasBase at the previous resize while a puzzle is shown; a zero width or
        /// height tells canvasBase_SizeChanged to centre on the middle of the play area instead of
        /// keeping the old view centre.
        /// </summary>
        Size prevCanvasBaseSize;

        // タッチしているデバイスを記録
        Dictionary<InputDevice, TouchTarget> map = new Dictionary<InputDevice, TouchTarget>();
        /// <summary>
        /// True while background music is meant to be playing, so Window_StateChanged only pauses
        /// or resumes music that a game or a preview started.
        /// </summary>
        bool bgmPlaying;
        /// <summary>
        /// One player is reused for previews and in-game music; bgmInitialize keeps it from
        /// starting on URL assignment and sets it to loop.
        /// </summary>
        WindowsMediaPlayer mediaPlayer = new WindowsMediaPlayer();

        /// <summary>
        /// Resolves the start-up image folder, music folder, music file and volume. A non-null
        /// argument wins over the saved status, and a folder that does not exist falls back to My
        /// Pictures or My Music. A missing music file becomes null. Saved window bounds are applied
        /// only when a saved status loads.
        /// </summary>
        public MainWindow(string initialImageFolder, string initialBGMFolder, string initialBGMFile)
        {
            InitializeComponent();

            int bgmVolume = 100;

            dataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\JigsawPuzzle";
            puzzleConfiguration.DataFolder = dataFolder;

            SavedGameStatus savedGameStatus = SavedGameStatusAccess.Load(dataFolder);        // ゲームの保存状態を読み込む
            if (savedGameStatus != null)
            {
                Left = savedGameStatus.window_left;
                Top = savedGameStatus.window_top;
                Width = savedGameStatus.window_width;
                Height = savedGameStatus.window_height;
                // Only the saved value 1 restores a maximized window; Window_Closing writes 0 for
                // every other state, so a minimized window reopens as Normal.
                WindowState = (savedGameStatus.window_state == 1) ? System.Windows.WindowState.Maximized : System.Windows.WindowState.Normal;
                // コマンドライン指定がなければファイルから復元
                if (initialImageFolder == null) initialImageFolder = savedGameStatus.config_imagefolder;
                if (initialBGMFile == null) initialBGMFile = savedGameStatus.config_bgmFile;
                if (initialBGMFolder == null) initialBGMFolder = savedGameStatus.config_bgmFolder;
                // A saved 150 or -1 becomes 100, while 0 through 100 is kept as is.
                bgmVolume = ((savedGameStatus.config_bgmVolume >= 0) && (savedGameStatus.config_bgmVolume <= 100)) ? savedGameStatus.config_bgmVolume : 100;
            }

            if (initialImageFolder == null || !System.IO.Directory.Exists(initialImageFolder)) initialImageFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            puzzleConfiguration.ImageFolder = initialImageFolder;

            if (initialBGMFolder == null || !System.IO.Directory.Exists(initialBGMFolder)) initialBGMFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);
            puzzleConfiguration.BGMFolder = initialBGMFolder;

            if (initialBGMFile == null || !System.IO.File.Exists(initialBGMFile)) initialBGMFile = null;
            puzzleConfiguration.BGMFile = initialBGMFile;

            puzzleConfiguration.BGMVolume = bgmVolume;
            // Zero marks that there is no previous size, so the first canvasBase_SizeChanged
            // centres on the play area.
            prevCanvasBaseSize.Width = 0;
            prevCanvasBaseSize.Height = 0;
        }

        // 初期化処理
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Prepares the one-second play clock without starting it; each tick adds a second to
            // the current board and refreshes the display, and does nothing before a board exists.
            // Music is prepared but not started, then the configuration screen is shown.
            timer.Interval = TimeSpan.FromMilliseconds(1000.0);
            timer.Tick += (s, a) =>
            {
                if (currentPuzzleProperty != null)
                {
                    currentPuzzleProperty.spendSeconds++;
                    DisplaySpendTime();
                }
            };

            bgmInitialize();
            bgmPlaying = false;

            ShowStartDialog();
        }

        /// <summary>
        /// Stretches the game canvas and the information overlay to the root grid and scales
        /// canvasInformationBase uniformly so its design size fits inside. Example: a 1600x900
        /// window with a 1280x720 information base gives scale min(1.25, 1.25) = 1.25.
        /// </summary>
        private void gridRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            canvasBase.Width = e.NewSize.Width;
            canvasBase.Height = e.NewSize.Height;

            gridInformation.Width = e.NewSize.Width;
            gridInformation.Height = e.NewSize.Height;
            double scale = Math.Min(e.NewSize.Width / canvasInformationBase.Width, e.NewSize.Height / canvasInformationBase.Height);
            ((ScaleTransform)canvasInformationBase.RenderTransform).ScaleX = scale;
            ((ScaleTransform)canvasInformationBase.RenderTransform).ScaleY = scale;
            // Centres the configuration panel in the window; a 1600-wide window and an 800-wide
            // panel put it at left 400.
            puzzleConfiguration.SetValue(Canvas.LeftProperty, (e.NewSize.Width - puzzleConfiguration.Width) / 2);
            puzzleConfiguration.SetValue(Canvas.TopProperty, (e.NewSize.Height - puzzleConfiguration.Height) / 2);
        }

        // 表示エリについて、横幅のリサイズが発生した場合に、できるだけ表示している場所が
        // ずれないようにする。
        private void canvasBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the same part of the picture at the view centre when the view is resized. The
            // current scale is first clamped into the new minimum and maximum, and then the
            // play-area point that sat at the old centre is re-expressed at that scale and passed
            // to AjustPositionAfterScaling.
            if (currentPuzzleProperty != null)
            {
                double scaleMin, scaleMax;
                CalcZoomRatio(out scaleMin, out scaleMax);
                Matrix matrix = ((MatrixTransform)canvasPlayArea.RenderTransform).Matrix;
                double scale = matrix.M11;
                double newScale = scale;
                if (newScale < scaleMin) newScale = scaleMin;
                else if (newScale > scaleMax) newScale = scaleMax;

                // 以前の基準位置を変倍後のスケールに合わせて座標変換
                double originX = (prevCanvasBaseSize.Width == 0) ? (canvasPlayArea.Width / 2 * newScale) : (((prevCanvasBaseSize.Width / 2) - matrix.OffsetX) / scale) * newScale;
                double originY = (prevCanvasBaseSize.Height == 0) ? (canvasPlayArea.Height / 2 * newScale) : (((prevCanvasBaseSize.Height / 2) - matrix.OffsetY) / scale) * newScale;
                AjustPositionAfterScaling(newScale, new Point(originX, originY));
                // Recorded only while a puzzle exists; PuzzleStart resets it to zero so a new
                // board starts centred.
                prevCanvasBaseSize.Width = e.NewSize.Width;
                prevCanvasBaseSize.Height = e.NewSize.Height;
            }
            gridHud.Width = e.NewSize.Width;
            gridHud.Height = e.NewSize.Height;
            // The ring is positioned in play-area coordinates and is not moved here, so it is
            // dismissed instead.
            if (rotationRingActivated) HideRotationRing();
        }

        /// <summary>
        /// Receives the zoom bar's meter value and ignores it while input is off or any piece or
        /// pan drag runs. The meter is squared onto the scale range, giving finer steps near the
        /// minimum: with scaleMin 0.5 and scaleMax 2.5, meter 10 gives 2 / 400 * 100 + 0.5 = 1.0
        /// and meter 20 gives 2.5.
        /// </summary>
        private void zoomBar_ZoomChanged(double ratio)
        {
            if (operationCaptureEnabled && (operatingPuzzlePieceList.Count == 0) && (operatingPlayAreaInfo == null))
            {
                if (rotationRingActivated) HideRotationRing();

                double scaleMin, scaleMax;
                CalcZoomRatio(out scaleMin, out scaleMax);        // 最小、最大倍率の計算

                Matrix matrix = ((MatrixTransform)canvasPlayArea.RenderTransform).Matrix;
                double scale = matrix.M11;
                // 比率を二次曲線上の値に標準化した値を割り当てる
                double newScale = ((scaleMax - scaleMin) / 400.0 * ratio * ratio) + scaleMin;

                // Unscaled play-area point under the view centre, re-expressed at the new scale so
                // AjustPositionAfterScaling keeps it centred. Example: width 1200, OffsetX -200,
                // scale 1 and newScale 2 give (600 + 200) * 2 = 1600.
                double originX = ((canvasBase.Width / 2) - matrix.OffsetX) / scale * newScale;
                double originY = ((canvasBase.Height / 2) - matrix.OffsetY) / scale * newScale;
                AjustPositionAfterScaling(newScale, new Point(originX, originY));
            }
        }

        /// <summary>
        /// Resets the view to fit the whole play area, under the same conditions that guard
        /// zooming.
        /// </summary>
        private void buttonSetToInitial_Click(object sender, RoutedEventArgs e)
        {
            if (operationCaptureEnabled && (operatingPuzzlePieceList.Count == 0) && (operatingPlayAreaInfo == null))
            {
                // 回転用のリング等が表示されている可能性があるので、表示中であれば非表示にする
                if (rotationRingActivated) HideRotationRing();

                // 初期状態への変倍
                InitializePlayArea();
            }
        }

        // 終了イベントを処理する
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // 終了前にゲーム状態を保存
            SavedGameStatusAccess.Save(new SavedGameStatus
            {
                window_left = Left,
                window_top = Top,
                window_width = Width,
                window_height = Height,
                window_state = (WindowState == System.Windows.WindowState.Maximized) ? 1 : 0,
                config_imagefolder = puzzleConfiguration.ImageFolder,
                config_bgmFolder = puzzleConfiguration.BGMFolder,
                config_bgmFile = puzzleConfiguration.BGMFile,
                config_bgmVolume = puzzleConfiguration.BGMVolume
            }, dataFolder);
        }

        /// <summary>
        /// Acts only while music is flagged as playing; minimizing pauses it, and any other state
        /// change calls play again.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (bgmPlaying)
            {
                if (WindowState == System.Windows.WindowState.Minimized)
                {
                    bgmPause();
                }
                else
                {
                    bgmPlay();        // 最小化から戻ったときに他の操作をしない限り再生されないので、明示的に呼び出しておく
                }
            }
        }

        // パズルを新規作成
        private void CreatePuzzle(String imageFilename, double pieceSize, bool rotatable)
        {
            // Builds a new board. The image is scaled up or down until it just fits a 1000 by 1000
            // box, as many whole pieces as fit inside a 20-unit padding are laid out centred, and
            // a 300-unit margin is added on every side for loose pieces. Example: a 2000x1500
            // image with pieceSize 100 becomes 1000x750, giving floor(960 / 100) = 9 columns,
            // floor(710 / 100) = 7 rows, startx 50, starty 25 and a 1600x1350 play area.
            canvasPlayArea.Children.Clear();

            // 使用可能なサイズの最大値
            const double WORK_SAPCE_PADDLING = 20.0;
            const double PREPATION_SPACE = 300;
            const double LIMITED_SIZE = 1000;    // 制限を掛けない場合は Canvas.MaxWidthプロパティの値を代入すればいいはず

            // 画像と表示エリア調整
            Rectangle rectangle;
            var image = Utility.LoadImageFile(imageFilename, 0);
            double expansion = Math.Min((LIMITED_SIZE / image.Width), (LIMITED_SIZE / image.Height));
            double imageWidth = image.Width * expansion;
            double imageHeight = image.Height * expansion;

            int horizontalPieceCount = (int)Math.Floor((imageWidth - WORK_SAPCE_PADDLING * 2) / pieceSize);
            int verticalPieceCount = (int)Math.Floor((imageHeight - WORK_SAPCE_PADDLING * 2) / pieceSize);

            // A very elongated image leaves no room for a whole piece on one axis. Example:
            // 4000x100 scales to 1000x25, and floor((25 - 40) / 100) = -1, so this throws; the
            // caller shows the message through ShowInitialError.
            if ((horizontalPieceCount <= 0) || (verticalPieceCount <= 0)) throw new ApplicationException("画像の縦横比が大きいためピースを生成できません。");

            // Space left over after whole pieces is split evenly on both sides, so the piece grid
            // sits centred on the picture.
            double startx = (imageWidth - pieceSize * horizontalPieceCount) / 2;
            double starty = (imageHeight - pieceSize * verticalPieceCount) / 2;

            // 各ピースの形状を作成
            List<BezierParam> horizontalParamList;
            List<BezierParam> verticalParamList;
            // The two lists are shared by every piece, by the guide lines drawn below and later by
            // ExportGameData, so all of them agree on the edge shapes.
            Utility.CreateBezierParam(horizontalPieceCount, verticalPieceCount, pieceSize, out horizontalParamList, out verticalParamList);

            // 画像と枠設定
            ImageDrawing imageDrawing = new ImageDrawing(image, new Rect(0, 0, imageWidth, imageHeight));
            // Freezing makes the drawing and the brush unmodifiable, and the one ImageDrawing is
            // then shared by the backdrop and every piece.
            imageDrawing.Freeze();
            canvasPlayArea.Width = imageWidth + PREPATION_SPACE * 2;
            canvasPlayArea.Height = imageHeight + PREPATION_SPACE * 2;
            DrawingBrush brush = new DrawingBrush(imageDrawing);
            brush.Stretch = Stretch.None;
            brush.Freeze();

            // Full picture as the board's backdrop, centred so it sits inside the 300-unit margin;
            // hit testing is off so presses fall through to canvasPlayArea for panning.
            rectangle = new Rectangle();
            rectangle.Width = imageWidth;
            rectangle.Height = imageHeight;
            rectangle.SetValue(Canvas.LeftProperty, (canvasPlayArea.Width - imageWidth) / 2);
            rectangle.SetValue(Canvas.TopProperty, (canvasPlayArea.Height - imageHeight) / 2);
            rectangle.Fill = brush;
            rectangle.Stroke = Brushes.Black;
            rectangle.StrokeThickness = 2;
            rectangle.IsHitTestVisible = false;
            canvasPlayArea.Children.Add(rectangle);

            // Semi-transparent white rectangle (alpha 0xB4) covering exactly the grid of whole
            // pieces, offset by startx and starty, drawn over the picture.
            rectangle = new Rectangle();
            rectangle.Width = pieceSize * horizontalPieceCount;
            rectangle.Height = pieceSize * verticalPieceCount;
            rectangle.SetValue(Canvas.LeftProperty, (canvasPlayArea.Width - imageWidth) / 2 + startx);
            rectangle.SetValue(Canvas.TopProperty, (canvasPlayArea.Height - imageHeight) / 2 + starty);
            rectangle.Fill = new SolidColorBrush(Color.FromArgb(0xB4, 0xFF, 0xFF, 0xFF));
            rectangle.Stroke = Brushes.Gray;
            rectangle.StrokeThickness = 1;
            rectangle.IsHitTestVisible = false;
            canvasPlayArea.Children.Add(rectangle);

            //完成図の背景に罫線を引く
            for (int row = 0; row < (verticalPieceCount - 1); row++)
            {
                // Only interior boundaries get a guide line, rows - 1 horizontal and columns - 1
                // vertical, so 7 rows give 6 lines.
                Path pathBack = Utility.CreateBackgroundHorizontalPath(row, pieceSize, horizontalPieceCount, verticalPieceCount, horizontalParamList);
                pathBack.Stroke = Brushes.Gray;
                pathBack.StrokeThickness = 1;
                pathBack.SetValue(Canvas.LeftProperty, (canvasPlayArea.Width - imageWidth) / 2 + startx);
                pathBack.SetValue(Canvas.TopProperty, (canvasPlayArea.Height - imageHeight) / 2 + starty);
                pathBack.IsHitTestVisible = false;
                canvasPlayArea.Children.Add(pathBack);
            }

            for (int column = 0; column < (horizontalPieceCount - 1); column++)
            {
                Path pathBack = Utility.CreateBackgroundVerticalPath(column, pieceSize, horizontalPieceCount, verticalPieceCount, verticalParamList);
                pathBack.Stroke = Brushes.Gray;
                pathBack.StrokeThickness = 1;
                pathBack.SetValue(Canvas.LeftProperty, (canvasPlayArea.Width - imageWidth) / 2 + startx);
                pathBack.SetValue(Canvas.TopProperty, (canvasPlayArea.Height - imageHeight) / 2 + starty);
                pathBack.IsHitTestVisible = false;
                canvasPlayArea.Children.Add(pathBack);
            }

            // ピースを生成
            Random random = new Random(System.Environment.TickCount);
            // Holds 1 through N once each; every piece draws and removes a random entry, so the
            // pieces get distinct z-indexes from 1 to N in random order. Zero is never drawn here
            // because z-index 0 marks a solved piece everywhere else.
            List<int> zIndexList = new List<int>();
            for (int i = 1; i <= verticalPieceCount * horizontalPieceCount; ++i)
            {
                zIndexList.Add(i);
            }
            List<PuzzlePiece> puzzlePieceList = new List<PuzzlePiece>();
            for (int row = 0; row < verticalPieceCount; ++row)
            {
                for (int column = 0; column < horizontalPieceCount; ++column)
                {
                    // Pieces are created row by row, so pieceList is in row-major order, and
                    // ExportGameData saves them in this order.
                    PuzzlePiece puzzlePiece = new PuzzlePiece(column, row, pieceSize, horizontalPieceCount, verticalPieceCount, horizontalParamList, verticalParamList, imageDrawing, startx, starty);
                    SetPuzzlePieceEventHandler(puzzlePiece);
                    // The solved position is the cell's top-left corner moved up and left by half
                    // a piece. Example: with the 1600-wide play area above, column 2 gives 300 +
                    // 50 + 200 - 50 = 500. Pieces start here and the shuffle animation moves them
                    // out.
                    puzzlePiece.SolvedPos = new Point((canvasPlayArea.Width - imageWidth) / 2 + startx + pieceSize * column - pieceSize / 2, (canvasPlayArea.Height - imageHeight) / 2 + pieceSize * row + starty - pieceSize / 2);
                    puzzlePiece.SetValue(Canvas.TopProperty, puzzlePiece.SolvedPos.Y);
                    puzzlePiece.SetValue(Canvas.LeftProperty, puzzlePiece.SolvedPos.X);

                    int zIndexIdx = random.Next(0, zIndexList.Count);
                    puzzlePiece.SetValue(Panel.ZIndexProperty, zIndexList[zIndexIdx]);
                    zIndexList.RemoveAt(zIndexIdx);
                    canvasPlayArea.Children.Add(puzzlePiece);
                    puzzlePieceList.Add(puzzlePiece);
                }
            }

            // パズルの設定情報を作成
            PuzzleProperty puzzleProperty = new PuzzleProperty();
            // Solved count and elapsed seconds start at zero; pieceList is the list that
            // SetZIndexToTopMost, the shuffle and saving iterate.
            puzzleProperty.horizontalPieceCount = horizontalPieceCount;
            puzzleProperty.verticalPieceCount = verticalPieceCount;
            puzzleProperty.horizontalParamList = horizontalParamList;
            puzzleProperty.verticalParamList = verticalParamList;
            puzzleProperty.imagePath = imageFilename;
            puzzleProperty.imageSize = new Size(image.Width, image.Height);
            puzzleProperty.pieceSize = pieceSize;
            puzzleProperty.pieceList = puzzlePieceList;
            puzzleProperty.solvedPieceCount = 0;
            puzzleProperty.puzzleWidth = imageWidth;
            puzzleProperty.puzzleHeight = imageHeight;
            puzzleProperty.spendSeconds = 0;
            puzzleProperty.rotatable = rotatable;
            currentPuzzleProperty = puzzleProperty;
        }

        // パズルを保存データから復元する
        private void RestorePuzzle(ExportedGameData exportedGameData)
        {
            // Rebuilds a saved board with the same layout as CreatePuzzle, taking piece counts,
            // piece size, curve parameters and elapsed time from the saved data. Pieces are placed
            // at their solved positions here; unsolved ones carry their ExportedPiece in Tag so
            // the shuffle animates them to the saved spots.
            canvasPlayArea.Children.Clear();

            // 使用可能なサイズの最大値
            const double PREPATION_SPACE = 300;
            const double LIMITED_SIZE = 1000;    // 制限を掛けない場合は Canvas.MaxWidthプロパティの値を代入すればいいはず

            // 画像と表示エリア調整
            Rectangle rectangle;
            var image = Utility.LoadImageFile(exportedGameData.imageInfo.path, 0);
            // The saved width and height must equal those of the freshly loaded image, because the
            // layout and the curve parameters depend on them; otherwise the restore aborts with a
            // message shown by ShowInitialError.
            if ((image.Width != exportedGameData.imageInfo.width) || (image.Height != exportedGameData.imageInfo.height)) throw new ApplicationException("画像のサイズが変更されています。");
            double expansion = Math.Min((LIMITED_SIZE / image.Width), (LIMITED_SIZE / image.Height));
            double imageWidth = image.Width * expansion;
            double imageHeight = image.Height * expansion;

            double startx = (imageWidth - exportedGameData.horizontal_piece_count * exportedGameData.piece_size) / 2;
            double starty = (imageHeight - exportedGameData.vertical_piece_count * exportedGameData.piece_size) / 2;

            // 各ピースの形状を作成
            List<BezierParam> horizontalParamList = new List<BezierParam>();
            // Each saved entry carries six points, p1 to p6, added back in the same order as the
            // six paramList entries that ExportGameData wrote.
            foreach (ExportedBezierParam exportedBezierParam in exportedGameData.bezier.horizontal.bezierParams)
            {
                BezierParam bezierParam = new BezierParam();
                bezierParam.Add(exportedBezierParam.p1x, exportedBezierParam.p1y);
                bezierParam.Add(exportedBezierParam.p2x, exportedBezierParam.p2y);
                bezierParam.Add(exportedBezierParam.p3x, exportedBezierParam.p3y);
                bezierParam.Add(exportedBezierParam.p4x, exportedBezierParam.p4y);
                bezierParam.Add(exportedBezierParam.p5x, exportedBezierParam.p5y);
                bezierParam.Add(exportedBezierParam.p6x, exportedBezierParam.p6y);
                horizontalParamList.Add(bezierParam);
            }
            List<BezierParam> verticalParamList = new List<BezierParam>();
            foreach (ExportedBezierParam exportedBezierParam in exportedGameData.bezier.vertical.bezierParams)
            {
                BezierParam bezierParam = new BezierParam();
                bezierParam.Add(exportedBezierParam.p1x, exportedBezierParam.p1y);
                bezierParam.Add(exportedBezierParam.p2x, exportedBezierParam.p2y);
                bezierParam.Add(exportedBezierParam.p3x, exportedBezierParam.p3y);
                bezierParam.Add(exportedBezierParam.p4x, exportedBezierParam.p4y);
                bezierParam.Add(exportedBezierParam.p5x, exportedBezierParam.p5y);
                bezierParam.Add(exportedBezierParam.p6x, exportedBezierParam.p6y);
                verticalParamList.Add(bezierParam);
            }

            // 画像と枠設定
            ImageDrawing imageDrawing = new ImageDrawing(image, new Rect(0, 0, imageWidth, imageHeight));
            imageDrawing.Freeze();
            canvasPlayArea.Width = imageWidth + PREPATION_SPACE * 2;
            canvasPlayArea.Height = imageHeight + PREPATION_SPACE * 2;
            DrawingBrush brush = new DrawingBrush(imageDrawing);
            brush.Stretch = Stretch.None;
            brush.Freeze();

            rectangle = new Rectangle();
            rectangle.Width = imageWidth;
            rectangle.Height = imageHeight;
            rectangle.SetValue(Canvas.TopProperty, (canvasPlayArea.Height - imageHeight) / 2);
            rectangle.SetValue(Canvas.LeftProperty, (canvasPlayArea.Width - imageWidth) / 2);
            rectangle.Fill = brush;
            rectangle.Stroke = Brushes.Black;
            rectangle.StrokeThickness = 2;
            rectangle.IsHitTestVisible = false;
            canvasPlayArea.Children.Add(rectangle);

            rectangle = new Rectangle();
            rectangle.Width = exportedGameData.piece_size * exportedGameData.horizontal_piece_count;
            rectangle.Height = exportedGameData.piece_size * exportedGameData.vertical_piece_count;
            rectangle.SetValue(Canvas.TopProperty, (canvasPlayArea.Height - imageHeight) / 2 + starty);
            rectangle.SetValue(Canvas.LeftProperty, (canvasPlayArea.Width - imageWidth) / 2 + startx);
            rectangle.Fill = new SolidColorBrush(Color.FromArgb(0xB4, 0xFF, 0xFF, 0xFF));
            rectangle.Stroke = Brushes.LightGray;
            rectangle.StrokeThickness = 1;
            rectangle.IsHitTestVisible = false;
            canvasPlayArea.Children.Add(rectangle);

            //完成図の背景に罫線を引く
            for (int row = 0; row < (exportedGameData.vertical_piece_count - 1); row++)
            {
                Path pathBack = Utility.CreateBackgroundHorizontalPath(row, exportedGameData.piece_size, exportedGameData.horizontal_piece_count, exportedGameData.vertical_piece_count, horizontalParamList);
                pathBack.Stroke = Brushes.Gray;
                pathBack.StrokeThickness = 1;
                pathBack.SetValue(Canvas.TopProperty, (canvasPlayArea.Height - imageHeight) / 2 + starty);
                pathBack.SetValue(Canvas.LeftProperty, (canvasPlayArea.Width - imageWidth) / 2 + startx);
                pathBack.IsHitTestVisible = false;
                canvasPlayArea.Children.Add(pathBack);
            }

            for (int column = 0; column < (exportedGameData.horizontal_piece_count - 1); column++)
            {
                Path pathBack = Utility.CreateBackgroundVerticalPath(column, exportedGameData.piece_size, exportedGameData.horizontal_piece_count, exportedGameData.vertical_piece_count, verticalParamList);
                pathBack.Stroke = Brushes.Gray;
                pathBack.StrokeThickness = 1;
                pathBack.SetValue(Canvas.TopProperty, (canvasPlayArea.Height - imageHeight) / 2 + starty);
                pathBack.SetValue(Canvas.LeftProperty, (canvasPlayArea.Width - imageWidth) / 2 + startx);
                pathBack.IsHitTestVisible = false;
                canvasPlayArea.Children.Add(pathBack);
            }

            // ピースを生成
            List<PuzzlePiece> puzzlePieceList = new List<PuzzlePiece>();
            int solvedPieceCount = 0;
            // Saved x and y are the piece's column and row, written by ExportGameData from Column
            // and Row; the saved z-index is reused as is, so the saved stacking order returns.
            foreach (ExportedPiece exportedPiece in exportedGameData.pieceList.pieces)
            {
                PuzzlePiece puzzlePiece = new PuzzlePiece(exportedPiece.x, exportedPiece.y, exportedGameData.piece_size, exportedGameData.horizontal_piece_count, exportedGameData.vertical_piece_count, horizontalParamList, verticalParamList, imageDrawing, startx, starty);
                puzzlePiece.SolvedPos = new Point((canvasPlayArea.Width - imageWidth) / 2 + startx + exportedGameData.piece_size * exportedPiece.x - exportedGameData.piece_size / 2, (canvasPlayArea.Height - imageHeight) / 2 + exportedGameData.piece_size * exportedPiece.y + starty - exportedGameData.piece_size / 2);
                puzzlePiece.SetValue(Canvas.TopProperty, puzzlePiece.SolvedPos.Y);
                puzzlePiece.SetValue(Canvas.LeftProperty, puzzlePiece.SolvedPos.X);
                puzzlePiece.SetValue(Panel.ZIndexProperty, exportedPiece.z);

                // Z-index 0 means solved. Such a piece stays on its solved spot, gets no handlers
                // or hit testing and is counted. Every other piece keeps its ExportedPiece in Tag,
                // where storyboardStartCountdown_Completed reads the saved position and angle.
                if (exportedPiece.z == 0)
                {
                    puzzlePiece.IsHitTestVisible = false;
                    ++solvedPieceCount;
                }
                else
                {
                    puzzlePiece.Tag = exportedPiece;
                    SetPuzzlePieceEventHandler(puzzlePiece);
                }
                canvasPlayArea.Children.Add(puzzlePiece);

                puzzlePieceList.Add(puzzlePiece);
            }

            // パズルの設定情報を作成
            PuzzleProperty puzzleProperty = new PuzzleProperty();
            puzzleProperty.horizontalPieceCount = exportedGameData.horizontal_piece_count;
            puzzleProperty.verticalPieceCount = exportedGameData.vertical_piece_count;
            puzzleProperty.horizontalParamList = horizontalParamList;
            puzzleProperty.verticalParamList = verticalParamList;
            puzzleProperty.imagePath = exportedGameData.imageInfo.path;
            puzzleProperty.imageSize = new Size(image.Width, image.Height);
            puzzleProperty.pieceSize = exportedGameData.piece_size;
            puzzleProperty.pieceList = puzzlePieceList;
            puzzleProperty.solvedPieceCount = solvedPieceCount;
            puzzleProperty.puzzleWidth = imageWidth;
            puzzleProperty.puzzleHeight = imageHeight;
            // Elapsed time continues from the saved value instead of restarting at zero.
            puzzleProperty.spendSeconds = exportedGameData.spend_seconds;
            puzzleProperty.rotatable = exportedGameData.rotatable;
            currentPuzzleProperty = puzzleProperty;
        }

        private void DisplayPieceCount()
        {
            // Shows remaining pieces over the total; a 9x7 board with 20 solved shows 43 / 63.
            int totalPieceCount = currentPuzzleProperty.horizontalPieceCount * currentPuzzleProperty.verticalPieceCount;
            textBlockUnsolvedPieceCount.Text = (totalPieceCount - currentPuzzleProperty.solvedPieceCount).ToString() + " / " + totalPieceCount.ToString();
        }

        private void DisplaySpendTime()
        {
            // Builds the elapsed-time text, leaving out hours below one hour and minutes below one
            // minute; appending to a null string yields just the appended text. Example: 3725
            // seconds gives 1時間, then 62 % 60 = 2 for 2分 and 5秒; 3605 seconds gives 1時間0分5秒
            // because 60 minutes is above zero; 45 seconds gives only 45秒.
            string spendTime = null;
            if (currentPuzzleProperty.spendSeconds / (60 * 60) > 0) spendTime = (currentPuzzleProperty.spendSeconds / (60 * 60)).ToString() + "時間";
            if (currentPuzzleProperty.spendSeconds / 60 > 0) spendTime += ((currentPuzzleProperty.spendSeconds / 60) % 60).ToString() + "分";
            else if (spendTime != null) spendTime += "0分";
            spendTime += (currentPuzzleProperty.spendSeconds % 60).ToString() + "秒";
            textBlockSpendTime.Text = spendTime;
        }

        /// <summary>
        /// Wires every mouse, touch and manipulation handler a playable piece needs;
        /// IsManipulationEnabled is required for ManipulationStarting and ManipulationDelta to be
        /// raised at all.
        /// </summary>
        private void SetPuzzlePieceEventHandler(PuzzlePiece piece)
        {
            piece.MouseDown += new MouseButtonEventHandler(PuzzlePiece_MouseDown);
            piece.MouseMove += new MouseEventHandler(PuzzlePiece_MouseMove);
            piece.MouseUp += new MouseButtonEventHandler(PuzzlePiece_MouseUp);
            piece.TouchDown += new EventHandler<TouchEventArgs>(PuzzlePiece_TouchDown);
            piece.TouchUp += new EventHandler<TouchEventArgs>(PuzzlePiece_TouchUp);
            piece.IsManipulationEnabled = true;
            piece.ManipulationStarting += new EventHandler<ManipulationStartingEventArgs>(PuzzlePiece_ManipulationStarting);
            piece.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(PuzzlePiece_ManipulationDelta);
        }
        private void ClearPuzzlePieceEventHandler(PuzzlePiece piece)
        {
            // timingによっては、このメソッド呼出し後にイベントが発生することがあるため、
            // さらにそのイベントハンドラの先頭で操作可能でないと判定し処理を抜けるようにしている。

            piece.MouseDown -= new MouseButtonEventHandler(PuzzlePiece_MouseDown);
            // Each removal uses a new delegate instance, which still works because delegates
            // wrapping the same method on the same target compare equal.
            piece.MouseMove -= new MouseEventHandler(PuzzlePiece_MouseMove);
            piece.MouseUp -= new MouseButtonEventHandler(PuzzlePiece_MouseUp);
            piece.TouchDown -= new EventHandler<TouchEventArgs>(PuzzlePiece_TouchDown);
            piece.TouchUp -= new EventHandler<TouchEventArgs>(PuzzlePiece_TouchUp);
            piece.ManipulationStarting -= new EventHandler<ManipulationStartingEventArgs>(PuzzlePiece_ManipulationStarting);
            piece.ManipulationDelta -= new EventHandler<ManipulationDeltaEventArgs>(PuzzlePiece_ManipulationDelta);

            // With hit testing off, later presses and touches pass through the solved piece to
            // whatever lies below it.
            piece.IsHitTestVisible = false;
        }

        private void InitializePlayArea()
        {
            // Fits the whole play area in the view and centres it. Example: a 1200x800 view and a
            // 1600x1350 play area give ratio min(0.75, 0.593) = 0.593, an x offset of about (1200
            // - 948) / 2 = 126 and a y offset of 0.
            double ratio = Math.Min(canvasBase.Width / canvasPlayArea.Width, canvasBase.Height / canvasPlayArea.Height);
            SetPlayAreaAppearance((canvasBase.Width - canvasPlayArea.Width * ratio) / 2, (canvasBase.Height - canvasPlayArea.Height * ratio) / 2, ratio);
        }

        // 与えた中央座標を基準に、拡大率をnewScaleに変更し、絵が基準エリア外に移動する場合は中央に戻るように位置調整する
        private void AjustPositionAfterScaling(double newScale, Point scaleOrigin)
        {
            // scaleOrigin is the point of the scaled play area, measured from its top-left, that
            // should land on the view centre, and the offset is the view centre minus that point.
            // A point past the right or bottom edge puts that edge on the centre instead, and a
            // negative one puts the left or top edge there, so the play area always covers the
            // view centre. Example: view width 1200, area width 1600: origin 800 gives -200,
            // origin 1800 gives 600 - 1600 = -1000.
            double x, y;
            double areaWidth = canvasPlayArea.Width * newScale;
            double areaHeight = canvasPlayArea.Height * newScale;
            if (areaWidth < scaleOrigin.X) x = canvasBase.Width / 2 - areaWidth;
            else if (scaleOrigin.X < 0) x = canvasBase.Width / 2;
            else x = canvasBase.Width / 2 - scaleOrigin.X;
            if (areaHeight < scaleOrigin.Y) y = canvasBase.Height / 2 - areaHeight;
            else if (scaleOrigin.Y < 0) y = canvasBase.Height / 2;
            else y = canvasBase.Height / 2 - scaleOrigin.Y;
            SetPlayAreaAppearance(x, y, newScale);
        }

        // 回転角を計算する。
        private double CalcAngle(Point mousePos, double centerX, double centerY)
        {
            // Returns the clockwise bearing of mousePos around the centre in degrees, 0 pointing
            // straight up, with screen y growing downward. acos(|dx| / distance) gives the angle
            // to the horizontal, 0 to 90, and the quadrant tests map it onto 0 to 360. Examples:
            // directly right gives 0 + 90 = 90, directly below 90 + 90 = 180, directly left 270 -
            // 0 = 270, and dx = dy = -1 gives 45 + 270 = 315.
            double result = (Math.Acos(Math.Sqrt(((mousePos.X - centerX) * (mousePos.X - centerX)) / ((mousePos.X - centerX) * (mousePos.X - centerX) + (mousePos.Y - centerY) * (mousePos.Y - centerY)))) * 180.0 / Math.PI);
            if (mousePos.X >= centerX)
            {
                if (mousePos.Y >= centerY)
                {
                    result += 90;
                }
                else
                {
                    result = 90 - result;
                }
            }
            else
            {
                if (mousePos.Y >= centerY)
                {
                    result = 270 - result;
                }
                else
                {
                    result += 270;
                }
            }
            return result;
        }

        // ピースを解く
        private void SolvePiece(PuzzlePiece piece)
        {
            // Handlers go first so the piece takes no more input; it is then put exactly on
            // SolvedPos with angle 0 and z-index 0, the value every other routine reads as solved.
            ClearPuzzlePieceEventHandler(piece);
            piece.SetValue(Canvas.LeftProperty, piece.SolvedPos.X);
            piece.SetValue(Canvas.TopProperty, piece.SolvedPos.Y);
            piece.RotationAngle = 0;
            piece.SetValue(Panel.ZIndexProperty, 0);
            VisualStateManager.GoToState(piece, "Solved", true);

            // バチッという音を鳴らす
            System.Media.SoundPlayer player = new System.Media.SoundPlayer(Assembly.GetExecutingAssembly().GetManifestResourceStream("JigsawPuzzle.Resource.bachi.wav"));
            player.Play();

            // The completion check compares against columns times rows, so it fires when the last
            // piece of the grid is solved.
            ++currentPuzzleProperty.solvedPieceCount;
            DisplayPieceCount();

            // 全完成の確認
            if (currentPuzzleProperty.solvedPieceCount == currentPuzzleProperty.horizontalPieceCount * currentPuzzleProperty.verticalPieceCount) PuzzleCompleted();
        }

        // 最小、最大倍率を計算する
        private void CalcZoomRatio(out double scaleMin, out double scaleMax)
        {
            // scaleMin fits the whole play area in the view; scaleMax lets the view's shorter side
            // span four piece sizes but never falls below scaleMin. Example: a 1200x800 view, a
            // 1600x1350 play area and pieceSize 50 give scaleMin min(0.75, 0.593) = 0.593 and
            // scaleMax max(0.593, min(6, 4)) = 4. Needs a current puzzle for pieceSize.
            scaleMin = Math.Min(canvasBase.Width / canvasPlayArea.Width, canvasBase.Height / canvasPlayArea.Height);
            scaleMax = Math.Max(scaleMin, Math.Min(canvasBase.Width / 4 / currentPuzzleProperty.pieceSize, canvasBase.Height / 4 / currentPuzzleProperty.pieceSize));
        }

        // 表示エリアを移動、拡大縮小する
        private void SetPlayAreaAppearance(double offsetX, double offsetY, double scale)
        {
            ((MatrixTransform)canvasPlayArea.RenderTransform).Matrix = new Matrix(scale, 0.0, 0.0, scale, offsetX, offsetY);

            // ズーム成分を二次曲線上の値に標準化
            double scaleMin, scaleMax;
            // After the uniform scale and offset are applied, the scale is mapped back through a
            // square root to a meter value from 0 to 20, the inverse of the squaring in
            // zoomBar_ZoomChanged. Example: scaleMin 0.5, scaleMax 2.5 and scale 1.0 give sqrt(0.5
            // / 0.005) = 10.
            CalcZoomRatio(out scaleMin, out scaleMax);
            double newScale = Math.Sqrt((scale - scaleMin) / ((scaleMax - scaleMin) / 400.0));
            zoomBar.SetZoomRatio(newScale);
        }

        private void SetZIndexToTopMost(PuzzlePiece puzzlePiece)
        {
            // Raises a piece to the top while keeping the others in order: every piece above it
            // drops by one and it takes pieceList.Count. Example: five pieces with the target at
            // 2: those at 3, 4 and 5 become 2, 3 and 4, and the target becomes 5. Solved pieces at
            // 0 are never above an unsolved target and keep 0.
            int zIndex = (int)puzzlePiece.GetValue(Panel.ZIndexProperty);
            foreach (PuzzlePiece p in currentPuzzleProperty.pieceList)
            {
                if (p == puzzlePiece) continue;
                int pzIndex = (int)p.GetValue(Panel.ZIndexProperty);
                if (pzIndex > zIndex)
                {
                    p.SetValue(Panel.ZIndexProperty, pzIndex - 1);
                }
            }
            puzzlePiece.SetValue(Panel.ZIndexProperty, currentPuzzleProperty.pieceList.Count);
        }

        private bool MovePuzzlePiece(PuzzlePiece piece, Point initialPuzzlePiecePosition, double offsetX, double offsetY, double angle)
        {
            // Places the piece at its starting position plus the offset, clamped so its centre
            // stays inside the play area, with the angle normalised. If IsSolved accepts the
            // result, SolvePiece snaps the piece and true tells the caller to drop its drag
            // record. Clamp example: height 100 and y = -80 give -80 + 50 < 0, so y becomes -50.
            double y = initialPuzzlePiecePosition.Y + offsetY;
            if (y + piece.Height / 2 < 0.0) y = -1.0 * (piece.Height / 2);
            else if (y + piece.Height / 2 > canvasPlayArea.Height) y = canvasPlayArea.Height - piece.Height / 2;

            double x = initialPuzzlePiecePosition.X + offsetX;
            if (x + piece.Width / 2 < 0.0) x = -1.0 * (piece.Width / 2);
            else if (x + piece.Width / 2 > canvasPlayArea.Width) x = canvasPlayArea.Width - piece.Width / 2;

            // マウスによる回転中は360度を越える角度になるため、ここで角度を修正しておく
            if (angle > 360)
            {
                // Examples: 725 becomes 725 - 720 = 5; -30 becomes 360 + (-30 - 0) = 330, since
                // Ceiling(-0.083) is 0; -400 becomes 360 + (-400 + 360) = 320. Exactly 0 and 360
                // are left as they are.
                angle -= Math.Floor(angle / 360) * 360;
            }
            else if (angle < 0)
            {
                angle = 360 + (angle - Math.Ceiling(angle / 360) * 360);
            }
            // On a solve the clamped values are not applied here; SolvePiece sets SolvedPos and
            // angle 0 instead.
            if (piece.IsSolved(x, y, angle))
            {
                SolvePiece(piece);
                return true;
            }
            piece.SetValue(Canvas.TopProperty, y);
            piece.SetValue(Canvas.LeftProperty, x);
            piece.RotationAngle = angle;
            return false;
        }

        // capture解放処理（の上に、複数あった場合のリストからの削除を追加したようなもの）
        private void ReleaseMouseOperatingPuzzlePieceInfo(PuzzlePiece piece)
        {
            // Removing the entry first makes any MouseMove that still arrives after the capture is
            // released return early.
            operatingPuzzlePieceList.Remove(piece);
            piece.ReleaseMouseCapture();
        }

        private void ReleaseMouseOperatingPlayAreaInfo()
        {
            // Clearing the record ends the pan and allows zoom, reset and new grabs again, which
            // all require it to be null.
            operatingPlayAreaInfo = null;
            canvasPlayArea.ReleaseMouseCapture();
        }

        // ユーザーの操作を受け付けないようにする
        private void EnableUserOperation(bool enable)
        {
            // Sets the flag that input handlers check and enables or disables the reset and
            // terminate buttons with it.
            operationCaptureEnabled = enable;
            buttonSetToInitial.IsEnabled = enable;
            buttonTerminate.IsEnabled = enable;
        }

        // 現在の状態として保存データを設定する
        private bool ExportGameData()
        {
            // Saves the current board for RestorePuzzle: counts, piece size, elapsed seconds, the
            // rotatable flag, the image path and size, both curve-parameter lists, and each
            // piece's column, row, left, top, angle and z-index. A saved z-index of 0 is what
            // RestorePuzzle treats as solved. The result of ExportedGameDataAccess.Save decides
            // whether buttonTerminateContinue_Click leaves the game.
            ExportedGameData exportedGameData = new ExportedGameData();
            exportedGameData.exported_date = DateTime.Now.ToString("yyyyMMddHHmmss");
            exportedGameData.horizontal_piece_count = currentPuzzleProperty.horizontalPieceCount;
            exportedGameData.vertical_piece_count = currentPuzzleProperty.verticalPieceCount;
            exportedGameData.piece_size = currentPuzzleProperty.pieceSize;
            exportedGameData.spend_seconds = currentPuzzleProperty.spendSeconds;
            exportedGameData.rotatable = currentPuzzleProperty.rotatable;

            exportedGameData.imageInfo = new ExportedImageInfo();
            exportedGameData.imageInfo.path = currentPuzzleProperty.imagePath;
            // The image's own size is saved rather than puzzleWidth, because RestorePuzzle
            // compares it with the freshly loaded image.
            exportedGameData.imageInfo.width = currentPuzzleProperty.imageSize.Width;
            exportedGameData.imageInfo.height = currentPuzzleProperty.imageSize.Height;

            exportedGameData.bezier = new ExportedBezier();

            exportedGameData.bezier.horizontal = new ExportedBezierParamList();
            exportedGameData.bezier.horizontal.bezierParams = new List<ExportedBezierParam>();
            foreach (BezierParam bezierParam in currentPuzzleProperty.horizontalParamList)
            {
                exportedGameData.bezier.horizontal.bezierParams.Add(new ExportedBezierParam(bezierParam.paramList[0], bezierParam.paramList[1], bezierParam.paramList[2], bezierParam.paramList[3], bezierParam.paramList[4], bezierParam.paramList[5]));
            }
            exportedGameData.bezier.vertical = new ExportedBezierParamList();
            exportedGameData.bezier.vertical.bezierParams = new List<ExportedBezierParam>();
            foreach (BezierParam bezierParam in currentPuzzleProperty.verticalParamList)
            {
                exportedGameData.bezier.vertical.bezierParams.Add(new ExportedBezierParam(bezierParam.paramList[0], bezierParam.paramList[1], bezierParam.paramList[2], bezierParam.paramList[3], bezierParam.paramList[4], bezierParam.paramList[5]));
            }

            exportedGameData.pieceList = new ExportedPieceList();
            exportedGameData.pieceList.pieces = new List<ExportedPiece>();
            foreach (PuzzlePiece puzzlePiece in currentPuzzleProperty.pieceList)
            {
                // Column and Row fill the x and y slots and Left and Top the position slots, the
                // layout that RestorePuzzle and the shuffle read back.
                exportedGameData.pieceList.pieces.Add(new ExportedPiece(puzzlePiece.Column, puzzlePiece.Row, (double)puzzlePiece.GetValue(Canvas.LeftProperty), (double)puzzlePiece.GetValue(Canvas.TopProperty), puzzlePiece.RotationAngle, (int)puzzlePiece.GetValue(Panel.ZIndexProperty)));
            }

            return ExportedGameDataAccess.Save(exportedGameData, dataFolder);
        }

        // 角度指定リングを生成する
        private RotationRing CreateRotationRing(PuzzleProperty puzzleProperty)
        {
            // Builds the ring hidden and sized from the piece size. Manipulation is enabled so
            // drags on it raise ManipulationDelta, and its touch handlers capture the device so
            // canvasBase_TouchDown can tell a touch on the ring from one elsewhere.
            RotationRing rotationRing = new RotationRing(puzzleProperty.pieceSize);
            rotationRing.Visibility = System.Windows.Visibility.Hidden;
            rotationRing.IsManipulationEnabled = true;
            rotationRing.ManipulationStarting += new EventHandler<ManipulationStartingEventArgs>(rotationRing_ManipulationStarting);
            rotationRing.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(rotationRing_ManipulationDelta);
            rotationRing.TouchDown += new EventHandler<TouchEventArgs>(rotationRing_TouchDown);
            rotationRing.TouchUp += new EventHandler<TouchEventArgs>(rotationRing_TouchUp);
            return rotationRing;
        }

        private void rotationRing_TouchDown(object sender, TouchEventArgs e)
        {
            // The captured device is what canvasBase_TouchDown checks through TouchDevice.Captured
            // to keep the ring open.
            rotationRing.CaptureTouch(e.TouchDevice);
        }
        private void rotationRing_TouchUp(object sender, TouchEventArgs e)
        {
            rotationRing.ReleaseTouchCapture(e.TouchDevice);
        }

        private void rotationRing_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Manipulation coordinates are taken relative to canvasPlayArea, the same space as the
            // ring's Canvas.Left and Top used below to find its centre.
            e.ManipulationContainer = canvasPlayArea;
            e.Handled = true;
        }

        private void rotationRing_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Turns the ring's piece by the change in bearing around the ring centre between the
            // manipulation origin and that origin moved by this step's translation, then
            // normalises the angle as MovePuzzlePiece does. Example: an origin straight above the
            // centre has bearing 0; if the step moves it directly right of the centre the bearing
            // is 90, and the piece turns 90 degrees clockwise. Only the angle changes.
            if (operationCaptureEnabled && rotationRingActivated)
            {
                PuzzlePiece puzzlePiece = (PuzzlePiece)rotationRing.Tag;
                ManipulationDelta delta = e.DeltaManipulation;

                double rotationRingCenterX = (double)rotationRing.GetValue(Canvas.LeftProperty) + rotationRing.Width / 2;
                double rotationRingCenterY = (double)rotationRing.GetValue(Canvas.TopProperty) + rotationRing.Height / 2;
                double initialDeltaAngle = CalcAngle(e.ManipulationOrigin, rotationRingCenterX, rotationRingCenterY);
                double currentDeltaAngle = CalcAngle(new Point(e.ManipulationOrigin.X + delta.Translation.X, e.ManipulationOrigin.Y + delta.Translation.Y), rotationRingCenterX, rotationRingCenterY);

                double rotationAngle = puzzlePiece.RotationAngle + currentDeltaAngle - initialDeltaAngle;
                if (rotationAngle > 360)
                {
                    rotationAngle -= Math.Floor(rotationAngle / 360) * 360;
                }
                else if (rotationAngle < 0)
                {
                    rotationAngle = 360 + (rotationAngle - Math.Ceiling(rotationAngle / 360) * 360);
                }
                // The solve test uses the piece's current left and top with the new angle, since
                // the ring only rotates; a solve also fades the ring out.
                if (puzzlePiece.IsSolved((double)puzzlePiece.GetValue(Canvas.LeftProperty), (double)puzzlePiece.GetValue(Canvas.TopProperty), rotationAngle))
                {
                    SolvePiece(puzzlePiece);
                    HideRotationRing();
                }
                else
                {
                    puzzlePiece.RotationAngle = rotationAngle;
                }
            }
            // Marked handled even when ignored, so the manipulation does not bubble on to parent
            // elements.
            e.Handled = true;
        }

        // 角度指定リングを対象ピースを中心に表示する
        private void ShowRotationRing(PuzzlePiece targetPuzzlePiece)
        {
            // The flag is set first so other handlers stop acting at once. The piece is raised one
            // above the ring, which PuzzleStart placed at pieces + 1, so it draws over the ring;
            // the ring is centred on the piece, remembers it in Tag and fades in over 100 ms.
            rotationRingActivated = true;
            int zIndex = (int)rotationRing.GetValue(Panel.ZIndexProperty);
            targetPuzzlePiece.SetValue(Panel.ZIndexProperty, zIndex + 1);
            double left = (double)targetPuzzlePiece.GetValue(Canvas.LeftProperty);
            double top = (double)targetPuzzlePiece.GetValue(Canvas.TopProperty);
            rotationRing.SetValue(Canvas.LeftProperty, left + targetPuzzlePiece.Width / 2 - rotationRing.Width / 2);
            rotationRing.SetValue(Canvas.TopProperty, top + targetPuzzlePiece.Height / 2 - rotationRing.Height / 2);
            rotationRing.Tag = targetPuzzlePiece;
            rotationRing.Opacity = 0.0;
            rotationRing.Visibility = System.Windows.Visibility.Visible;

            Storyboard storyboard = new Storyboard();
            DoubleAnimation da = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromMilliseconds(100.0)), FillBehavior.HoldEnd);
            Storyboard.SetTarget(da, rotationRing);
            Storyboard.SetTargetProperty(da, new PropertyPath(RotationRing.OpacityProperty));
            storyboard.Children.Add(da);
            storyboard.Begin();
        }
        // 角度指定リングを隠す
        private void HideRotationRing()
        {
            // The flag is cleared at once, but the ring is hidden only when the 100 ms fade-out
            // completes; HoldEnd keeps the animated opacity at 0 after the fade.
            rotationRingActivated = false;

            Storyboard storyboard = new Storyboard();
            storyboard.Completed += new EventHandler(storyboardHideRotationRing_Completed);
            DoubleAnimation da = new DoubleAnimation(1.0, 0.0, new Duration(TimeSpan.FromMilliseconds(100.0)), FillBehavior.HoldEnd);
            Storyboard.SetTarget(da, rotationRing);
            Storyboard.SetTargetProperty(da, new PropertyPath(RotationRing.OpacityProperty));
            storyboard.Children.Add(da);
            storyboard.Begin();
        }

        void storyboardHideRotationRing_Completed(object sender, EventArgs e)
        {
            // After hiding, the piece that was raised over the ring goes back to pieceList.Count,
            // the top value SetZIndexToTopMost uses, unless it was solved through the ring and now
            // has 0.
            rotationRing.Visibility = System.Windows.Visibility.Hidden;
            PuzzlePiece p = (PuzzlePiece)rotationRing.Tag;
            if ((int)p.GetValue(Panel.ZIndexProperty) > 0) p.SetValue(Panel.ZIndexProperty, currentPuzzleProperty.pieceList.Count);
        }


        // ピースのマウスを押下した場合のイベントを処理する。
        private void PuzzlePiece_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a mouse drag with either button unless input is off, the view is being panned
            // or the ring is shown. Any old record for the piece is replaced by its current angle,
            // position and the pointer position in play-area coordinates; MouseMove measures every
            // step from these starting values rather than from the previous step. The piece is
            // raised and captures the mouse.
            if (operationCaptureEnabled && (operatingPlayAreaInfo == null))
            {
                if ((e.ChangedButton == MouseButton.Left) || (e.ChangedButton == MouseButton.Right))
                {
                    if (!rotationRingActivated)
                    {
                        PuzzlePiece puzzlePiece = (PuzzlePiece)sender;
                        if (operatingPuzzlePieceList.ContainsKey(puzzlePiece))
                        {
                            operatingPuzzlePieceList.Remove(puzzlePiece);
                        }
                        operatingPuzzlePieceList.Add(puzzlePiece, new MouseOperatingPuzzlePieceInfo(puzzlePiece.RotationAngle, new Point((double)puzzlePiece.GetValue(Canvas.LeftProperty), (double)puzzlePiece.GetValue(Canvas.TopProperty)), e.GetPosition(canvasPlayArea)));
                        SetZIndexToTopMost(puzzlePiece);
                        puzzlePiece.CaptureMouse();
                        VisualStateManager.GoToState(puzzlePiece, "Selected", true);
                        e.Handled = true;
                    }
                }
            }
        }

        private void PuzzlePiece_MouseMove(object sender, MouseEventArgs e)
        {
            PuzzlePiece puzzlePiece = (PuzzlePiece)sender;

            // MouseUpタイミングで、プログラムでマウスのキャプチャを解除してるが、引き続きMouseMoveが発生する問題を回避する
            if (!operatingPuzzlePieceList.ContainsKey(puzzlePiece) || (!(operatingPuzzlePieceList[puzzlePiece] is MouseOperatingPuzzlePieceInfo))) return;

            MouseOperatingPuzzlePieceInfo operateInfo = (MouseOperatingPuzzlePieceInfo)operatingPuzzlePieceList[puzzlePiece];
            Point operatedPosition = e.GetPosition(canvasPlayArea);
            // The left button moves the piece by the pointer's total offset since the press. On a
            // rotatable puzzle the right button keeps the position and turns the piece by the
            // change in bearing around its centre. Example: pressing directly above the centre (0)
            // and moving directly below it (180) turns the piece 180 degrees from its starting
            // angle.
            if ((e.LeftButton == MouseButtonState.Pressed))
            {
                if (MovePuzzlePiece(puzzlePiece, operateInfo.InitialPuzzlePiecePosition, operatedPosition.X - operateInfo.InitialOperationPosition.X, operatedPosition.Y - operateInfo.InitialOperationPosition.Y, puzzlePiece.RotationAngle))
                {
                    ReleaseMouseOperatingPuzzlePieceInfo(puzzlePiece);
                }
            }
            else if ((e.RightButton == MouseButtonState.Pressed) && (currentPuzzleProperty.rotatable))
            {
                // The centre comes from the starting position, which rotation never changes
                // because the offset passed is zero.
                double pieceCenterX = operateInfo.InitialPuzzlePiecePosition.X + puzzlePiece.Width / 2;
                double pieceCenterY = operateInfo.InitialPuzzlePiecePosition.Y + puzzlePiece.Height / 2;
                double initialDeltaAngle = CalcAngle(operateInfo.InitialOperationPosition, pieceCenterX, pieceCenterY);
                double currentDeltaAngle = CalcAngle(operatedPosition, pieceCenterX, pieceCenterY);
                if (MovePuzzlePiece(puzzlePiece, operateInfo.InitialPuzzlePiecePosition, 0, 0, operateInfo.InitialPuzzlePieceAngle + currentDeltaAngle - initialDeltaAngle))
                {
                    ReleaseMouseOperatingPuzzlePieceInfo(puzzlePiece);
                }
            }
            e.Handled = true;
        }
        private void PuzzlePiece_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ignored while the ring is shown. Only a mouse record is released; a touch record on
            // the same piece is left to PuzzlePiece_TouchUp, yet the visual state returns to
            // UnSolved either way.
            if (!rotationRingActivated)
            {
                PuzzlePiece puzzlePiece = (PuzzlePiece)sender;
                if (operatingPuzzlePieceList.ContainsKey(puzzlePiece) && (operatingPuzzlePieceList[puzzlePiece] is MouseOperatingPuzzlePieceInfo))
                {
                    ReleaseMouseOperatingPuzzlePieceInfo(puzzlePiece);
                }
                VisualStateManager.GoToState(puzzlePiece, "UnSolved", true);
                e.Handled = true;
            }
        }

        // パズルの下地領域[canvasPlayArea]を押した場合のイベント
        private void canvasPlayArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Starts panning when nothing else is dragged. The starting offset and pointer are
            // recorded in canvasBase coordinates, so one pixel of pointer movement moves the view
            // one pixel at any zoom.
            if (operationCaptureEnabled && (operatingPuzzlePieceList.Count == 0) && (operatingPlayAreaInfo == null))
            {
                if ((e.ChangedButton == MouseButton.Left) || (e.ChangedButton == MouseButton.Right))
                {
                    if (!rotationRingActivated)
                    {
                        operatingPlayAreaInfo = new MouseOperatingPlayAreaInfo(new Point(((MatrixTransform)canvasPlayArea.RenderTransform).Matrix.OffsetX, ((MatrixTransform)canvasPlayArea.RenderTransform).Matrix.OffsetY), e.GetPosition(canvasBase));
                        canvasPlayArea.CaptureMouse();
                        gridPlayAreaMoveArrow.Visibility = System.Windows.Visibility.Visible;
                        e.Handled = true;
                    }
                }
            }
        }
        private void canvasPlayArea_MouseMove(object sender, MouseEventArgs e)
        {
            if ((operatingPlayAreaInfo != null) && (operatingPlayAreaInfo is MouseOperatingPlayAreaInfo))
            {
                MouseOperatingPlayAreaInfo operateInfo = (MouseOperatingPlayAreaInfo)operatingPlayAreaInfo;
                double ratio = ((MatrixTransform)canvasPlayArea.RenderTransform).Matrix.M11;
                double playAreaWidth = canvasPlayArea.Width * ratio;
                double playAreaHeight = canvasPlayArea.Height * ratio;
                Point newPosition = e.GetPosition(canvasBase);
                // The new offset is the start offset plus the pointer's total movement, clamped so
                // the scaled play area still covers the view centre. Example: view width 1200 and
                // scaled width 800: x below 600 - 800 = -200 becomes -200, and x above 600 becomes
                // 600. The scale is unchanged.
                double x = operateInfo.InitialPlayAreaOffset.X + newPosition.X - operateInfo.InitialOperationPosition.X;
                if (playAreaWidth + x < canvasBase.Width / 2) x = canvasBase.Width / 2 - playAreaWidth;
                else if (x > canvasBase.Width / 2) x = canvasBase.Width / 2;
                double y = operateInfo.InitialPlayAreaOffset.Y + newPosition.Y - operateInfo.InitialOperationPosition.Y;
                if (playAreaHeight + y < canvasBase.Height / 2) y = canvasBase.Height / 2 - playAreaHeight;
                else if (y > canvasBase.ActualHeight / 2) y = canvasBase.Height / 2;
                SetPlayAreaAppearance(x, y, ratio);
                e.Handled = true;
            }
        }
        private void canvasPlayArea_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends only a mouse pan; the move arrows are hidden whenever the ring is not shown.
            if (!rotationRingActivated)
            {
                if ((operatingPlayAreaInfo != null) && (operatingPlayAreaInfo is MouseOperatingPlayAreaInfo))
                {
                    ReleaseMouseOperatingPlayAreaInfo();
                }
                gridPlayAreaMoveArrow.Visibility = System.Windows.Visibility.Hidden;
                e.Handled = true;
            }
        }
        // パズルの下地領域[canvasBase]を押した場合のイベント
        private void canvasBase_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any mouse release that reaches here closes the ring, and the event is marked
            // handled.
            if (rotationRingActivated) HideRotationRing();
            e.Handled = true;
        }

        // パズルの下地領域[canvasBase]でマウスホイールを動かした場合のイベント
        private void canvasBase_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // With the ring shown, the wheel only dismisses it. Otherwise each event moves the
            // zoom meter one step in the direction of Delta's sign, whatever its size, clamps it
            // to 0 to 20 and converts it back to a scale around the view centre. Example: scaleMin
            // 0.5, scaleMax 2.5 and scale 1.0 give meter 10; one step up gives 11 and scale 0.005
            // * 121 + 0.5 = 1.105.
            if (operationCaptureEnabled && (operatingPuzzlePieceList.Count == 0) && (operatingPlayAreaInfo == null))
            {
                if (rotationRingActivated) HideRotationRing();
                else if (e.Delta > 0)
                {
                    // 拡大
                    double scaleMin, scaleMax;
                    CalcZoomRatio(out scaleMin, out scaleMax);        // 最小、最大倍率の計算

                    Matrix matrix = ((MatrixTransform)canvasPlayArea.RenderTransform).Matrix;
                    double scale = matrix.M11;
                    // 比率を二次曲線上の値に標準化した値を求める。
                    double newZoomMeter = Math.Sqrt((scale - scaleMin) / ((scaleMax - scaleMin) / 400.0)) + 1;
                    if (newZoomMeter > ZoomMeterCount) newZoomMeter = ZoomMeterCount;

                    // 新しい比率を、二次曲線上の値に戻した値に置き換える
                    double newScale = (((scaleMax - scaleMin) / 400.0) * newZoomMeter * newZoomMeter) + scaleMin;

                    double originX = ((canvasBase.Width / 2) - matrix.OffsetX) / scale * newScale;
                    double originY = ((canvasBase.Height / 2) - matrix.OffsetY) / scale * newScale;
                    AjustPositionAfterScaling(newScale, new Point(originX, originY));
                }
                else if (e.Delta < 0)
                {
                    // 縮小
                    double scaleMin, scaleMax;
                    CalcZoomRatio(out scaleMin, out scaleMax);        // 最小、最大倍率の計算

                    Matrix matrix = ((MatrixTransform)canvasPlayArea.RenderTransform).Matrix;
                    double scale = matrix.M11;
                    // 比率を二次曲線上の値に標準化した値を求める。
                    double newZoomMeter = Math.Sqrt((scale - scaleMin) / ((scaleMax - scaleMin) / 400.0)) - 1;
                    // A step below zero is held at 0, which maps to scaleMin.
                    if (newZoomMeter < 0) newZoomMeter = 0;

                    // 新しい比率を、二次曲線上の値に戻した値に置き換える
                    double newScale = (((scaleMax - scaleMin) / 400.0) * newZoomMeter * newZoomMeter) + scaleMin;

                    double originX = ((canvasBase.Width / 2) - matrix.OffsetX) / scale * newScale;
                    double originY = ((canvasBase.Height / 2) - matrix.OffsetY) / scale * newScale;
                    AjustPositionAfterScaling(newScale, new Point(originX, originY));
                }
                e.Handled = true;
            }
        }

        // ピースのタッチ領域に触れた場合のイベント処理
        private void PuzzlePiece_TouchDown(object sender, TouchEventArgs e)
        {
            // Starts a touch drag unless input is off, the view is being panned or the ring is
            // shown. A mouse record for the piece is replaced by a touch record holding the
            // current position and the touch point in play-area coordinates.
            if (operationCaptureEnabled && (operatingPlayAreaInfo == null) && (!rotationRingActivated))
            {
                PuzzlePiece puzzlePiece = (PuzzlePiece)sender;
                // 動かしているピースにタッチした場合は無視する
                if ((!operatingPuzzlePieceList.ContainsKey(puzzlePiece)) || (operatingPuzzlePieceList[puzzlePiece] is MouseOperatingPuzzlePieceInfo))
                {
                    SetZIndexToTopMost(puzzlePiece);
                    operatingPuzzlePieceList[puzzlePiece] = new TouchOperatingPuzzlePieceInfo(new Point((double)puzzlePiece.GetValue(Canvas.LeftProperty), (double)puzzlePiece.GetValue(Canvas.TopProperty)), e.GetTouchPoint(canvasPlayArea).Position);

                    // 最終タッチ時間がしきい値以内だった場合は回転リング表示の処理を組み込む。
                    int tickCount = System.Environment.TickCount;
                    // map remembers, per touch device, the last piece it touched and when. On a
                    // rotatable puzzle, a second touch on the same piece by the same device less
                    // than 500 ms later opens the rotation ring and forgets the entry, so a third
                    // tap starts a new pair. Otherwise the entry is created or updated with this
                    // piece and time.
                    TouchTarget tt = map.ContainsKey(e.TouchDevice) ? map[e.TouchDevice] : null;

                    if (currentPuzzleProperty.rotatable && (tt != null) && (tt.puzzlePiece == puzzlePiece) && ((tickCount - tt.tickcount) < 500))
                    {
                        ShowRotationRing(puzzlePiece);
                        map.Remove(e.TouchDevice);
                        e.Handled = true;
                    }
                    else
                    {
                        if (tt == null)
                        {
                            tt = new TouchTarget();
                            map[e.TouchDevice] = tt;
                        }
                        tt.puzzlePiece = puzzlePiece;
                        tt.tickcount = tickCount;
                    }
                    // 見た目の選択状態に移行する
                    VisualStateManager.GoToState(puzzlePiece, "Selected", true);
                }
            }
        }

        private void PuzzlePiece_TouchUp(object sender, TouchEventArgs e)
        {
            // Only a touch record is removed; a mouse drag of the same piece keeps running.
            PuzzlePiece puzzlePiece = (PuzzlePiece)sender;
            if (operatingPuzzlePieceList.ContainsKey(puzzlePiece) && (operatingPuzzlePieceList[puzzlePiece] is TouchOperatingPuzzlePieceInfo))
            {
                operatingPuzzlePieceList.Remove(puzzlePiece);
            }
            // 見た目の未選択状態に移行する
            VisualStateManager.GoToState(puzzlePiece, "UnSolved", true);
        }

        // ピースのManipulation操作を処理する。
        private void PuzzlePiece_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Piece manipulation deltas are reported relative to canvasPlayArea.
            e.ManipulationContainer = canvasPlayArea;
        }

        private void PuzzlePiece_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Acts only on a piece with a touch record. Each step's translation is divided by the
            // current scale and added to the record's running total; at scale 0.5 a 10-pixel step
            // adds 20. The gesture's rotation is added to the current angle on a rotatable puzzle,
            // and 0 is passed otherwise. A solve removes the record.
            if (operationCaptureEnabled)
            {
                PuzzlePiece puzzlePiece = (PuzzlePiece)sender;

                if (operatingPuzzlePieceList.ContainsKey(puzzlePiece) && (operatingPuzzlePieceList[puzzlePiece] is TouchOperatingPuzzlePieceInfo))
                {
                    TouchOperatingPuzzlePieceInfo operateInfo = (TouchOperatingPuzzlePieceInfo)operatingPuzzlePieceList[puzzlePiece];

                    ManipulationDelta delta = e.DeltaManipulation;
                    // 領域が縮小されているとピースの移動量も変わるため、それを補正する
                    double ratio = ((MatrixTransform)canvasPlayArea.RenderTransform).Matrix.M11;
                    // The translation is accumulated and applied to the position at touch-down,
                    // not to the current position.
                    operateInfo.AddTranslation(delta.Translation.X / ratio, delta.Translation.Y / ratio);
                    double angle = currentPuzzleProperty.rotatable ? puzzlePiece.RotationAngle + delta.Rotation : 0.0;
                    if (MovePuzzlePiece(puzzlePiece, operateInfo.InitialPuzzlePiecePosition, operateInfo.TranslationVector.X, operateInfo.TranslationVector.Y, angle))
                    {
                        operatingPuzzlePieceList.Remove(puzzlePiece);
                    }
                }
            }
            e.Handled = true;
        }

        // パズルの下地領域[canvasPlayArea]で表示領域を移動する
        private void canvasPlayArea_TouchDown(object sender, TouchEventArgs e)
        {
            // Starts a touch pan under the same conditions as a mouse pan, recording the current
            // offset and the touch point in canvasBase coordinates.
            if (operationCaptureEnabled && (operatingPuzzlePieceList.Count == 0) && (operatingPlayAreaInfo == null) && (!rotationRingActivated))
            {
                if ((operatingPlayAreaInfo != null) && (operatingPlayAreaInfo is MouseOperatingPlayAreaInfo))
                {
                    ReleaseMouseOperatingPlayAreaInfo();
                }
                operatingPlayAreaInfo = new TouchOperatingPlayAreaInfo(new Point(((MatrixTransform)canvasPlayArea.RenderTransform).Matrix.OffsetX, ((MatrixTransform)canvasPlayArea.RenderTransform).Matrix.OffsetY), e.GetTouchPoint(canvasBase).Position);

                gridPlayAreaMoveArrow.Visibility = System.Windows.Visibility.Visible;
            }

        }
        private void canvasPlayArea_TouchUp(object sender, TouchEventArgs e)
        {
            // Only a touch pan ends here; a mouse pan continues until its MouseUp.
            if ((operatingPlayAreaInfo != null) && (operatingPlayAreaInfo is TouchOperatingPlayAreaInfo))
            {
                operatingPlayAreaInfo = null;
            }
            gridPlayAreaMoveArrow.Visibility = System.Windows.Visibility.Hidden;
        }

        // Manipulationによるパズルの下地領域[canvasPlayArea]の操作を処理する。
        private void canvasPlayArea_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Pan and pinch deltas are measured relative to canvasBase rather than to the
            // transformed play area, so they are plain view pixels.
            e.ManipulationContainer = canvasBase;
        }
        private void canvasPlayArea_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Adds this step's translation to the running total and clamps the offset as
            // canvasPlayArea_MouseMove does, so the play area still covers the view centre.
            if (operationCaptureEnabled && (operatingPlayAreaInfo != null) && (operatingPlayAreaInfo is TouchOperatingPlayAreaInfo))
            {
                TouchOperatingPlayAreaInfo operateInfo = (TouchOperatingPlayAreaInfo)operatingPlayAreaInfo;

                ManipulationDelta delta = e.DeltaManipulation;
                Matrix matrix = ((MatrixTransform)canvasPlayArea.RenderTransform).Matrix;
                double ratio = matrix.M11;
                double playAreaWidth = canvasPlayArea.Width * ratio;
                double playAreaHeight = canvasPlayArea.Height * ratio;
                operateInfo.AddTranslation(delta.Translation.X, delta.Translation.Y);
                double x = operateInfo.InitialPlayAreaOffset.X + operateInfo.TranslationVector.X;
                if (playAreaWidth + x < canvasBase.Width / 2) x = canvasBase.Width / 2 - playAreaWidth;
                else if (x > canvasBase.Width / 2) x = canvasBase.Width / 2;
                double y = operateInfo.InitialPlayAreaOffset.Y + operateInfo.TranslationVector.Y;
                if (playAreaHeight + y < canvasBase.Height / 2) y = canvasBase.Height / 2 - playAreaHeight;
                else if (y > canvasBase.Height / 2) y = canvasBase.Height / 2;

                // ズーム成分の処理
                if (delta.Scale.X != 1.0)
                {
                    // A pinch shifts the zoom meter by the step's expansion divided by 20, clamped
                    // to 0 to 20, and the meter is then converted back to a scale.
                    double scaleMin, scaleMax;
                    CalcZoomRatio(out scaleMin, out scaleMax);        // 最小、最大倍率の計算

                    double scale = ratio;
                    // 比率を二次曲線上の値に標準化した値を求める。
                    double newZoomMeter = Math.Sqrt((scale - scaleMin) / ((scaleMax - scaleMin) / 400.0)) + delta.Expansion.X / ZoomMeterCount;
                    if (newZoomMeter > ZoomMeterCount) newZoomMeter = ZoomMeterCount;
                    else if (newZoomMeter < 0) newZoomMeter = 0;

                    // 新しい比率を、二次曲線上の値に戻した値に置き換える
                    ratio = ((scaleMax - scaleMin) / 400.0 * newZoomMeter * newZoomMeter) + scaleMin;

                    // 操作の中心位置が変わらないように表示位置を補正する
                    double x0 = (e.ManipulationOrigin.X - x) / scale * ratio;
                    double y0 = (e.ManipulationOrigin.Y - y) / scale * ratio;
                    // The play-area point under the gesture origin is rescaled and put back under
                    // the origin. Example: origin 400, x -200, scale 1 and new ratio 1.5 give x0 =
                    // 600 * 1.5 = 900 and x = -500, and -500 + 600 * 1.5 = 400 keeps that point
                    // under the fingers.
                    x = e.ManipulationOrigin.X - x0;
                    y = e.ManipulationOrigin.Y - y0;
                    // The record is rebased on the new offset and origin and its running
                    // translation cleared, because later steps must build on the zoomed position
                    // rather than on the old start.
                    operateInfo.InitialPlayAreaOffset = new Point(x, y);
                    operateInfo.InitialOperationPosition = e.ManipulationOrigin;
                    operateInfo.ClearTranslation();
                }
                SetPlayAreaAppearance(x, y, ratio);
            }

            e.Handled = true;
        }

        // 角度リングを使用するモードで、盤面をクリックされた場合、完成せずにリングを隠す
        private void canvasBase_TouchDown(object sender, TouchEventArgs e)
        {
            // A touch the ring has captured through rotationRing_TouchDown keeps it open; any
            // other touch that reaches here closes it without changing the piece.
            if ((rotationRingActivated) && (e.TouchDevice.Captured != rotationRing)) HideRotationRing();
        }

        //----------------------------------------------
        // 初期配置にまだ失敗した場合のエラー表示
        //----------------------------------------------
        private void ShowInitialError(string msg)
        {
            // Shows the error panel over a transparent information grid and starts a storyboard
            // from the window resources; buttonErrorContinue_Click later returns to the
            // configuration screen.
            textBlockError.Text = msg;
            gridInformation.Opacity = 0.0;
            gridInformation.Visibility = System.Windows.Visibility.Visible;
            canvasError.Visibility = System.Windows.Visibility.Visible;

            Storyboard sb = (Storyboard)FindResource("storyboardShowInitialError");
            sb.Begin();

            System.Media.SystemSounds.Exclamation.Play();
        }
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            // Hides the configuration panel once the storyboard that uses this handler ends.
            puzzleConfiguration.Visibility = System.Windows.Visibility.Hidden;
        }

        private void buttonErrorContinue_Click(object sender, RoutedEventArgs e)
        {
            ShowStartDialog();
        }

        //----------------------------------------------
        // パズル作成
        //----------------------------------------------
        // 設定画面で新規パズルが選択された場合
        private void puzzleConfiguration_NewPuzzleSelected(string imagePath, double pieceSize, bool rotatable)
        {
            // Any exception while building the board, such as the one for a too-elongated image,
            // becomes an on-screen error and the game does not start.
            try
            {
                CreatePuzzle(imagePath, pieceSize, rotatable);
            }
            catch (Exception ex)
            {
                ShowInitialError(ex.Message);
                return;
            }
            PuzzleStart();
        }
        // 設定画面で保存データが選択された場合
        private void puzzleConfiguration_ExportedPuzzleSelected(string exportDataPath)
        {
            // A null result means the saved data could not be read; a size mismatch or other
            // failure while rebuilding is shown the same way.
            ExportedGameData exportedGameData = ExportedGameDataAccess.Load(exportDataPath);
            if (exportedGameData == null)
            {
                ShowInitialError("保存データの読み込みに失敗しました。");
                return;
            }

            try
            {
                RestorePuzzle(exportedGameData);
            }
            catch (Exception ex)
            {
                ShowInitialError(ex.Message);
                return;
            }
            PuzzleStart();
        }

        private void PuzzleStart()
        {
            // ピースの回転に使う、リングを作成
            rotationRing = CreateRotationRing(currentPuzzleProperty);
            // Common start for new and restored boards. The ring is added after the board is
            // built, at z-index pieces + 1, above every unsolved piece. The view is reset to fit
            // and the counters are shown, and input stays off while the countdown storyboard runs
            // until storyboardSufflePiece_Completed turns it back on.
            rotationRing.SetValue(Panel.ZIndexProperty, (currentPuzzleProperty.horizontalPieceCount * currentPuzzleProperty.verticalPieceCount) + 1);
            canvasPlayArea.Children.Add(rotationRing);

            // A zero size makes the next canvasBase resize centre on the play area rather than on
            // the previous board's view.
            prevCanvasBaseSize.Width = 0;
            prevCanvasBaseSize.Height = 0;
            InitializePlayArea();

            DisplayPieceCount();
            DisplaySpendTime();
            EnableUserOperation(false);
            borderPlayStatus.Visibility = System.Windows.Visibility.Visible;
            borderFinishedMessage.Visibility = System.Windows.Visibility.Hidden;
            canvasBase.Opacity = 0.0;
            canvasBase.Visibility = System.Windows.Visibility.Visible;
            gridInformation.Opacity = 0.0;
            gridInformation.Visibility = System.Windows.Visibility.Visible;
            canvasStartCountdown.Visibility = System.Windows.Visibility.Visible;
            Storyboard sb = (Storyboard)FindResource("storyboardStartCountdown");
            sb.Begin();
        }

        // カウントダウンが終わったらシャッフルを開始する
        private void storyboardStartCountdown_Completed(object sender, EventArgs e)
        {
            // Builds one storyboard with an animation for each unsolved piece; pieces at z-index 0
            // are skipped and stay on their solved spots. New pieces, with a null Tag, get random
            // targets. Restored pieces return to their saved position and angle, with the angle
            // forced to 0 when the puzzle is not rotatable.
            puzzleConfiguration.Visibility = System.Windows.Visibility.Hidden;
            gridInformation.Visibility = System.Windows.Visibility.Hidden;
            canvasStartCountdown.Visibility = System.Windows.Visibility.Hidden;

            Random random = new Random(System.Environment.TickCount);
            storyboardSufflePiece = new Storyboard();
            storyboardSufflePiece.Completed += new EventHandler(storyboardSufflePiece_Completed);
            foreach (PuzzlePiece puzzlePiece in currentPuzzleProperty.pieceList)
            {
                if ((int)puzzlePiece.GetValue(Panel.ZIndexProperty) == 0) continue;

                double x, y;
                double rotationAngle;
                if (puzzlePiece.Tag == null)
                {
                    // x is spread over the whole width. If it lands in the middle band, from 300
                    // to width - 300, y is drawn from the top or bottom 300-unit strip; otherwise
                    // y may be anywhere, so targets fall in the margin around the picture.
                    // Example: width 1600, height 1350, x 800 and a draw of 450 give y = 1350 -
                    // 600 + 450 = 1200, and subtracting pieceSize 100 gives (700, 1100).
                    x = random.NextDouble() * canvasPlayArea.Width;
                    if ((x >= PlayAreaEdgePadding) && (x <= canvasPlayArea.Width - PlayAreaEdgePadding))
                    {
                        y = random.NextDouble() * PlayAreaEdgePadding * 2;
                        if (y > PlayAreaEdgePadding) y = canvasPlayArea.ActualHeight - PlayAreaEdgePadding * 2 + y;
                    }
                    else
                    {
                        y = random.NextDouble() * canvasPlayArea.Height;
                    }
                    x -= currentPuzzleProperty.pieceSize;
                    y -= currentPuzzleProperty.pieceSize;
                    // random.Next(0, 360) gives a whole angle from 0 to 359.
                    rotationAngle = currentPuzzleProperty.rotatable ? random.Next(0, 360) : 0.0;
                }
                else
                {
                    ExportedPiece exportedPiece = (ExportedPiece)puzzlePiece.Tag;
                    x = exportedPiece.px;
                    y = exportedPiece.py;
                    rotationAngle = currentPuzzleProperty.rotatable ? exportedPiece.r : 0.0;
                }
                storyboardSufflePiece.Children.Add(puzzlePiece.CreateSuffleAnimation(x, y, rotationAngle, currentPuzzleProperty.horizontalPieceCount, currentPuzzleProperty.verticalPieceCount));
            }
            storyboardSufflePiece.Begin();
        }

        // シャッフル完了後にタイマーを起動し操作を可能とする
        private void storyboardSufflePiece_Completed(object sender, EventArgs e)
        {
            // Each piece's animated left, top and angle are read and written back as local values
            // before the storyboard is removed. Removing animations makes a property fall back to
            // its local value, so without this copy every piece would jump back to its solved
            // position. Solved pieces only get their visual state.
            foreach (PuzzlePiece puzzlePiece in currentPuzzleProperty.pieceList)
            {
                double left = (double)puzzlePiece.GetValue(Canvas.LeftProperty);
                double top = (double)puzzlePiece.GetValue(Canvas.TopProperty);
                double angle = puzzlePiece.RotationAngle;
                if ((int)puzzlePiece.GetValue(Panel.ZIndexProperty) != 0)
                {
                    puzzlePiece.SetValue(Canvas.LeftProperty, left);
                    puzzlePiece.SetValue(Canvas.TopProperty, top);
                    puzzlePiece.RotationAngle = angle;
                    VisualStateManager.GoToState(puzzlePiece, "UnSolved", true);
                }
                else
                {
                    VisualStateManager.GoToState(puzzlePiece, "Solved", true);
                }
            }
            storyboardSufflePiece.Remove();
            // The clock starts and input is enabled only now; music starts only when a file is
            // configured, at the configured volume.
            timer.Start();
            EnableUserOperation(true);
            if (puzzleConfiguration.BGMFile != null) // BGM再生
            {
                bgmFilename(puzzleConfiguration.BGMFile);
                bgmVolume(puzzleConfiguration.BGMVolume);
                bgmPlay();
                bgmPlaying = true;
            }
        }

        // ゲーム中断イベントを受けて、継続かキャンセルの問い合わせを表示する。
        private void buttonTerminate_Click(object sender, RoutedEventArgs e)
        {
            // Accepted only when nothing is being dragged. It stops the clock, disables input,
            // clears any earlier save error and shows the dialog with all three choices enabled.
            if (operationCaptureEnabled && (operatingPuzzlePieceList.Count == 0) && (operatingPlayAreaInfo == null))
            {
                timer.Stop();
                EnableUserOperation(false);
                textBlockTerminateError.Text = "";
                gridInformation.Opacity = 0.0;
                gridInformation.Visibility = System.Windows.Visibility.Visible;
                canvasTerminate.Visibility = System.Windows.Visibility.Visible;
                buttonTerminateNoSave.IsEnabled = true;
                buttonTerminateWithSave.IsEnabled = true;
                buttonTerminateCancel.IsEnabled = true;
                Storyboard sb = (Storyboard)FindResource("storyboardShowInformation");
                sb.Begin();
            }
        }
        // 継続問い合わせウィンドウにより何かしらの操作をされて更新
        private void buttonTerminateContinue_Click(object sender, RoutedEventArgs e)
        {
            // All three buttons share this handler and are disabled first, so a second click
            // cannot act during the fade or the save. Quitting without saving, or a save that
            // succeeds, stops the music and returns to the configuration screen. Cancel fades the
            // dialog out, and a failed save shows an error and keeps the dialog open.
            buttonTerminateNoSave.IsEnabled = false;
            buttonTerminateWithSave.IsEnabled = false;
            buttonTerminateCancel.IsEnabled = false;
            bool cancel;
            if (sender == buttonTerminateNoSave)
            {
                cancel = false;
            }
            else if (sender == buttonTerminateWithSave)
            {
                if (ExportGameData())
                {
                    cancel = false;
                }
                else
                {
                    textBlockTerminateError.Text = "ここまでの経過をを保存できませんでした。";
                    System.Media.SystemSounds.Exclamation.Play();
                    return;
                }
            }
            else
            {
                cancel = true;
            }

            if (cancel)
            {
                Storyboard sb = (Storyboard)FindResource("storyboardHideTerminate");
                sb.Begin();
            }
            else
            {
                bgmStop();
                bgmPlaying = false;
                ShowStartDialog();
            }
        }
        private void storyboardHideTerminate_Completed(object sender, EventArgs e)
        {
            // Only after the fade does the game resume counting time and taking input.
            gridInformation.Visibility = Visibility.Hidden;
            canvasTerminate.Visibility = Visibility.Hidden;
            timer.Start();
            EnableUserOperation(true);
        }

        // ゲームが完了したらメッセージ表示
        private void PuzzleCompleted()
        {
            // Stops the clock and swaps the status panel for the finished message showing the
            // total time, built the same way as DisplaySpendTime; 125 seconds gives 2分5秒.
            timer.Stop();

            string spendTime = null;
            if (currentPuzzleProperty.spendSeconds / (60 * 60) > 0) spendTime += (currentPuzzleProperty.spendSeconds / (60 * 60)).ToString() + "時間";
            if (currentPuzzleProperty.spendSeconds / 60 > 0) spendTime += ((currentPuzzleProperty.spendSeconds / 60) % 60).ToString() + "分";
            spendTime += (currentPuzzleProperty.spendSeconds % 60).ToString() + "秒";
            textBlockFinishedTime.Text = "完成までにかかった時間は、" + spendTime + "でした。";

            borderPlayStatus.Visibility = Visibility.Hidden;
            borderFinishedMessage.Visibility = Visibility.Visible;
        }

        // 完成メッセージウィンドウが操作されて更新
        private void buttonCompletedContinue_Click(object sender, RoutedEventArgs e)
        {
            // Ends the game's music and returns to the configuration screen.
            bgmStop();
            bgmPlaying = false;
            ShowStartDialog();
        }

        private void ShowStartDialog()
        {
            // Resets the configuration panel and fades it in from opacity 0;
            // StoryboardShowConfiguration_Completed then hides the game canvas and every overlay.
            puzzleConfiguration.Initialize();
            puzzleConfiguration.Opacity = 0.0;
            puzzleConfiguration.Visibility = Visibility.Visible;

            Storyboard sb = (Storyboard)FindResource("storyboardShowConfiguration");
            sb.Begin();
        }
        private void StoryboardShowConfiguration_Completed(object sender, EventArgs e)
        {
            // Because these are hidden only after the fade, the previous board stays visible
            // behind the panel until the panel is fully shown.
            canvasBase.Visibility = System.Windows.Visibility.Hidden;
            gridInformation.Visibility = System.Windows.Visibility.Hidden;
            canvasTerminate.Visibility = System.Windows.Visibility.Hidden;
            canvasError.Visibility = System.Windows.Visibility.Hidden;
        }
        // 終了ボタンクリック時の処理
        void puzzleConfiguration_FinishButtonClicked()
        {
            // Closing runs Window_Closing, which saves the window bounds and the configuration.
            Close();
        }

        // ダイアログが[プレビュー] または [プレビュー停止] に推移したら呼ばれるイベントハンドラ
        private void puzzleConfiguration_BGMPreviewControl(int command, String filename, int volume)
        {
            // Command 0 stops the music, 1 loads the file, sets the volume and plays, and 2
            // changes only the volume; other values do nothing. bgmPlaying follows commands 0 and
            // 1, so minimizing also pauses a running preview.
            switch (command)
            {
                case 0: // stop
                    bgmStop();
                    bgmPlaying = false;
                    break;
                case 1: // start
                    bgmFilename(filename);
                    bgmVolume(volume);
                    bgmPlay();
                    bgmPlaying = true;
                    break;
                case 2:
                    bgmVolume(volume);
                    break;
            }
        }

        // BGM初期化処理
        private void bgmInitialize()
        {
            // With autoStart off, assigning URL does not start playback by itself, and loop mode
            // repeats the track until it is stopped.
            mediaPlayer.settings.autoStart = false;
            mediaPlayer.settings.setMode("loop", true);
        }
        // BGMの再生対象となるファイルを指定
        private void bgmFilename(String filename)
        {
            // Setting URL replaces the current media; bgmPlay must still be called to start it.
            mediaPlayer.URL = filename;
        }
        // BGMの音量設定
        private void bgmVolume(int volume)
        {
            // Windows Media Player volume runs from 0 to 100, the range the constructor enforces
            // on the saved value.
            mediaPlayer.settings.volume = volume;
        }
        // BGMの再生
        private void bgmPlay()
        {
            // controls["play"] asks whether the play command is available right now, and play is
            // called only then; stop and pause below follow the same pattern.
            if (mediaPlayer.controls["play"]) mediaPlayer.controls.play();
        }
        // BGMの停止
        private void bgmStop()
        {
            if (mediaPlayer.controls["stop"]) mediaPlayer.controls.stop();
        }
        // BGMの一時停止
        private void bgmPause()
        {
            if (mediaPlayer.controls["pause"]) mediaPlayer.controls.pause();
        }
    }
}
