/*
 * Capture output formats; CaptureInfo reads each name as an INI section.
 */
namespace Norroza.Capture
{
    public enum CaptureType
    {
        None,
        BMP,
        EMF,
        JPEG,
        PDF,
        PNG,
        SWF,
        TXT,
        TIFF
    }
}
