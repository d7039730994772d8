/*
 * Stands in for the Windows print spooler (winspool.drv) on Linux, built as libwinspool.drv.so
 * beside IO_Printing. It holds the entry points IO_Printing (007) declares and the EnumPrintersW
 * that System.Drawing's PrinterSettings.InstalledPrinters calls.
 *
 * The printers are the folders under the directory named by the environment variable
 * WINSPOOL_DIR. A document becomes one file job<NNNNNN> in its printer's folder holding exactly
 * the bytes written, and shows up there whole once EndDocPrinter closes it. Failures return
 * FALSE/0 and leave the reason in errno.
 */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define ERROR_INSUFFICIENT_BUFFER 122

typedef int32_t BOOL;
typedef uint16_t WCHAR;

typedef struct { WCHAR *pDocName, *pOutputFile, *pDatatype; } DOC_INFO_1W;
typedef struct { WCHAR *pPrinterName, *pServerName; uint32_t Attributes; } PRINTER_INFO_4W;

typedef struct {
	char Folder[4096];
	char TempFile[4200];
	FILE *Job;
} Printer;

/* UTF-16 from .NET to UTF-8 (names are plain folder names; surrogate pairs are kept whole). */
static void FromWide(const WCHAR *In, char *Out, size_t Size) {
	size_t o = 0;
	for (; In && *In && o + 4 < Size; In++) {
		uint32_t c = *In;
		if (c >= 0xD800 && c < 0xDC00 && In[1] >= 0xDC00 && In[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++In - 0xDC00);
		if (c < 0x80) Out[o++] = c;
		else if (c < 0x800) { Out[o++] = 0xC0 | c >> 6; Out[o++] = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { Out[o++] = 0xE0 | c >> 12; Out[o++] = 0x80 | (c >> 6 & 0x3F); Out[o++] = 0x80 | (c & 0x3F); }
		else { Out[o++] = 0xF0 | c >> 18; Out[o++] = 0x80 | (c >> 12 & 0x3F); Out[o++] = 0x80 | (c >> 6 & 0x3F); Out[o++] = 0x80 | (c & 0x3F); }
	}
	Out[o] = 0;
}

/* UTF-8 to UTF-16; returns the number of WCHARs written, with the terminating zero. */
static size_t ToWide(const char *In, WCHAR *Out) {
	size_t o = 0;
	const unsigned char *s = (const unsigned char *)In;
	while (*s) {
		uint32_t c = *s++;
		int More = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (More) c &= 0x3F >> More;
		while (More-- && (*s & 0xC0) == 0x80) c = c << 6 | (*s++ & 0x3F);
		if (c >= 0x10000) {
			if (Out) { Out[o] = 0xD800 + ((c - 0x10000) >> 10); Out[o + 1] = 0xDC00 + ((c - 0x10000) & 0x3FF); }
			o += 2;
		} else {
			if (Out) Out[o] = c;
			o++;
		}
	}
	if (Out) Out[o] = 0;
	return o + 1;
}

static int ComparePrinters(const void *A, const void *B) {
	return strcmp(*(char *const *)A, *(char *const *)B);
}

/* The printer folders under WINSPOOL_DIR, sorted by name. */
static size_t ListPrinters(char ***Names) {
	const char *Spool = getenv("WINSPOOL_DIR");
	DIR *Dir = Spool ? opendir(Spool) : NULL;
	size_t Count = 0;
	*Names = NULL;
	if (!Dir) return 0;
	for (struct dirent *Entry; (Entry = readdir(Dir));) {
		char Path[4096];
		struct stat Info;
		if (Entry->d_name[0] == '.') continue;
		snprintf(Path, sizeof Path, "%s/%s", Spool, Entry->d_name);
		if (stat(Path, &Info) || !S_ISDIR(Info.st_mode)) continue;
		*Names = realloc(*Names, (Count + 1) * sizeof(char *));
		(*Names)[Count++] = strdup(Entry->d_name);
	}
	closedir(Dir);
	qsort(*Names, Count, sizeof(char *), ComparePrinters);
	return Count;
}

EXPORT BOOL EnumPrintersW(uint32_t Flags, WCHAR *Name, uint32_t Level, uint8_t *pPrinterEnum, uint32_t cbBuf, uint32_t *pcbNeeded, uint32_t *pcReturned) {
	char **Names;
	size_t Count, Needed, i;
	(void)Flags;
	(void)Name;
	if (Level != 4) { errno = EINVAL; return 0; }
	Count = ListPrinters(&Names);
	Needed = Count * sizeof(PRINTER_INFO_4W);
	for (i = 0; i < Count; i++) Needed += ToWide(Names[i], NULL) * sizeof(WCHAR);
	*pcbNeeded = Needed;
	*pcReturned = 0;
	if (Needed > cbBuf || (Needed && !pPrinterEnum)) {
		for (i = 0; i < Count; i++) free(Names[i]);
		free(Names);
		errno = ERROR_INSUFFICIENT_BUFFER;
		return 0;
	}
	/* The records come first, the names they point at after them, as the spooler lays them out. */
	PRINTER_INFO_4W *Info = (PRINTER_INFO_4W *)pPrinterEnum;
	WCHAR *Strings = (WCHAR *)(Info + Count);
	for (i = 0; i < Count; i++) {
		Info[i].pPrinterName = Strings;
		Info[i].pServerName = NULL;
		Info[i].Attributes = 0x40; /* PRINTER_ATTRIBUTE_LOCAL */
		Strings += ToWide(Names[i], Strings);
		free(Names[i]);
	}
	free(Names);
	*pcReturned = Count;
	return 1;
}

EXPORT BOOL OpenPrinter(WCHAR *pPrinterName, Printer **phPrinter, int32_t pDefault) {
	const char *Spool = getenv("WINSPOOL_DIR");
	char Name[1024];
	struct stat Info;
	(void)pDefault;
	FromWide(pPrinterName, Name, sizeof Name);
	if (!Spool || !Name[0] || Name[0] == '.' || strchr(Name, '/')) { errno = ENOENT; return 0; }
	Printer *Handle = calloc(1, sizeof(Printer));
	snprintf(Handle->Folder, sizeof Handle->Folder, "%s/%s", Spool, Name);
	if (stat(Handle->Folder, &Info) || !S_ISDIR(Info.st_mode)) {
		free(Handle);
		errno = ENOENT;
		return 0;
	}
	*phPrinter = Handle;
	return 1;
}

EXPORT uint32_t StartDocPrinter(Printer *hPrinter, uint32_t Level, DOC_INFO_1W *pDocInfo) {
	static uint32_t Jobs;
	(void)pDocInfo;
	if (!hPrinter || hPrinter->Job || Level != 1) { errno = EINVAL; return 0; }
	snprintf(hPrinter->TempFile, sizeof hPrinter->TempFile, "%s/.job-XXXXXX", hPrinter->Folder);
	int File = mkstemp(hPrinter->TempFile);
	if (File < 0 || !(hPrinter->Job = fdopen(File, "wb"))) return 0;
	return ++Jobs;
}

EXPORT BOOL StartPagePrinter(Printer *hPrinter) {
	if (!hPrinter || !hPrinter->Job) { errno = EINVAL; return 0; }
	return 1;
}

EXPORT BOOL WritePrinter(Printer *hPrinter, const void *pBuf, int32_t cbBuf, int32_t *pcWritten) {
	if (!hPrinter || !hPrinter->Job || cbBuf < 0) { errno = EINVAL; return 0; }
	*pcWritten = fwrite(pBuf, 1, cbBuf, hPrinter->Job);
	return *pcWritten == cbBuf;
}

EXPORT BOOL EndPagePrinter(Printer *hPrinter) {
	return StartPagePrinter(hPrinter);
}

/* Closes the document and gives it the first free job<NNNNNN> name of its folder. */
EXPORT BOOL EndDocPrinter(Printer *hPrinter) {
	char Path[4200];
	if (!hPrinter || !hPrinter->Job) { errno = EINVAL; return 0; }
	int Failed = fclose(hPrinter->Job) != 0;
	hPrinter->Job = NULL;
	for (unsigned Number = 1; !Failed; Number++) {
		snprintf(Path, sizeof Path, "%s/job%06u", hPrinter->Folder, Number);
		if (link(hPrinter->TempFile, Path) == 0) break;
		if (errno != EEXIST) Failed = 1;
	}
	int Error = errno;
	unlink(hPrinter->TempFile);
	errno = Error;
	return !Failed;
}

EXPORT BOOL ClosePrinter(Printer *hPrinter) {
	if (!hPrinter) { errno = EINVAL; return 0; }
	/* A document left open is dropped, not printed. */
	if (hPrinter->Job) {
		fclose(hPrinter->Job);
		unlink(hPrinter->TempFile);
	}
	free(hPrinter);
	return 1;
}
