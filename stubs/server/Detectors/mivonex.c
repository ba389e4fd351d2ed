/* Stand-in for the vendor detector libraries mivonex_radar and mivonex_irdetect that the
   program's ExternalCall loads; not the real ones: there is no radar and no IR camera. The same
   source is built under both names (NativeDetectors.cs). Each device index keeps the callback it
   was opened with and the detect area it was given; stub_detect (the test's or the host's call)
   reports moving points to an open device's callback, already in its output coordinates, as the
   vendor library does when it sees movement. Calls on a device that is not open fail with -1. */
#include <string.h>

typedef struct { int devId; int *x; int *y; int length; } detectAreaPoints;
typedef void (*pCallbackDetectedMoving)(detectAreaPoints points);

#define DEVICES 8
static pCallbackDetectedMoving callbacks[DEVICES];
static int areas[DEVICES][10];

static int open_device(int index, pCallbackDetectedMoving callback)
{
    if (index < 0 || index >= DEVICES || callback == 0 || callbacks[index] != 0) return -1;
    callbacks[index] = callback;
    return 0;
}

static int close_device(int index)
{
    if (index < 0 || index >= DEVICES || callbacks[index] == 0) return -1;
    callbacks[index] = 0;
    memset(areas[index], 0, sizeof(areas[index]));
    return 0;
}

static int set_area(int index, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int out_width, int out_height)
{
    if (index < 0 || index >= DEVICES || callbacks[index] == 0 || out_width <= 0 || out_height <= 0) return -1;
    int area[10] = { x1, y1, x2, y2, x3, y3, x4, y4, out_width, out_height };
    memcpy(areas[index], area, sizeof(area));
    return 0;
}

int wh_kem_OpenRadarDetectMove(int index, pCallbackDetectedMoving callback) { return open_device(index, callback); }
int wh_kem_CloseRadarDetectMove(int index) { return close_device(index); }
int wh_kem_SetRadarDetectArg(int index, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int w, int h) { return set_area(index, x1, y1, x2, y2, x3, y3, x4, y4, w, h); }
int wh_kem_OpenIrCamDetectMove(int index, pCallbackDetectedMoving callback) { return open_device(index, callback); }
int wh_kem_CloseIrCamDetectMove(int index) { return close_device(index); }
int wh_kem_SetIrCamDetectArg(int index, int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, int w, int h) { return set_area(index, x1, y1, x2, y2, x3, y3, x4, y4, w, h); }

/* The detect area a device was given (10 ints: four corners, output width and height). */
int stub_area(int index, int *out)
{
    if (index < 0 || index >= DEVICES || callbacks[index] == 0) return -1;
    memcpy(out, areas[index], sizeof(areas[index]));
    return 0;
}

/* Points of movement seen by an open device whose area is set; points outside the output size are
   not reported. Answers the number of points handed to the callback, -1 if none could be. */
int stub_detect(int index, int count, const int *xs, const int *ys)
{
    if (index < 0 || index >= DEVICES || callbacks[index] == 0 || areas[index][8] <= 0) return -1;
    int x[64], y[64], n = 0;
    for (int i = 0; i < count && n < 64; i++)
    {
        if (xs[i] < 0 || ys[i] < 0 || xs[i] >= areas[index][8] || ys[i] >= areas[index][9]) continue;
        x[n] = xs[i];
        y[n] = ys[i];
        n++;
    }
    detectAreaPoints points = { index, x, y, n };
    callbacks[index](points);
    return n;
}
