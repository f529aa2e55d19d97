/* Stand-in for ntdll's NtQueryInformationProcess, which Windows supplies and Mono lacks. It answers
   ProcessBasicInformation (class 0) for this process, with a PebBaseAddress that points at the
   stand-in's own process block: the leading bytes of a PEB, the long-path-aware bit (0x80 of the
   fourth byte) clear at start. */
#include <stdint.h>
#include <string.h>
#include <unistd.h>

#define STATUS_SUCCESS 0
#define STATUS_INVALID_INFO_CLASS ((int32_t)0xC0000003)
#define STATUS_INFO_LENGTH_MISMATCH ((int32_t)0xC0000004)

typedef struct {
    intptr_t ExitStatus;
    void *PebBaseAddress;
    uintptr_t AffinityMask;
    intptr_t BasePriority;
    uintptr_t UniqueProcessId;
    uintptr_t InheritedFromUniqueProcessId;
} PROCESS_BASIC_INFORMATION;

static uint8_t processBlock[4];

int32_t NtQueryInformationProcess(void *processHandle, int32_t infoClass, void *info, uint32_t length, uint32_t *returnLength)
{
    (void)processHandle;
    if (infoClass != 0) return STATUS_INVALID_INFO_CLASS;
    if (length < sizeof(PROCESS_BASIC_INFORMATION)) return STATUS_INFO_LENGTH_MISMATCH;

    PROCESS_BASIC_INFORMATION *pbi = info;
    memset(pbi, 0, sizeof(*pbi));
    pbi->PebBaseAddress = processBlock;
    pbi->UniqueProcessId = (uintptr_t)getpid();
    pbi->InheritedFromUniqueProcessId = (uintptr_t)getppid();
    if (returnLength) *returnLength = sizeof(*pbi);
    return STATUS_SUCCESS;
}
