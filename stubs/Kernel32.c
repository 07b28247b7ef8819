/* Stand-in for the PC speaker behind Kernel32.dll's Beep (a device that this machine lacks):
   tells the tone on stderr and takes as long as the tone would. */
#include <stdio.h>
#include <unistd.h>

int Beep(int freq, int duration)
{
    fprintf(stderr, "Beep %d Hz %d ms\n", freq, duration);
    usleep(duration * 1000);
    return 1;
}
