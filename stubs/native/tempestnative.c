/*
 * Stand-in for the Win32 DLLs the client calls (user32, gdi32, msimg32), mapped by the dllmap
 * entries in Tempest.exe.config. Under libgdiplus an HDC from Graphics.GetHdc is the GpGraphics
 * pointer and an HBITMAP from Bitmap.GetHbitmap is a GpBitmap, so the blend is a GDI+ draw.
 * There is no taskbar here: FindWindow finds nothing and the notifier uses its own fallback.
 */
#include <stdlib.h>

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { unsigned char op, flags, alpha, format; } BLENDFUNCTION;
typedef struct { void *bitmap; } MemoryContext;

extern int GdipGetDC(void *graphics, void **hdc);
extern int GdipReleaseDC(void *graphics, void *hdc);
extern int GdipDrawImageRectI(void *graphics, void *image, int x, int y, int width, int height);
extern int GdipDisposeImage(void *image);

void *FindWindow(const void *className, const void *windowName) { return NULL; }

int GetWindowRect(void *window, RECT *rect) { return 0; }

void *CreateCompatibleDC(void *hdc) { return calloc(1, sizeof(MemoryContext)); }

void *SelectObject(void *hdc, void *object)
{
    MemoryContext *context = hdc;
    void *previous = context->bitmap;
    context->bitmap = object;
    return previous;
}

int DeleteObject(void *object) { return GdipDisposeImage(object) == 0; }

int DeleteDC(void *hdc) { free(hdc); return 1; }

int AlphaBlend(void *hdcDest, int xDest, int yDest, int widthDest, int heightDest,
               void *hdcSrc, int xSrc, int ySrc, int widthSrc, int heightSrc, BLENDFUNCTION blend)
{
    MemoryContext *source = hdcSrc;
    void *dc = hdcDest;
    int status;
    if (source == NULL || source->bitmap == NULL)
        return 0;
    /* The graphics is busy while its HDC is out: hand it back, draw, and take it again. */
    GdipReleaseDC(hdcDest, hdcDest);
    status = GdipDrawImageRectI(hdcDest, source->bitmap, xDest, yDest, widthDest, heightDest);
    GdipGetDC(hdcDest, &dc);
    return status == 0;
}
