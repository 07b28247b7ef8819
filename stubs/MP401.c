/* Stand-in for the MP401 I/O card and its driver MP401.dll (a device that this machine lacks).
   Cards answer at positions 0 to n-1, n from the environment variable MP401_CARDS (1 when unset);
   a handle is the card's position. The input port is read as a decimal number from mp401-<pos>.di
   in the current folder (missing or unreadable: 255, all inputs high); the output port is written
   to mp401-<pos>.do and told on stderr. */
#include <stdio.h>
#include <stdlib.h>

int MP401_OPEN(int pos)
{
    const char *cards = getenv("MP401_CARDS");
    int count = cards ? atoi(cards) : 1;
    return (pos >= 0 && pos < count) ? pos : -1;
}

void MP401_CLOSE(int hDevice)
{
    fprintf(stderr, "MP401 %d CLOSE\n", hDevice);
}

void MP401_DO(int hDevice, int port)
{
    char name[32];
    FILE *f;
    sprintf(name, "mp401-%d.do", hDevice);
    if ((f = fopen(name, "w")) != NULL) {
        fprintf(f, "%d\n", port);
        fclose(f);
    }
    fprintf(stderr, "MP401 %d DO %d\n", hDevice, port);
}

int MP401_DI(int hDevice)
{
    char name[32];
    int port = 255;
    FILE *f;
    sprintf(name, "mp401-%d.di", hDevice);
    if ((f = fopen(name, "r")) != NULL) {
        if (fscanf(f, "%d", &port) != 1) port = 255;
        fclose(f);
    }
    return port;
}
