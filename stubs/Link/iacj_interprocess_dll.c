/* Stand-in for the equipment's link module iacj_interprocess_dll.dll (a device link on automated
 * stations). Init and Finz do nothing; SendMsg2Peer appends each message as a line to the file
 * named by the environment variable IACJ_PEER_FILE and returns the message's length (-1 when the
 * file can't be written). Built with gcc by stubs/Stubs.csproj into libiacj_interprocess_dll.so. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

void IACJ_Interp_Init(void *pThis, void *pEventProc, void *pDataProc)
{
}

void IACJ_Interp_Finz(void)
{
}

int IACJ_Interp_SendMsg2Peer(const char *sBuffer)
{
    const char *path = getenv("IACJ_PEER_FILE");
    FILE *file = path ? fopen(path, "a") : NULL;
    if (file == NULL)
        return -1;
    fprintf(file, "%s\n", sBuffer);
    fclose(file);
    return (int)strlen(sBuffer);
}
