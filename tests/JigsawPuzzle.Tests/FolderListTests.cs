/*
 * Tests the picture and music collectors by calling ThreadMain directly, so their events fire
 * synchronously on the test thread. Each test gets a fresh, uniquely named temp folder, created in
 * the constructor and deleted with its contents in Dispose. The tests check which extensions
 * count, matched without regard to case, and the batch size of each collector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace JigsawPuzzle.Tests
{
    public class FolderListTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "jigsaw-" + Guid.NewGuid().ToString("N"));

        public FolderListTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private void Touch(IEnumerable<string> names)
        {
            foreach (string name in names) File.WriteAllText(Path.Combine(folder, name), "");
        }

        [Fact]
        public void PictureListReportsItsExtensionsInBatchesOfSix()
        {
            string[] pictures = { "a.bmp", "b.JPG", "c.png", "d.Tif", "e.gif", "f.jpz", "g.jpg", "h.PNG" };
            Touch(pictures);
            // Decoys with other extensions, plus a bare name "jpg" with no dot, must not be
            // reported.
            Touch(new[] { "music.mp3", "notes.txt", "jpg", "save.egd" });

            var batches = new List<string[]>();
            CollectImageThread collector = new CollectImageThread(folder);
            collector.ImageCollected += filenames => batches.Add(filenames);
            collector.ThreadMain();

            // Eight pictures arrive as one batch of six, then the remaining two.
            Assert.Equal(new[] { 6, 2 }, batches.Select(b => b.Length));
            // Compared after an ordinal sort because file listing order is not assumed; the
            // expected array is already in that order.
            Assert.Equal(pictures, batches.SelectMany(b => b).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void MusicListReportsItsExtensionsInBatchesOfTwenty()
        {
            // Twenty-three names cycling through .wav, .MP3 and .Mid, from track00 to track22.
            string[] music = Enumerable.Range(0, 23).Select(i => "track" + i.ToString("00") + new[] { ".wav", ".MP3", ".Mid" }[i % 3]).ToArray();
            Touch(music);
            Touch(new[] { "cover.jpg", "song.ogg", "list.m3u" });

            var batches = new List<string[]>();
            CollectBGMThread collector = new CollectBGMThread(folder);
            collector.bgmCollected += filenames => batches.Add(filenames);
            collector.ThreadMain();

            // Twenty-three tracks arrive as twenty, then three.
            Assert.Equal(new[] { 20, 3 }, batches.Select(b => b.Length));
            Assert.Equal(music, batches.SelectMany(b => b).OrderBy(n => n, StringComparer.Ordinal));
        }
    }
}
