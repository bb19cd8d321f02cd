/*
 * Holds one image document: a MultiMatrix the document owns, the display stretch settings and a
 * list of undo entries, along with FITS reading and writing. Pixels come from LoadImageW or
 * ReplaceImage, or are read lazily when a document made by CreateDiskDocReference is first asked
 * for its matrix through GetCurrentMatrix, which the other members use for access. A replaced
 * image is either released or kept as an undo entry, and Dispose releases the image and every undo
 * entry. ReadFits and WriteFits use the fixed FITS layout of 80-character cards in 2880-byte
 * blocks; ReadFits accepts one-plane and three-plane images.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using OllLowLevel;

namespace CSEngine
{
    /// <summary>The display stretch of a document: black and white points and the range they move in (none until a caller sets one).</summary>
    public class HistogramParameters
    {
        public double Min;
        public double Max;
        public double ScaleMin;
        public double ScaleMax;
        /// <summary>
        /// With any type but User, GetImage derives Min and Max from the image statistics and
        /// writes them back here, so only User keeps points set by a caller.
        /// </summary>
        public Definitions.ScaleType Type = Definitions.ScaleType.Medium;

        public void SetHistogramParameters(double min, double max, double scaleMin, double scaleMax, Definitions.ScaleType type)
        {
            Min = min;
            Max = max;
            ScaleMin = scaleMin;
            ScaleMax = scaleMax;
            Type = type;
        }
    }

    /// <summary>An image document: one MultiMatrix, read from and written to FITS files.</summary>
    public unsafe partial class File : IDisposable
    {
        /// <summary>
        /// Shared counter for document IDs; Interlocked gives concurrent constructions distinct
        /// IDs, starting at 1.
        /// </summary>
        static int LastID = 0;

        public int ID;
        public string FileName;
        public bool IsFromCamera;
        public HistogramParameters Histogram = new HistogramParameters();

        /// <summary>
        /// Owned by the document and replaced or freed through LoadImageW, ReplaceImage and
        /// Dispose; null for an empty document or a disk reference not yet read.
        /// </summary>
        MultiMatrix* Image;
        /// <summary>
        /// True from CreateDiskDocReference until the first GetCurrentMatrix, which clears it even
        /// when reading fails, so a failed read is not tried again and the document stays empty.
        /// </summary>
        bool IsDiskReference;
        List<Undo> Undos = new List<Undo>();

        public File()
        {
            ID = System.Threading.Interlocked.Increment(ref LastID);
        }

        public int LoadImageW(string filename)
        {
            // An unreadable file returns -1 and leaves the document, FileName included, unchanged.
            MultiMatrix* m = ReadFits(filename);
            if (m == null)
                return -1;
            FileName = filename;
            return LoadImageW(m);
        }

        /// <summary>The document takes the matrix over.</summary>
        public int LoadImageW(MultiMatrix* m)
        {
            if (m == null)
                return -1;
            // The previous image is released before the new one is taken over, so a caller holding
            // the old pointer must not use it afterwards.
            FreeImage();
            Image = m;
            return ID;
        }

        /// <summary>A document that reads its pixels from the file when they are first needed.</summary>
        public int CreateDiskDocReference(string filename)
        {
            // Only existence is checked here; a file that is not readable FITS shows up later as a
            // null matrix.
            if (!System.IO.File.Exists(filename))
                return -1;
            FileName = filename;
            IsDiskReference = true;
            return ID;
        }

        public MultiMatrix* GetCurrentMatrix()
        {
            if (Image == null && IsDiskReference)
            {
                Image = ReadFits(FileName);
                IsDiskReference = false;
            }
            return Image;
        }

        /// <summary>Replaces the image; with keepUndo the replaced one is kept as an Undo entry.</summary>
        public void ReplaceImage(MultiMatrix* m, bool keepUndo)
        {
            // Going through GetCurrentMatrix loads a pending disk image first, so that image is
            // also released or kept as undo.
            MultiMatrix* old = GetCurrentMatrix();
            Image = m;
            // Filling an empty document, or replacing an image with itself, neither releases nor
            // records anything.
            if (old == null || old == m)
                return;
            if (keepUndo)
                Undos.Add(new Undo { FileMatrix = old, Order = Undos.Count });
            else
                Module1.ReleaseMultiMatrix(old, 1);
        }

        /// <summary>Writes the image as FITS: 16-bit when every value is a whole number in 0..65535, else 32-bit float. Non-zero on success.</summary>
        public int SaveAs(string filename)
        {
            MultiMatrix* m = GetCurrentMatrix();
            if (m == null)
                return 0;
            try
            {
                // Any exception while writing gives 0 and leaves FileName unchanged.
                WriteFits(m, filename);
            }
            catch (Exception)
            {
                return 0;
            }
            FileName = filename;
            return 1;
        }

        void FreeImage()
        {
            if (Image != null)
                Module1.ReleaseMultiMatrix(Image, 1);
            Image = null;
        }

        public void Dispose()
        {
            FreeImage();
            foreach (Undo u in Undos)
                u.Dispose();
            Undos.Clear();
            GC.SuppressFinalize(this);
        }

        #region FITS

        static MultiMatrix* ReadFits(string filename)
        {
            try
            {
                using (BinaryReader r = new BinaryReader(System.IO.File.OpenRead(filename)))
                {
                    Dictionary<string, string> cards = new Dictionary<string, string>();
                    bool end = false;
                    while (!end)
                    {
                        // Header blocks are read until the END card; a block shorter than 2880
                        // bytes means a truncated file and gives null.
                        byte[] block = r.ReadBytes(2880);
                        if (block.Length < 2880)
                            return null;
                        for (int c = 0; c < 36 && !end; c++)
                        {
                            string card = System.Text.Encoding.ASCII.GetString(block, c * 80, 80);
                            string key = card.Substring(0, 8).Trim();
                            // Until a value has been stored, every card must have the key SIMPLE,
                            // so a file whose header does not begin with SIMPLE = is rejected.
                            if (cards.Count == 0 && key != "SIMPLE")
                                return null;
                            // Value cards have '=' in column 9; the value is the text from column
                            // 11 up to the first '/', trimmed, and the first occurrence of a key
                            // wins.
                            if (key == "END")
                                end = true;
                            else if (card.Length > 10 && card[8] == '=' && !cards.ContainsKey(key))
                                cards[key] = card.Substring(10).Split('/')[0].Trim();
                        }
                    }
                    // A missing key or an unparsable number throws, and the catch below turns that
                    // into null.
                    int bitpix = int.Parse(cards["BITPIX"]);
                    int naxis = int.Parse(cards["NAXIS"]);
                    int width = int.Parse(cards["NAXIS1"]), height = int.Parse(cards["NAXIS2"]);
                    int planes = naxis > 2 ? int.Parse(cards["NAXIS3"]) : 1;
                    // Only images in two or three axes with one or three planes are read.
                    if (naxis < 2 || naxis > 3 || (planes != 1 && planes != 3))
                        return null;
                    double zero = cards.ContainsKey("BZERO") ? double.Parse(cards["BZERO"], CultureInfo.InvariantCulture) : 0;
                    double scale = cards.ContainsKey("BSCALE") ? double.Parse(cards["BSCALE"], CultureInfo.InvariantCulture) : 1;
                    // Bytes per value, e.g. 2 for BITPIX 16 and 4 for -32; planes follow one
                    // another, each row-major with NAXIS1 as the row length.
                    int size = Math.Abs(bitpix) / 8;
                    byte[] data = r.ReadBytes(width * height * planes * size);
                    if (data.Length < width * height * planes * size)
                        return null;
                    MultiMatrix* m = MatrixMemory.NewMultiMatrix(planes, width, height);
                    for (int p = 0; p < planes; p++)
                    {
                        float* d = MatrixMemory.Plane(m, p)->Data;
                        for (int i = 0; i < width * height; i++)
                        {
                            int o = (p * width * height + i) * size;
                            byte[] v = new byte[size];
                            // FITS stores values big-endian; the bytes are reversed before
                            // BitConverter reads them.
                            for (int b = 0; b < size; b++) v[b] = data[o + size - 1 - b];
                            double raw;
                            switch (bitpix)
                            {
                                case 8: raw = v[0]; break;
                                case 16: raw = BitConverter.ToInt16(v, 0); break;
                                case 32: raw = BitConverter.ToInt32(v, 0); break;
                                case -32: raw = BitConverter.ToSingle(v, 0); break;
                                case -64: raw = BitConverter.ToDouble(v, 0); break;
                                // Any other BITPIX releases the new matrix and gives null.
                                default: Module1.ReleaseMultiMatrix(m, 1); return null;
                            }
                            // Example: BITPIX 16 with BZERO 32768 and BSCALE 1 turns a stored
                            // -32768 into 0 and 32767 into 65535.
                            d[i] = (float)(raw * scale + zero);
                        }
                    }
                    return m;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        static void WriteFits(MultiMatrix* m, string filename)
        {
            int width = m->Plane0->Width, height = m->Plane0->Height, n = width * height;
            // A single value that is fractional, NaN or outside 0..65535 switches the whole file
            // to 32-bit float.
            bool whole = true;
            for (int p = 0; p < m->Planes && whole; p++)
            {
                float* d = MatrixMemory.Plane(m, p)->Data;
                for (int i = 0; i < n && whole; i++)
                    whole = d[i] == Math.Floor(d[i]) && d[i] >= 0 && d[i] <= 65535;
            }
            List<string> cards = new List<string>();
            cards.Add(Card("SIMPLE", "T"));
            cards.Add(Card("BITPIX", whole ? "16" : "-32"));
            cards.Add(Card("NAXIS", m->Planes > 1 ? "3" : "2"));
            cards.Add(Card("NAXIS1", width.ToString()));
            cards.Add(Card("NAXIS2", height.ToString()));
            if (m->Planes > 1)
                cards.Add(Card("NAXIS3", m->Planes.ToString()));
            if (whole)
            {
                // The 16-bit form stores value - 32768 as a signed short, e.g. 0 as -32768, 1000
                // as -31768 and 65535 as 32767.
                cards.Add(Card("BZERO", "32768"));
                cards.Add(Card("BSCALE", "1"));
            }
            cards.Add("END".PadRight(80));
            using (BinaryWriter w = new BinaryWriter(System.IO.File.Create(filename)))
            {
                string header = string.Concat(cards);
                // The header is padded with spaces to whole 2880-byte blocks, e.g. 7 cards, 560
                // characters, to 2880.
                header = header.PadRight((header.Length + 2879) / 2880 * 2880);
                w.Write(System.Text.Encoding.ASCII.GetBytes(header));
                long length = 0;
                for (int p = 0; p < m->Planes; p++)
                {
                    float* d = MatrixMemory.Plane(m, p)->Data;
                    for (int i = 0; i < n; i++)
                    {
                        byte[] v = whole ? BitConverter.GetBytes((short)(d[i] - 32768)) : BitConverter.GetBytes(d[i]);
                        // Values are written big-endian, as FITS requires.
                        Array.Reverse(v);
                        w.Write(v);
                        length += v.Length;
                    }
                }
                // The data is padded with zero bytes to a whole block: 20000 bytes get 160 more,
                // and a multiple of 2880 gets none.
                w.Write(new byte[(2880 - length % 2880) % 2880]);
            }
        }

        static string Card(string key, string value)
        {
            // The key fills columns 1 to 8 and "= " columns 9 and 10; the value is right-aligned
            // to end in column 30, and the card is padded to 80 characters.
            return (key.PadRight(8) + "= " + value.PadLeft(20)).PadRight(80);
        }

        #endregion
    }
}
