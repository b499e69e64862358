/* Stand-in for winspool.drv off Windows, built into libwinspool.Drv.so beside Talrovo.exe: the calls that
   RawPrinterHelper makes. Each document's bytes go to CUPS as a raw job for the named queue (lp -d NAME -o raw). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

typedef struct {
    char *name;
    char *data;
    size_t size;
} printer_t;

int OpenPrinterA(const char *name, printer_t **handle, void *defaults)
{
    printer_t *printer = calloc(1, sizeof *printer);
    printer->name = strdup(name);
    *handle = printer;
    return 1;
}

int StartDocPrinterA(printer_t *printer, int level, void *docInfo)
{
    printer->size = 0;
    return 1;
}

int StartPagePrinter(printer_t *printer)
{
    return 1;
}

int WritePrinter(printer_t *printer, const void *bytes, int count, int *written)
{
    printer->data = realloc(printer->data, printer->size + count);
    memcpy(printer->data + printer->size, bytes, count);
    printer->size += count;
    *written = count;
    return 1;
}

int EndPagePrinter(printer_t *printer)
{
    return 1;
}

/* hands the document to lp on its standard input */
int EndDocPrinter(printer_t *printer)
{
    int pipefd[2];
    if (pipe(pipefd) != 0)
        return 0;
    pid_t pid = fork();
    if (pid == 0) {
        dup2(pipefd[0], 0);
        close(pipefd[0]);
        close(pipefd[1]);
        execlp("lp", "lp", "-s", "-d", printer->name, "-o", "raw", (char *)NULL);
        _exit(127);
    }
    close(pipefd[0]);
    int sent = write(pipefd[1], printer->data, printer->size) == (ssize_t)printer->size;
    close(pipefd[1]);
    int status = 0;
    waitpid(pid, &status, 0);
    printer->size = 0;
    return pid > 0 && sent && WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

int ClosePrinter(printer_t *printer)
{
    free(printer->name);
    free(printer->data);
    free(printer);
    return 1;
}
