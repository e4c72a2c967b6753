/*
 * Scans one folder (top level only) for image files by lowercased extension and reports their bare
 * names through ImageCollected in batches of up to six. ThreadMain raises a batch as soon as six
 * names have gathered and a final one for the remainder. Any exception ends the scan silently,
 * dropping names not yet reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace JigsawPuzzle
{
    class CollectImageThread
    {
        private string targetFolder;

        private string[] availableExtensions = new string[]{
                                                ".bmp",
                                                ".jpg",
                                                ".png",
                                                ".tif",
                                                ".gif",
                                                ".jpz"
        };
        /// <summary>
        /// Batch size for each ImageCollected event.
        /// </summary>
        private const int filenameCount = 6;

        public CollectImageThread(string folder)
        { 
            targetFolder = folder;
        }

        public delegate void ImageCollectedHandler(string[] filenames);
        public event ImageCollectedHandler ImageCollected;

        public void ThreadMain()
        {
            List<string> filenameList = new List<string>();
            try
            {
                DirectoryInfo d = new DirectoryInfo(targetFolder);
                foreach (FileInfo f in d.GetFiles())
                {
                    string extension = f.Extension.ToLower();
                    // The comparison is exact after lowercasing, so ".JPG" matches but ".jpeg" and
                    // ".tiff" do not.
                    if (availableExtensions.Contains(extension))
                    {
                        filenameList.Add(f.Name);
                        if (filenameList.Count == filenameCount)
                        {
                            if (ImageCollected != null)
                            {
                                ImageCollected(filenameList.ToArray());
                            }
                            filenameList.Clear();
                        }
                    }
                }
                // Leftover names: 14 matches give events of 6, 6 and 2, and no matches give no
                // event.
                if (filenameList.Count > 0)
                {
                    if (ImageCollected != null)
                    {
                        ImageCollected(filenameList.ToArray());
                    }
                }
            }
            catch (Exception)
            { 
            }
        }
    }
}
