/*
 * Stand-in for the Windows print spooler (winspool.Drv), built as libwinspool.Drv.so so that
 * Mono loads it for DllImport("winspool.Drv"). It holds only the seven entry points CPrinter
 * calls. The folder named by the environment variable WINSPOOL_DIR is the spooler: each printer
 * is a folder in it, and each job is a file in its printer's folder, named
 * "<order>-<document name>", holding the bytes written to the job.
 */
#include <stdio.h>
#include <stdlib.h>
#include <dirent.h>
#include <sys/stat.h>

typedef int BOOL;
typedef unsigned int DWORD;

/* DOC_INFO_1, laid out as CPrinter.DOCINFOA. */
typedef struct { char *pDocName; char *pOutputFile; char *pDatatype; } DOC_INFO_1;

typedef struct { char folder[4096]; FILE *job; } PRINTER;

BOOL OpenPrinterA(const char *name, PRINTER **handle, void *defaults)
{
    const char *spool = getenv("WINSPOOL_DIR");
    struct stat st;
    PRINTER *p;
    if (!spool || !name)
        return 0;
    p = calloc(1, sizeof *p);
    snprintf(p->folder, sizeof p->folder, "%s/%s", spool, name);
    if (stat(p->folder, &st) != 0 || !S_ISDIR(st.st_mode)) {
        free(p);
        return 0;
    }
    *handle = p;
    return 1;
}

BOOL ClosePrinter(PRINTER *p)
{
    if (!p)
        return 0;
    if (p->job)
        fclose(p->job);
    free(p);
    return 1;
}

/* Returns the job's id, its order in the printer's folder, or 0 when no job could be started. */
DWORD StartDocPrinterA(PRINTER *p, DWORD level, DOC_INFO_1 *di)
{
    char path[8192], name[256];
    DWORD order = 1;
    struct dirent *e;
    DIR *d;
    if (!p || p->job || level != 1 || !(d = opendir(p->folder)))
        return 0;
    while ((e = readdir(d)))
        if (e->d_name[0] != '.')
            order++;
    closedir(d);
    snprintf(name, sizeof name, "%s", di->pDocName ? di->pDocName : "(null)");
    for (char *c = name; *c; c++)
        if (*c == '/')
            *c = '_';
    snprintf(path, sizeof path, "%s/%04u-%s", p->folder, order, name);
    p->job = fopen(di->pOutputFile ? di->pOutputFile : path, "wb");
    return p->job ? order : 0;
}

BOOL StartPagePrinter(PRINTER *p) { return p && p->job; }

BOOL EndPagePrinter(PRINTER *p) { return p && p->job; }

BOOL WritePrinter(PRINTER *p, const void *bytes, DWORD count, DWORD *written)
{
    *written = 0;
    if (!p || !p->job)
        return 0;
    *written = (DWORD)fwrite(bytes, 1, count, p->job);
    return *written == count;
}

BOOL EndDocPrinter(PRINTER *p)
{
    BOOL ok;
    if (!p || !p->job)
        return 0;
    ok = fclose(p->job) == 0;
    p->job = NULL;
    return ok;
}
