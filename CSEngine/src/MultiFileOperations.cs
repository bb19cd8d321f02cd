/*
 * Aligns and combines image matrices owned by a FileManager, using native helpers in Module1.
 * AlignFiles finds each selected file's offset from a reference by a coarse and then a fine
 * correlation, and replaces that file's image with a shifted copy; FileIDs chooses the files.
 * TwoFileOperation adds a pedestal and then applies one pixel operation between two files.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CSEngine
{
    public partial class MultiFileOperations
    {
        public FileManager Manager;
        public List<int> FileIDs;

        public MultiFileOperations(FileManager man)
        {
            FileIDs = null;
            Manager = man;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool AlignFilesAutoStar(int referenceFile, int starSearchBoxSize, int starSearchStarSize, int mapSize)
        {
            return AlignFilesAutoStar(referenceFile, starSearchBoxSize, starSearchStarSize, 0, mapSize);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool AlignFiles(AlignAlgorithm alg, int referenceFile)
        {
            // A null FileIDs returns false; NoAlg returns true without touching any image.
            if (FileIDs == null) return false;
            if (alg == AlignAlgorithm.NoAlg) return true;
          
            File reference = Manager.GetFile(referenceFile);
            // For a 1024 by 1536 reference this gives height 384, width 576 and mapsize 256, which
            // is passed for both map sizes.
            int height = Module1.MultiMatrixHeight(reference.GetCurrentMatrix()) * 3 / 8;
            int width = Module1.MultiMatrixWidth(reference.GetCurrentMatrix()) * 3 / 8;
            int mapsize = Module1.MultiMatrixHeight(reference.GetCurrentMatrix()) / 4;
            float* offsetX = (float*)Module1.@new(sizeof(float)); if (offsetX != null) *offsetX = 0;
            float* offsetY = (float*)Module1.@new(sizeof(float)); if (offsetY != null) *offsetY = 0;
            foreach (File img in Manager.Files)
            {
                // Iterating Manager.Files means IDs with no file are ignored, duplicate IDs align
                // once and the reference is never shifted.
                if (FileIDs.Contains(img.ID) && img.ID != referenceFile)
                {
                    GetCorrelation(height, width, mapsize, mapsize, 0, 0, reference, img, offsetX, offsetY, 0.3f, 40);
                    double x = Module1.floorf(*offsetX);
                    double y = Module1.floorf(*offsetY);                
                    GetCorrelation(height, width, mapsize, mapsize, (int)x, (int)y, reference, img, offsetX, offsetY, 1.0f, 5);
                    // The fine pass starts at the floored coarse offset and its output is added to
                    // that start: coarse 12.7, -3.2 floors to 12, -4, fine 0.4, 0.1 totals 12.4,
                    // -3.9, and the copy shifts by -12.4, 3.9.
                    x = *offsetX + x;
                    y = *offsetY + y;
                    MultiMatrix* temp = Module1.CopyMultiMatrix(img.GetCurrentMatrix());
                    Module1.ShiftMultiMatrix(temp, (float)-x, (float)-y);
                    img.ReplaceImage(temp, false);
                }
            }
            Module1.delete(offsetX);
            Module1.delete(offsetY);
            return true;

        }

       

        public static unsafe void TwoFileOperation(File destination, File file2, int pedestal, PixelMathOperation op)
        {
            // The pedestal is added before every op, so Divide divides the raised values and an
            // unlisted op only adds the pedestal.
            Module1.AddPedestal(destination.GetCurrentMatrix(), pedestal);
            if (op == PixelMathOperation.Add)
            {
                Module1.AddMultiMatrix(destination.GetCurrentMatrix(), file2.GetCurrentMatrix());
            }
            else if (op == PixelMathOperation.Substract)
            {
                Module1.SubtractMultiMatrix(destination.GetCurrentMatrix(), file2.GetCurrentMatrix());
            } else if (op == PixelMathOperation.Divide)
            {
                Module1.DivideMultiMatrix(destination.GetCurrentMatrix(), file2.GetCurrentMatrix());
            }
        }

        public int cmpfun(float a, float b)                                                                         
        {
            // NaN compared with any value returns 0.
            if (a > b) return 1;
            if (a < b) return -1;
            return 0;
        }
    };
}
