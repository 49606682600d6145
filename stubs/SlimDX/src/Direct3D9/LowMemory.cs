/*
 * Part of the SlimDX stand-in: memory for the plain Direct3D 9 device's COM object and function
 * table below 2 GB, so that callers written for a 32-bit process can follow them with 32-bit reads
 * (Marshal.ReadInt32) also in a 64-bit process. One block is mapped with libc's mmap at a low hint
 * address (MAP_FIXED_NOREPLACE; the same flag values on x86_64 and arm64 Linux) and handed out in
 * pieces.
 */
using System;
using System.Runtime.InteropServices;

namespace SlimDX.Direct3D9
{
    /// <summary>
    /// Hands out zeroed pieces of one low block.
    /// </summary>
    internal static class LowMemory
    {
        private const int BlockSize = 0x10000;
        private const int ProtReadWrite = 0x1 | 0x2;
        private const int MapPrivateAnonymousFixedNoReplace = 0x02 | 0x20 | 0x100000;

        private static IntPtr _block;
        private static int _used;

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

        [DllImport("libc", SetLastError = true)]
        private static extern int munmap(IntPtr address, UIntPtr length);

        /// <summary>
        /// A zeroed piece of size bytes (4-byte aligned) below 2 GB.
        /// </summary>
        internal static IntPtr Allocate(int size)
        {
            lock (typeof(LowMemory))
            {
                if (_block == IntPtr.Zero)
                    _block = IntPtr.Size == 4 ? Marshal.AllocHGlobal(BlockSize) : MapLowBlock();
                if (_used + size > BlockSize)
                    throw new OutOfMemoryException("Direct3D9 stand-in: low block used up");

                var piece = _block + _used;
                _used += (size + 3) & ~3;
                return piece;
            }
        }

        /// <summary>
        /// Maps a block at the first free low hint address from 256 MB up.
        /// </summary>
        private static IntPtr MapLowBlock()
        {
            for (long hint = 0x10000000; hint < 0x7F000000; hint += 0x1000000)
            {
                var block = mmap(new IntPtr(hint), new UIntPtr(BlockSize), ProtReadWrite, MapPrivateAnonymousFixedNoReplace, -1, IntPtr.Zero);
                if (block == new IntPtr(-1))
                    continue;
                if (block.ToInt64() + BlockSize <= int.MaxValue)
                    return block;

                // A kernel without MAP_FIXED_NOREPLACE takes the hint as a hint only.
                munmap(block, new UIntPtr(BlockSize));
            }

            throw new OutOfMemoryException("Direct3D9 stand-in: no free memory below 2 GB");
        }
    }
}
