/* Stand-in for the Windows print spooler (winspool.drv; see README). A printer is installed when
   its folder stands under STUB_PRINTERS (default: printers); the number in its file "status" is
   its status (none: 0, ready). There are never any queued jobs. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct {
    char *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName, *pComment, *pLocation;
    void *pDevMode;
    char *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
    void *pSecurityDescriptor;
    int Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} PRINTER_INFO_2;

static void folder_of(const char *name, const char *file, char *path, size_t size)
{
    const char *root = getenv("STUB_PRINTERS");
    snprintf(path, size, "%s/%s%s%s", root ? root : "printers", name, file ? "/" : "", file ? file : "");
}

int OpenPrinter(const char *pPrinterName, void **phPrinter, void *pDefault)
{
    char path[4096];
    struct stat st;
    *phPrinter = NULL;
    if (pPrinterName == NULL || *pPrinterName == 0) return 0;
    folder_of(pPrinterName, NULL, path, sizeof path);
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode)) return 0;
    *phPrinter = strdup(pPrinterName);
    return 1;
}

int ClosePrinter(void *hPrinter)
{
    free(hPrinter);
    return hPrinter != NULL;
}

int GetPrinterA(void *hPrinter, int level, PRINTER_INFO_2 *pPrinter, int cbBuf, int *pcbNeeded)
{
    char path[4096];
    FILE *f;
    *pcbNeeded = hPrinter != NULL && level == 2 ? (int)sizeof(PRINTER_INFO_2) : 0;
    if (*pcbNeeded == 0 || pPrinter == NULL || cbBuf < *pcbNeeded) return 0;
    memset(pPrinter, 0, sizeof *pPrinter);
    pPrinter->pPrinterName = hPrinter;
    folder_of(hPrinter, "status", path, sizeof path);
    if ((f = fopen(path, "r")) != NULL) {
        if (fscanf(f, "%d", &pPrinter->Status) != 1) pPrinter->Status = 0;
        fclose(f);
    }
    return 1;
}

int EnumJobs(void *hPrinter, int FirstJob, int NoJobs, int Level, void *pJob, int cbBuf, int *pcbNeeded, int *pcReturned)
{
    *pcbNeeded = 0;
    *pcReturned = 0;
    return hPrinter != NULL;
}
