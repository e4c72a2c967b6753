/*
 * Scans one folder (top level only) for files whose lowercased extension is .wav, .mp3 or .mid and
 * reports their bare names through bgmCollected. ThreadMain raises the event each time 20 names
 * have gathered, then once more for any remainder. Any exception, such as a missing folder, ends
 * the scan silently: batches already raised stand and names not yet reported are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace JigsawPuzzle
{
    class CollectBGMThread
    {
        private string targetFolder;

        private string[] availableExtensions = new string[]{
                                                ".wav",
                                                ".mp3",
                                                ".mid"
        };
        /// <summary>
        /// Batch size: the event fires whenever this many names have accumulated.
        /// </summary>
        private const int filenameCount = 20;

        public CollectBGMThread(string folder)
        { 
            targetFolder = folder;
        }

        public delegate void BGMCollectedHandler(string[] filenames);
        public event BGMCollectedHandler bgmCollected;

        public void ThreadMain()
        {
            List<string> filenameList = new List<string>();
            try
            {
                DirectoryInfo d = new DirectoryInfo(targetFolder);
                foreach (FileInfo f in d.GetFiles())
                {
                    string extension = f.Extension.ToLower();
                    if (availableExtensions.Contains(extension))
                    {
                        // Only the name without its directory is passed on, so handlers must
                        // combine it with the folder themselves.
                        filenameList.Add(f.Name);
                        if (filenameList.Count == filenameCount)
                        {
                            if (bgmCollected != null)
                            {
                                bgmCollected(filenameList.ToArray());
                            }
                            // ToArray handed the handler its own array, so clearing the list
                            // afterwards does not change what the handler received.
                            filenameList.Clear();
                        }
                    }
                }
                // Final partial batch: 45 matching files give events of 20, 20 and 5 names, and a
                // folder with no matches raises no event at all.
                if (filenameList.Count > 0)
                {
                    if (bgmCollected != null)
                    {
                        bgmCollected(filenameList.ToArray());
                    }
                }
            }
            catch (Exception)
            { 
            }
        }
    }
}
