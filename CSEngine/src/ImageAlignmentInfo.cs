/*
 * Holds one document's pixel size and two points relative to a reference document, for
 * AlignImages' manual mode.
 */
using System;

namespace CSEngine
{
    public class ImageAlignmentInfo
    {
        public int ReferenceDocID;
        public int DocID;
        public bool IsReference;
        public float PixSizeX;
        public float PixSizeY;
        public ValueType Point1;
        public ValueType Point2;
    }
}
