/*
 * Holds one undo step's native matrix and its order, and frees the matrix's planes and then the
 * matrix itself on Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace CSEngine
{
    public class Undo : IDisposable
    {
        /// <summary>Helper field:</summary>
        public unsafe MultiMatrix* FileMatrix;

        /// <summary>undo order</summary>
        public int Order;

        /// <summary>Constructor</summary>
        public Undo()
        {
        }

        /// <summary>Releases the native matrix held by FileMatrix.</summary>
        private unsafe void FreeMatrix()
        {
            if (FileMatrix != null)
            {
                // Planes are freed first, while the matrix pointer is still valid.
                Module1.FreeMultiMatrixPlanes(FileMatrix);
                Module1.delete(FileMatrix);
            }
            // Clearing the pointer makes a second Dispose call skip the release.
            FileMatrix = null;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // With disposing false, nothing is released.
            if (disposing)
            {
                FreeMatrix();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
