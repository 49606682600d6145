/*
 * Attaches to a process by name and reads and writes its memory through the Win32 kernel32
 * calls. Addresses are 32-bit, as in the game. A pointer chain reads the pointer at the address,
 * follows every offset but the last to the next pointer, and adds the last offset without
 * following it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace MelmeNo.Common.Utilities.MemoryEditor
{
    public class MemoryReader
    {
        #region Fields

        private const int ProcessAllAccess = 0x1F0FFF;

        private IntPtr _processHandle;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Where the attached process's main module is loaded.
        /// </summary>
        public int BaseAddress { get; private set; }

        #endregion Properties

        #region Native

        [DllImport("kernel32.dll", EntryPoint = "OpenProcess")]
        private static extern IntPtr NativeOpenProcess(int desiredAccess, bool inheritHandle, int processId);

        [DllImport("kernel32.dll")]
        private static extern bool ReadProcessMemory(IntPtr process, IntPtr baseAddress, byte[] buffer, int size, out int bytesRead);

        [DllImport("kernel32.dll")]
        private static extern bool WriteProcessMemory(IntPtr process, IntPtr baseAddress, byte[] buffer, int size, out int bytesWritten);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        #endregion Native

        #region Methods

        /// <summary>
        /// Attaches to the first process of that name and keeps its handle; false when there is
        /// none or it cannot be opened.
        /// </summary>
        public bool OpenProcess(string processName)
        {
            var process = Process.GetProcessesByName(processName).FirstOrDefault();
            if (process == null)
                return false;

            if (_processHandle != IntPtr.Zero)
                CloseHandle(_processHandle);

            _processHandle = NativeOpenProcess(ProcessAllAccess, false, process.Id);
            BaseAddress = process.MainModule.BaseAddress.ToInt32();
            return _processHandle != IntPtr.Zero;
        }

        public byte[] ReadArrayOfBytes(int address, int length)
        {
            var buffer = new byte[length];
            int read;
            ReadProcessMemory(_processHandle, (IntPtr)address, buffer, length, out read);
            return buffer;
        }

        public byte[] ReadArrayOfBytes(int address, int[] offsets, int length)
        {
            return ReadArrayOfBytes(CalculatePointer(address, offsets), length);
        }

        public uint ReadUInt(int address)
        {
            return BitConverter.ToUInt32(ReadArrayOfBytes(address, 4), 0);
        }

        public uint ReadUInt(int address, int[] offsets)
        {
            return ReadUInt(CalculatePointer(address, offsets));
        }

        public float ReadFloat(int address)
        {
            return BitConverter.ToSingle(ReadArrayOfBytes(address, 4), 0);
        }

        public float ReadFloat(int address, int[] offsets)
        {
            return ReadFloat(CalculatePointer(address, offsets));
        }

        public long ReadLong(int address)
        {
            return BitConverter.ToInt64(ReadArrayOfBytes(address, 8), 0);
        }

        public long ReadLong(int address, int[] offsets)
        {
            return ReadLong(CalculatePointer(address, offsets));
        }

        /// <summary>
        /// Returns the address that the chain ends at, without reading it.
        /// </summary>
        public int CalculatePointer(int address, int[] offsets)
        {
            var pointer = (int)ReadUInt(address);
            for (int i = 0; i < offsets.Length - 1; i++)
            {
                pointer = (int)ReadUInt(pointer + offsets[i]);
            }
            return offsets.Length == 0 ? pointer : pointer + offsets[offsets.Length - 1];
        }

        public void Write(int address, byte[] value)
        {
            int written;
            WriteProcessMemory(_processHandle, (IntPtr)address, value, value.Length, out written);
        }

        public void Write(int address, byte value)
        {
            Write(address, new[] { value });
        }

        public void Write(int address, int value)
        {
            Write(address, BitConverter.GetBytes(value));
        }

        public void Write(int address, int[] offsets, byte[] value)
        {
            Write(CalculatePointer(address, offsets), value);
        }

        public void Write(int address, int[] offsets, int value)
        {
            Write(address, offsets, BitConverter.GetBytes(value));
        }

        public void Write(int address, int[] offsets, long value)
        {
            Write(address, offsets, BitConverter.GetBytes(value));
        }

        public void Write(int address, int[] offsets, float value)
        {
            Write(address, offsets, BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Fills the span with 0x90 (x86 NOP) bytes.
        /// </summary>
        public void WriteNoOperation(int address, int length)
        {
            Write(address, Enumerable.Repeat((byte)0x90, length).ToArray());
        }

        #endregion Methods
    }
}
