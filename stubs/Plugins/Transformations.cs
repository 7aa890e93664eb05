// Stand-in for Xamarin.FFImageLoading.Transformations 2.4: the transformations only hold their arguments, since
// there is no renderer here to apply them.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CropTransformation : ITransformation
    {
        public CropTransformation(double zoomFactor, double xOffset, double yOffset, double cropWidthRatio, double cropHeightRatio)
        {
            ZoomFactor = zoomFactor;
            XOffset = xOffset;
            YOffset = yOffset;
            CropWidthRatio = cropWidthRatio;
            CropHeightRatio = cropHeightRatio;
        }

        public double ZoomFactor { get; }
        public double XOffset { get; }
        public double YOffset { get; }
        public double CropWidthRatio { get; }
        public double CropHeightRatio { get; }
    }

    public class RoundedTransformation : ITransformation
    {
        public RoundedTransformation(double radius)
        {
            Radius = radius;
        }

        public double Radius { get; }
    }
}
