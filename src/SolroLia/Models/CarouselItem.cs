namespace SolroLia.Models
{
    /// <summary>
    /// One landing-page carousel slide: an image and two caption lines.
    /// </summary>
    public class CarouselItem
    {
        public string ImageSource { get; set; }
        public string TextLine1 { get; set; }
        public string TextLine2 { get; set; }
    }
}
