/*
 * Declares one call that takes an image path to preview.
 */
namespace MobileInventory.Services
{
    public interface IPreviewPhoto
    {
		void PreviewPhoto(string imagePath);
	}
}
