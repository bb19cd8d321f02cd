/*
 * Keeps an in-memory list of image documents, each identified by the ID its File returns when
 * loaded or created, and forwards per-ID requests such as rendering, saving, histogram settings
 * and statistics to the matching File by a linear search. The load and create paths add a File
 * only when its loader returns an ID other than -1, and dispose it otherwise. The manager also
 * remembers the ID of the latest camera document and clears it when that document is deleted.
 * CombineLRGB builds an RGB document and then blends a luminance document into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

using OllLowLevel;
using Utils;
using static Utils.Utils;

namespace CSEngine
{
    public unsafe partial class FileManager : IDisposable
    {
        /// <summary>
        /// The AppendFile paths skip IDs already present, but the load and create paths add without
        /// that check.
        /// </summary>
        public List<File> Files = null;

        /// <summary>
        /// Holds -1 when there is no camera document; CreateDoc sets it and DeleteFile resets it.
        /// </summary>
        public int LastFileFromCamera = -1;
        public int LastDarkFrameID = -1;

        public FileManager()
        {
            Files = new List<File>();
        }

        /// <summary>
        /// Adds the same File instances, so both managers then share them, and disposing one
        /// through DeleteFile affects the other. When IDs clash, the entry already here wins.
        /// </summary>
        public void AppendFileCollection(FileManager fm)
        {
            foreach(File f in fm.Files)
            {
                if(GetFile(f.ID) == null)
                {
                    Files.Add(f);
                }
            }
        }

        public void AppendFile(File f)
        {
            if(GetFile(f.ID) == null)
            {
                Files.Add(f);
            }
        }

        /// <summary>
        /// Returns the new document ID, or -1 if the File could not load the image.
        /// </summary>
        public int LoadImageW(string filename)
        {
            File file = new File();

            int fileID = file.LoadImageW(filename);

            if(fileID == -1) 
            {          
                file.Dispose();
                return -1;
            }
            Files.Add(file);

            return fileID;
        }

        public bool SaveImage(int fileID, string filename)
        {
            foreach (File f in Files)
            {
                if(f.ID == fileID)
                {
                    // A nonzero result from SaveAs counts as success; an unknown ID yields false.
                    return f.SaveAs(filename) != 0;
                }
            }
            return false;
        }

        public int CreateDoc(MultiMatrix* m, bool isFromCamera)
        {
            File file = new File();

            int fileID = file.LoadImageW(m);

            if (fileID == -1)
            {
                file.Dispose();
                return -1;
            }
            Files.Add(file);

            // Only camera documents update the marker, so a later disk load leaves it pointing at
            // the last camera frame.
            if(isFromCamera) { LastFileFromCamera = fileID; }

            file.IsFromCamera = isFromCamera;

            return fileID;
        }

        public int CreateDiskDocReference(string filename)
        {
            // As with the other load paths, a failed reference is disposed and never added.
            File file = new File();
            int fileID = file.CreateDiskDocReference(filename);
            if (fileID == -1)
            {
                file.Dispose();
                return -1;
            }
            Files.Add(file);
            return fileID;
        }

        public Bitmap GetImage(int fileID, int* min, int* max)
        {
            foreach (File f in Files)
            {
                if (f.ID == fileID)
                {
                    return f.GetImage(min, max);
                }
            }

            return null;
        }

        public Bitmap GetImage(int fileID)
        {
            foreach (File f in Files)
            {
                if (f.ID == fileID)
                {
                    return f.GetImage();
                }
            }

            return null;
        }

        public void SetHistogramParameters(int fileID, double min, double max, int type)
        {
            HistogramParameters hist = null;
            foreach (File f in Files)
            {
                if (f.ID == fileID)
                {
                    hist = f.Histogram;
                    // Keeps the histogram's current ScaleMin and ScaleMax and changes only min,
                    // max and the scale type; the int is cast to ScaleType unchecked.
                    hist.SetHistogramParameters(min, max, hist.ScaleMin, hist.ScaleMax, (Definitions.ScaleType)type);
                    return;
                }
            }
        }

        public void SetHistogramParameters(int fileID, double min, double max, double scaleMin, double scaleMax, int type)
        {          
                foreach (File f in Files)
                {
                    if (f.ID == fileID)
                    {
                        f.Histogram.SetHistogramParameters(min, max, scaleMin, scaleMax, (Definitions.ScaleType)type);
                        return;
                    }
                }            
        }

        public HistogramParameters GetHistogramParameters(int fileID)
        {
            foreach (File f in Files)
            {
                if (f.ID == fileID)
                {
                    return f.Histogram;
                }
            }
            return null;
        }

        public File GetFile(int fileID)
        {
            foreach (File f in Files)
            {
                if (f.ID == fileID)
                {
                    return f;
                }
            }
            return null;
        }

        public void DeleteFile(int fileID)
        {
            // Unlike RemoveFileReference, this path disposes the File as well as dropping it from
            // the list.
            File file = GetFile(fileID);
            if(file != null)
            {
                Files.Remove(file);
                file.Dispose();
                if(fileID == LastFileFromCamera)
                {
                    LastFileFromCamera = -1;
                }
            }
        }

        /// <summary>
        /// Drops the entry without disposing it, leaving the File usable by any other manager that
        /// shares it.
        /// </summary>
        public void RemoveFileReference(int fileID)
        {
            File file = GetFile(fileID);
            if (file != null)
            {
                Files.Remove(file);
            }
        }

        public Stats GetStats(int fileID, int x, int y, int areaRadious, bool useROI, int roiX, int roiY, int roiSize, bool showStarAtCursor, int starBoxSize, int starSize)
        {
            foreach (File f in Files)
            {
                if (f.ID == fileID)
                {
                    return f.GetStats(x, y, areaRadious, useROI, roiX, roiY, roiSize, showStarAtCursor, starBoxSize, starSize);
                }
            }
            return null;
        }

        public int CombineLRGB(int redID, int greenID, int blueID, bool autoLevel, int lumID, int lumPercentage)
        {
            int fileID = CombineRGB(redID, greenID, blueID, autoLevel);

            MultiMatrix* mRGB = GetFile(fileID).GetCurrentMatrix();
            // The RGB pixel sum is taken before luminance is applied, so the brightness can be
            // restored afterwards.
            float sumRGB = getPixelSum(mRGB);


            MultiMatrix* mL = GetFile(lumID).GetCurrentMatrix();


            float sumL = getPixelSum(mL);
            // Passes the width and height differences between the RGB and luminance matrices; for
            // example, widths of 1000 and 800 give 200.
            Scale(mL, 0, getWidth(mRGB) - getWidth(mL), 0, getHeight(mRGB) - getHeight(mL));

            Matrix* m = matrix(Get(mL, 0));
            matrix_transform_scalar(m, 1.5259022E-05f);
            // The percentage becomes a fraction, so 50 gives 0.5.
            set_lum(mRGB, m, lumPercentage / 100.0f);

            float newSumRGB = getPixelSum(mRGB);
            // Rescales the result back to its original total; for example, sums of 1000 before and
            // 1250 after give a factor of 0.8.
            matrix_transform_scalar(mRGB, (sumRGB / (newSumRGB)));


            GetFile(fileID).FileName = "LRGB";

            // Frees only the temporary matrix built from the luminance channel; the RGB and
            // luminance documents stay in the list.
            if (m != null) { matrix_free(m); delete(m); }

            return fileID;
        }

        /// <summary>
        /// Releases nothing, so Files entries are disposed only through DeleteFile or the
        /// failed-load paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
