/*
 * Resizes encoded image bytes to a given size or longest side.
 */
namespace IxriLia.App.Interfaces
{
    public interface IImageResizer
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);
        byte[] ResizeImage(byte[] imageData, int longestLength);
    }
}
