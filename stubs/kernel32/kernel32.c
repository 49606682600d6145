/*
 * Stands in for the Win32 kernel32.dll on Linux (loaded by Mono through the dllmap in
 * MelmeNo.Common.Utilities.dll.config as libkernel32.so): the process-memory calls MemoryReader
 * makes. A process handle is the process id; reads and writes go through process_vm_readv and
 * process_vm_writev. Addresses are those of a 32-bit process, so only their low 32 bits count.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <sys/types.h>
#include <sys/uio.h>

void *OpenProcess(int desiredAccess, int inheritHandle, int processId)
{
    return (void *)(intptr_t)processId;
}

static int transfer(void *process, uintptr_t address, void *buffer, int size, int *count, int write)
{
    struct iovec local = { buffer, (size_t)size };
    struct iovec remote = { (void *)(uintptr_t)(uint32_t)address, (size_t)size };
    pid_t pid = (pid_t)(intptr_t)process;
    ssize_t done = write ? process_vm_writev(pid, &local, 1, &remote, 1, 0)
                         : process_vm_readv(pid, &local, 1, &remote, 1, 0);
    if (count)
        *count = done < 0 ? 0 : (int)done;
    return done == size;
}

int ReadProcessMemory(void *process, uintptr_t baseAddress, void *buffer, int size, int *bytesRead)
{
    return transfer(process, baseAddress, buffer, size, bytesRead, 0);
}

int WriteProcessMemory(void *process, uintptr_t baseAddress, void *buffer, int size, int *bytesWritten)
{
    return transfer(process, baseAddress, buffer, size, bytesWritten, 1);
}

int CloseHandle(void *handle)
{
    return 1;
}
