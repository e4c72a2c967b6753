/*
 * Checks two helpers. Window and configuration settings saved by SavedGameStatusAccess must load
 * back unchanged. Utility.CreateBezierParam must return the expected number of edge curves, each
 * ending one piece size along its axis.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Xunit;

namespace JigsawPuzzle.Tests
{
    public class SettingsAndShapeTests
    {
        [Fact]
        public void SettingsKeptAtExitLoadBackTheSame()
        {
            string folder = Path.Combine(Path.GetTempPath(), "jigsaw-" + Guid.NewGuid().ToString("N"));
            try
            {
                // Load returns null while the folder does not exist yet.
                Assert.Null(SavedGameStatusAccess.Load(folder));

                Assert.True(SavedGameStatusAccess.Save(new SavedGameStatus
                {
                    window_left = 12.5,
                    window_top = 40,
                    window_width = 1280,
                    window_height = 720,
                    window_state = 1,
                    config_imagefolder = "C:\\Users\\me\\Pictures",
                    config_bgmFolder = "C:\\Users\\me\\Music",
                    config_bgmFile = "C:\\Users\\me\\Music\\song.mp3",
                    config_bgmVolume = 35
                }, folder));
                // The single file written must not hold the folder paths as readable text.
                Assert.DoesNotContain("Pictures", File.ReadAllText(Assert.Single(Directory.GetFiles(folder))));

                SavedGameStatus loaded = SavedGameStatusAccess.Load(folder);
                Assert.Equal(12.5, loaded.window_left);
                Assert.Equal(40, loaded.window_top);
                Assert.Equal(1280, loaded.window_width);
                Assert.Equal(720, loaded.window_height);
                Assert.Equal(1, loaded.window_state);
                Assert.Equal("C:\\Users\\me\\Pictures", loaded.config_imagefolder);
                Assert.Equal("C:\\Users\\me\\Music", loaded.config_bgmFolder);
                Assert.Equal("C:\\Users\\me\\Music\\song.mp3", loaded.config_bgmFile);
                Assert.Equal(35, loaded.config_bgmVolume);
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void PieceCurvesEndOnTheCellCorner()
        {
            List<BezierParam> horizontal, vertical;
            Utility.CreateBezierParam(5, 3, 80, out horizontal, out vertical);

            // For 5 by 3 pieces of size 80, each direction gets 5+3-2 = 6 curves.
            Assert.Equal(5 + 3 - 2, horizontal.Count);
            Assert.Equal(5 + 3 - 2, vertical.Count);
            foreach (BezierParam curve in horizontal)
            {
                Assert.Equal(6, curve.paramList.Count);
                // Each horizontal curve has six points and ends 80 along x, one piece width from
                // its start; vertical curves end 80 along y.
                Assert.Equal(new Point(80, 0), curve.paramList[5]);
            }
            foreach (BezierParam curve in vertical)
            {
                Assert.Equal(6, curve.paramList.Count);
                Assert.Equal(new Point(0, 80), curve.paramList[5]);
            }
        }
    }
}
