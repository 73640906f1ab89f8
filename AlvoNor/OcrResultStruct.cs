/*
 * One recognized word and the rectangle the OCR engine reported for it.
 */
using System.Windows;

namespace AlvoNor
{
    public class OcrResultStruct
    {
        public string resultString;
        public Rect resultRect;
    }
}
