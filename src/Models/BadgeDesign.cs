/*
 * Carries a badge's width and height in millimeters, plus fan-fold and two-sided flags.
 */
namespace Win32PrintComponent.Models
{
    public class BadgeDesign
    {
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public bool FanFold { get; set; }
        public bool IsTwoSided { get; set; }
    }
}
