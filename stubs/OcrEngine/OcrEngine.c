/*
 * Stand-in for the native OCR engine OcrEngine.dll, which is outside code that can't be had.
 * It exports the one function AlvoNor calls and does the work by handing on to Tesseract
 * (English), with leptonica reading the image file. Only the word whose box holds the point is
 * returned, as one record in the layout that Ocr.StartRecog parses.
 *
 * Build here:  gcc -shared -fPIC -o libOcrEngine.so OcrEngine.c $(pkg-config --cflags --libs tesseract lept)
 */
#include <stddef.h>
#include <tesseract/capi.h>
#include <leptonica/allheaders.h>

#ifdef _WIN32
#define OCRENGINE_API __declspec(dllexport)
#define OCRENGINE_CALL __stdcall
#else
#define OCRENGINE_API __attribute__((visibility("default")))
#define OCRENGINE_CALL
#endif

/* Units that follow the word in a record: 0x0000, then 0xFFFF 0xFFFE to end the list. */
#define RECORD_TAIL 3
#define RECORD_HEAD 4

/*
 * Converts UTF-8 text to UTF-16 units, at most max units; a character that would not fit whole is
 * left out. Returns the number of units written.
 */
static int Utf8ToUtf16(const unsigned char *text, unsigned short *out, int max)
{
    int n = 0;

    while (*text != 0)
    {
        unsigned long code;
        int extra;

        if (*text < 0x80)
        {
            code = *text;
            extra = 0;
        }
        else if ((*text & 0xE0) == 0xC0)
        {
            code = *text & 0x1F;
            extra = 1;
        }
        else if ((*text & 0xF0) == 0xE0)
        {
            code = *text & 0x0F;
            extra = 2;
        }
        else
        {
            code = *text & 0x07;
            extra = 3;
        }
        text++;

        for (; extra > 0 && (*text & 0xC0) == 0x80; extra--, text++)
        {
            code = (code << 6) | (*text & 0x3F);
        }

        if (code >= 0x10000)
        {
            if (n + 2 > max)
            {
                break;
            }
            code -= 0x10000;
            out[n++] = (unsigned short)(0xD800 | (code >> 10));
            out[n++] = (unsigned short)(0xDC00 | (code & 0x3FF));
        }
        else
        {
            if (n + 1 > max)
            {
                break;
            }
            out[n++] = (unsigned short)code;
        }
    }
    return n;
}

/*
 * Recognises the words of the image file and writes the one whose box holds (x, y): left, top,
 * right, bottom, the word, 0x0000, 0xFFFF, 0xFFFE, within nResultSize 16-bit units. Returns 1, or
 * 0 with nothing written when the file can't be read or no word holds the point. RotationAngle,
 * method, bInterp, Mode and pFirstRect are accepted and left unused.
 */
OCRENGINE_API int OCRENGINE_CALL GetWordByCoordinate_File_Scaneye(
    const char *szFilename, short RotationAngle, short x, short y, short method, int bInterp,
    unsigned int Mode, unsigned short *pResult, int nResultSize, void *pFirstRect)
{
    TessBaseAPI *api;
    TessResultIterator *words;
    PIX *image;
    int found = 0;

    (void)RotationAngle; (void)method; (void)bInterp; (void)Mode; (void)pFirstRect;

    if (szFilename == NULL || pResult == NULL || nResultSize < RECORD_HEAD + 1 + RECORD_TAIL)
    {
        return 0;
    }

    image = pixRead(szFilename);
    if (image == NULL)
    {
        return 0;
    }

    api = TessBaseAPICreate();
    if (TessBaseAPIInit3(api, NULL, "eng") == 0)
    {
        TessBaseAPISetImage2(api, image);
        if (TessBaseAPIRecognize(api, NULL) == 0)
        {
            words = TessBaseAPIGetIterator(api);
            if (words != NULL)
            {
                do
                {
                    TessPageIterator *box = TessResultIteratorGetPageIterator(words);
                    int left, top, right, bottom;
                    char *text;
                    int length;

                    if (!TessPageIteratorBoundingBox(box, RIL_WORD, &left, &top, &right, &bottom) ||
                        x < left || x >= right || y < top || y >= bottom)
                    {
                        continue;
                    }

                    text = TessResultIteratorGetUTF8Text(words, RIL_WORD);
                    if (text == NULL)
                    {
                        continue;
                    }

                    pResult[0] = (unsigned short)left;
                    pResult[1] = (unsigned short)top;
                    pResult[2] = (unsigned short)right;
                    pResult[3] = (unsigned short)bottom;
                    length = Utf8ToUtf16((const unsigned char *)text, pResult + RECORD_HEAD,
                                         nResultSize - RECORD_HEAD - RECORD_TAIL);
                    pResult[RECORD_HEAD + length] = 0x0000;
                    pResult[RECORD_HEAD + length + 1] = 0xFFFF;
                    pResult[RECORD_HEAD + length + 2] = 0xFFFE;
                    TessDeleteText(text);
                    found = 1;
                    break;
                } while (TessResultIteratorNext(words, RIL_WORD));
                TessResultIteratorDelete(words);
            }
        }
        TessBaseAPIEnd(api);
    }
    TessBaseAPIDelete(api);
    pixDestroy(&image);

    return found;
}
