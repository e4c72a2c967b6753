/*
 * Tests that a game written by ExportedGameDataAccess.Save loads back field for field, that
 * unreadable files load as null, and that the saved-game collector summarises each loadable save.
 * The temp folder is not created up front; Save must create it, so Dispose deletes the folder only
 * if it exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace JigsawPuzzle.Tests
{
    public class SaveTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "jigsaw-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        // Built as MainWindow.ExportGameData builds it, from the curves the game cuts with.
        private static ExportedGameData Game(string imagePath, params int[] zs)
        {
            List<BezierParam> horizontal, vertical;
            // Real curves for a 3 by 2 grid with size 50, so the round trip covers the shape data
            // the game cuts with.
            Utility.CreateBezierParam(3, 2, 50, out horizontal, out vertical);
            Func<List<BezierParam>, ExportedBezierParamList> export = list => new ExportedBezierParamList
            {
                bezierParams = list.Select(b => new ExportedBezierParam(b.paramList[0], b.paramList[1], b.paramList[2], b.paramList[3], b.paramList[4], b.paramList[5])).ToList()
            };
            // The zs list gives one z per piece, and its length sets the piece count. Piece i sits
            // in column i%3 and row i/3, and its values scale with i; for example, i=4 gives
            // column 1, row 1, px 42, py 81, r 60.
            return new ExportedGameData
            {
                exported_date = "20261214093015",
                horizontal_piece_count = 3,
                vertical_piece_count = 2,
                piece_size = 50,
                spend_seconds = 3725,
                rotatable = false,
                imageInfo = new ExportedImageInfo { path = imagePath, width = 800, height = 600 },
                bezier = new ExportedBezier { horizontal = export(horizontal), vertical = export(vertical) },
                pieceList = new ExportedPieceList { pieces = zs.Select((z, i) => new ExportedPiece(i % 3, i / 3, 10.5 * i, 20.25 * i, 15 * i, z)).ToList() }
            };
        }

        [Fact]
        public void SavedGameLoadsBackTheSame()
        {
            ExportedGameData game = Game("C:\\pictures\\cat.jpg", 0, 3, 1, 0, 2, 4);
            Assert.True(ExportedGameDataAccess.Save(game, folder));

            string file = Assert.Single(Directory.GetFiles(folder));
            Assert.EndsWith(".egd", file);
            // The field name must not appear as readable text in the saved file.
            Assert.DoesNotContain("exported_date", File.ReadAllText(file));

            ExportedGameData loaded = ExportedGameDataAccess.Load(file);
            Assert.Equal(game.exported_date, loaded.exported_date);
            Assert.Equal(3, loaded.horizontal_piece_count);
            Assert.Equal(2, loaded.vertical_piece_count);
            Assert.Equal(50, loaded.piece_size);
            Assert.Equal(3725, loaded.spend_seconds);
            Assert.False(loaded.rotatable);
            Assert.Equal("C:\\pictures\\cat.jpg", loaded.imageInfo.path);
            Assert.Equal(800, loaded.imageInfo.width);
            Assert.Equal(600, loaded.imageInfo.height);
            // Horizontal and vertical curve lists are checked the same way, coordinate by
            // coordinate.
            foreach (var pair in new[] { Tuple.Create(game.bezier.horizontal, loaded.bezier.horizontal), Tuple.Create(game.bezier.vertical, loaded.bezier.vertical) })
            {
                Assert.Equal(pair.Item1.bezierParams.Count, pair.Item2.bezierParams.Count);
                for (int i = 0; i < pair.Item1.bezierParams.Count; i++)
                {
                    ExportedBezierParam a = pair.Item1.bezierParams[i], b = pair.Item2.bezierParams[i];
                    Assert.Equal(new[] { a.p1x, a.p1y, a.p2x, a.p2y, a.p3x, a.p3y, a.p4x, a.p4y, a.p5x, a.p5y, a.p6x, a.p6y },
                                 new[] { b.p1x, b.p1y, b.p2x, b.p2y, b.p3x, b.p3y, b.p4x, b.p4y, b.p5x, b.p5y, b.p6x, b.p6y });
                }
            }
            // Anonymous objects compare by value, so this checks every saved piece field in order.
            Assert.Equal(game.pieceList.pieces.Select(p => new { p.x, p.y, p.px, p.py, p.r, p.z }),
                         loaded.pieceList.pieces.Select(p => new { p.x, p.y, p.px, p.py, p.r, p.z }));
        }

        [Fact]
        public void LoadOfAFileThatIsNoSavedGameGivesNull()
        {
            // Created here because no Save runs in this test.
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "broken.egd");
            // A file with a matching root element but no content still gives null, as does a
            // missing file.
            File.WriteAllText(file, "<ExportedGameData />");
            Assert.Null(ExportedGameDataAccess.Load(file));
            Assert.Null(ExportedGameDataAccess.Load(Path.Combine(folder, "missing.egd")));
        }

        [Fact]
        public void SavedGameListSummarisesEachLoadableSave()
        {
            Assert.True(ExportedGameDataAccess.Save(Game("a.jpg", 0, 3, 1, 0, 2, 0), folder));
            // Keeps the two saves from being made in the same instant.
            Thread.Sleep(20);
            Assert.True(ExportedGameDataAccess.Save(Game("b.png", 1, 2), folder));
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "x");
            // A .txt file and a .egd file holding eight arbitrary bytes must both be skipped.
            File.WriteAllBytes(Path.Combine(folder, "broken.egd"), new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });

            var batches = new List<ExportedGameDataSummary[]>();
            CollectExportedGameDataThread collector = new CollectExportedGameDataThread(folder);
            collector.ExportedGameDataSummaryCollected += summaries => batches.Add(summaries);
            collector.ThreadMain();

            // All summaries arrive in one batch. They are sorted by image path because listing
            // order is not assumed.
            ExportedGameDataSummary[] all = Assert.Single(batches).OrderBy(s => s.imagePath).ToArray();
            Assert.Equal(2, all.Length);
            ExportedGameDataSummary a = all[0];
            Assert.Equal(Path.GetFullPath(folder), Path.GetDirectoryName(a.fileFullname));
            Assert.Equal("a.jpg", ExportedGameDataAccess.Load(a.fileFullname).imageInfo.path);
            Assert.Equal("20261214093015", a.exportedDate);
            Assert.Equal(800, a.imageSize.Width);
            Assert.Equal(600, a.imageSize.Height);
            Assert.Equal(6, a.totalPieceCount);
            // The expected solved counts match the number of pieces whose z is 0: three in the
            // first game and none in the second.
            Assert.Equal(3, a.solvedPieceCount);
            Assert.Equal(3725, a.spendSeconds);
            Assert.False(a.rotatable);
            // a.jpg does not exist, yet the summary is available, so here availability does not
            // depend on the picture. PuzzleConfiguration resets it from the thumbnail.
            Assert.True(a.available);
            Assert.Equal(2, all[1].totalPieceCount);
            Assert.Equal(0, all[1].solvedPieceCount);
        }
    }
}
