/*
 * Reads each .egd file directly in one folder through ExportedGameDataAccess.Load and condenses it
 * into an ExportedGameDataSummary: file path, image path and size, export date, elapsed seconds,
 * rotatable flag, and total and solved piece counts. ThreadMain buffers summaries and raises
 * ExportedGameDataSummaryCollected whenever five have gathered, then once more for the remainder.
 * Load reports failures as null, so one unreadable file is skipped while the scan continues. Any
 * exception that escapes, for example from enumerating a missing folder, ends the scan without
 * notice, and summaries still buffered are never delivered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;

namespace JigsawPuzzle
{
    class CollectExportedGameDataThread
    {
        private string targetFolder;
        /// <summary>
        /// Batch size: each event carries at most this many summaries.
        /// </summary>
        private const int summaryCount = 5;

        public CollectExportedGameDataThread(string folder)
        { 
            targetFolder = folder;
        }

        public delegate void ExportedGameDataCollectedHandler(ExportedGameDataSummary[] summaries);
        public event ExportedGameDataCollectedHandler ExportedGameDataSummaryCollected;

        public void ThreadMain()
        {
            List<ExportedGameDataSummary> exportedGameDataSummaryList = new List<ExportedGameDataSummary>();
            try
            {
                DirectoryInfo d = new DirectoryInfo(targetFolder);
                foreach (FileInfo f in d.GetFiles())
                {
                    // Only the extension decides; a file that fails to load, or lacks its image or
                    // pieces element, is skipped by the null check below.
                    if (f.Extension.ToLower() == ".egd")
                    {
                        // Load catches its own errors and returns null, so a corrupt or
                        // undecryptable file does not stop the loop.
                        ExportedGameData egd = ExportedGameDataAccess.Load(f.FullName);
                        if ((egd != null) && (egd.imageInfo != null) && (egd.pieceList != null) && (egd.pieceList.pieces != null))
                        {
                            ExportedGameDataSummary exportedGameDataSummary = new ExportedGameDataSummary();
                            exportedGameDataSummary.fileFullname = f.FullName;
                            exportedGameDataSummary.imagePath = egd.imageInfo.path;
                            // The WPF Size constructor rejects negative values, so a negative
                            // width or height throws here, and the outer catch then ends the whole
                            // scan.
                            exportedGameDataSummary.imageSize = new Size(egd.imageInfo.width, egd.imageInfo.height);
                            exportedGameDataSummary.exportedDate = egd.exported_date;
                            exportedGameDataSummary.totalPieceCount = egd.pieceList.pieces.Count;
                            exportedGameDataSummary.spendSeconds = egd.spend_seconds;
                            exportedGameDataSummary.rotatable = egd.rotatable;
                            // A piece counts as solved only when its z is 0; a file with 40 pieces
                            // of which 3 have z 0 gives solvedPieceCount 3 and totalPieceCount 40.
                            int solvedPieceCount = 0;
                            foreach (ExportedPiece piece in egd.pieceList.pieces)
                            { 
                                if(piece.z==0){
                                    solvedPieceCount++;
                                }
                            }
                            exportedGameDataSummary.solvedPieceCount = solvedPieceCount;

                            exportedGameDataSummaryList.Add(exportedGameDataSummary);
                            // The array passed to handlers is a copy, so the list can be cleared
                            // and reused for the next batch.
                            if (exportedGameDataSummaryList.Count == summaryCount)
                            {
                                if (ExportedGameDataSummaryCollected != null)
                                {
                                    ExportedGameDataSummaryCollected(exportedGameDataSummaryList.ToArray());
                                }
                                exportedGameDataSummaryList.Clear();
                            }
                        }
                    }
                }
                // Delivers the last partial batch; 12 valid files give events of 5, 5 and 2
                // summaries.
                if (exportedGameDataSummaryList.Count > 0)
                {
                    if (ExportedGameDataSummaryCollected != null)
                    {
                        ExportedGameDataSummaryCollected(exportedGameDataSummaryList.ToArray());
                    }
                }
            }
            catch (Exception)
            { 
            }
        }
    }
}
