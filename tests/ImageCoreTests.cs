/*
 * Checks the engine's document store and image files. RoundTrip registers an in-memory image as a
 * document, saves it as FITS and loads it back, and the tests compare single pixels through
 * Env.Pixel. Each test gets a new engine and image folder from the constructor, and Dispose cleans
 * up the engine.
 */
using System;
using System.IO;
using CSEngine;
using Xunit;
using File = CSEngine.File;

namespace Tests
{
    public unsafe class ImageCoreTests : IDisposable
    {
        readonly Engine EG;
        readonly string Dir = Path.Combine(Env.Root, "images");

        public ImageCoreTests()
        {
            Env.Reset();
            Directory.CreateDirectory(Dir);
            EG = new Engine();
        }

        public void Dispose() { EG.Clean(); }

        int RoundTrip(MultiMatrix* m, string name)
        {
            int id = EG.FileMan.CreateDoc(m, false);
            string path = Path.Combine(Dir, name);
            Assert.True(EG.SaveImage(id, path));
            // Returns the loaded document's id. The refusal test shows that a failed load returns
            // -1 and adds no document.
            return EG.LoadImageW(path);
        }

        [Fact]
        public void FitsFilesLoadBackToTheSameValues()
        {
            // The values x * 1000 + y go from 0 to 39029 at (39, 29) and must come back exactly.
            File camera = EG.FileMan.GetFile(RoundTrip(Env.Image(40, 30, (x, y) => x * 1000 + y), "u16.fit"));
            Assert.Equal(39029f, Env.Pixel(camera, 39, 29));
            Assert.Equal(0f, Env.Pixel(camera, 0, 0));

            File real = EG.FileMan.GetFile(RoundTrip(Env.Image(8, 6, (x, y) => x - 2.25f * y), "float.fit"));
            // 7 - 2.25 * 5 = -4.25, a negative fraction, which checks that fractions and negatives
            // survive the round trip.
            Assert.Equal(7 - 2.25f * 5, Env.Pixel(real, 7, 5));

            File rgb = EG.FileMan.GetFile(RoundTrip(Env.Image(8, 6, (x, y) => x + 10 * y, 3), "rgb.fit"));
            Assert.Equal(3, rgb.GetCurrentMatrix()->Planes);
            // Env.Image scales plane 2 by 3, so (7 + 10 * 5) * 3 = 171.
            Assert.Equal((7 + 50) * 3f, Env.Pixel(rgb, 7, 5, 2));
        }

        [Fact]
        public void AFileThatIsNotFitsIsRefused()
        {
            string path = Path.Combine(Dir, "text.fit");
            System.IO.File.WriteAllText(path, "not an image");
            int before = EG.FileMan.Files.Count;
            Assert.Equal(-1, EG.LoadImageW(path));
            Assert.Equal(-1, EG.LoadImageW(Path.Combine(Dir, "missing.fit")));
            Assert.Equal(before, EG.FileMan.Files.Count);
        }

        [Fact]
        public void DocumentsAreKeptDeletedAndShared()
        {
            // A camera dark sets both LastFileFromCamera and LastDarkFrameID. The plain document
            // created next must leave both unchanged.
            int camera = EG.CreateDocFromBuffer(Env.Image(4, 4, (x, y) => 1), true, Definitions.FrameType.Dark);
            Assert.Equal(camera, EG.FileMan.LastFileFromCamera);
            Assert.Equal(camera, EG.FileMan.LastDarkFrameID);
            int other = EG.FileMan.CreateDoc(Env.Image(4, 4, (x, y) => 2), false);
            Assert.NotEqual(camera, other);
            Assert.Equal(camera, EG.FileMan.LastFileFromCamera);

            FileManager copy = new FileManager();
            // copy receives the same file objects, so after the engine's manager drops its
            // reference, the pixels can still be read through copy.
            copy.AppendFileCollection(EG.FileMan);
            copy.AppendFile(EG.FileMan.GetFile(other));
            Assert.Equal(2, copy.Files.Count);

            EG.FileMan.RemoveFileReference(other);
            Assert.Null(EG.FileMan.GetFile(other));
            Assert.Equal(2f, Env.Pixel(copy.GetFile(other), 0, 0));

            // DeleteFile removes the camera document and also resets LastFileFromCamera to -1.
            EG.FileMan.DeleteFile(camera);
            Assert.Null(EG.FileMan.GetFile(camera));
            Assert.Equal(-1, EG.FileMan.LastFileFromCamera);
        }

        [Fact]
        public void ADiskReferenceReadsItsPixelsWhenNeeded()
        {
            int id = EG.FileMan.CreateDoc(Env.Image(5, 5, (x, y) => x * y), false);
            string path = Path.Combine(Dir, "ref.fit");
            EG.SaveImage(id, path);
            // The reference is created from the saved path, and its pixel at (4, 4) must read back
            // as 4 * 4 = 16.
            int reference = EG.FileMan.CreateDiskDocReference(path);
            Assert.Equal(16f, Env.Pixel(EG.FileMan.GetFile(reference), 4, 4));
        }

        [Fact]
        public void TwoFileOperationAddsThePedestalThenOperates()
        {
            // Makes a 4 by 2 document filled with v.
            Func<float, File> doc = v => EG.FileMan.GetFile(EG.FileMan.CreateDoc(Env.Image(4, 2, (x, y) => v), false));
            File a = doc(10);
            // The pedestal is added too: 10 + 3 + 5 = 18. Subtracting 8 with no pedestal then
            // gives 10.
            MultiFileOperations.TwoFileOperation(a, doc(3), 5, PixelMathOperation.Add);
            Assert.Equal(18f, Env.Pixel(a, 3, 1));
            MultiFileOperations.TwoFileOperation(a, doc(8), 0, PixelMathOperation.Substract);
            Assert.Equal(10f, Env.Pixel(a, 3, 1));

            File flat = EG.FileMan.GetFile(EG.FileMan.CreateDoc(Env.Image(4, 2, (x, y) => x < 2 ? 50 : 150), false));
            // The flat averages 100 (four pixels of 50 and four of 150). Dividing and rescaling by
            // that mean gives 10 * 100 / 50 = 20 on the left and 10 * 100 / 150 ≈ 6.667 on the
            // right.
            MultiFileOperations.TwoFileOperation(a, flat, 0, PixelMathOperation.Divide);
            Assert.Equal(20f, Env.Pixel(a, 0, 0));
            Assert.Equal(10f * 100 / 150, Env.Pixel(a, 3, 0), 4);
        }
    }
}
