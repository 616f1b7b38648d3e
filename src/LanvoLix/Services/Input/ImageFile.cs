/*
 * Pairs an image stream with its file name as one input object.
 */
namespace LanvoLix.Services.Input
{
    public class ImageFile
    {
        public Stream Image { get; set; }

        public string FileName { get; set; }
    }
}
