// Stands in for FFImageLoading.Transformations: the transformations the app sets, kept as plain settings (nothing is drawn).
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class TintTransformation : ITransformation
    {
        public string HexColor { get; set; }
        public bool EnableSolidColor { get; set; }
        public string Key => "TintTransformation," + HexColor + "," + EnableSolidColor;
    }

    public class RoundedTransformation : ITransformation
    {
        public double Radius { get; set; }
        public double CropWidthRatio { get; set; } = 1d;
        public double CropHeightRatio { get; set; } = 1d;
        public double BorderSize { get; set; }
        public string BorderHexColor { get; set; }
        public string Key => "RoundedTransformation," + Radius + "," + CropWidthRatio + "," + CropHeightRatio + "," + BorderSize + "," + BorderHexColor;
    }
}
