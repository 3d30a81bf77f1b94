/*
 * Runs MilEnvironment's image helpers on small gray images built by Mil.Gray. The tests pin both
 * the results that work unlicensed and the fallback that each licence-guarded job returns. The
 * last test calls Dispose on the shared instance, then shows that its buffers and systems are
 * still there.
 */
using System;
using System.IO;
using System.Windows;
using Aurora.Api.DataType;
using Matrox.MatroxImagingLibrary;
using VisionCommon;
using Xunit;

namespace MilCommon.Tests
{
    [Collection("Mil")]
    public class ImageTests
    {
        private readonly MilEnvironment _Mil = MilEnvironment.Instance;

        [Fact]
        public void PixelsGoIntoMilAndBitmapsFallBackToTheThumbnail()
        {
            MIL_ID image = Mil.Gray(3, 2, 1, 2, 3, 4, 5, 6);

            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, Mil.Pixels(image, 3, 2));
            // The image size is licence-guarded: unlicensed, nothing is read and no bitmap is made.
            Assert.Empty(MilEnvironment.ConvertMilToByteArry(image));
            // A 160x120 thumbnail comes back both for M_NULL and, unlicensed, for a real image.
            Assert.Equal(new System.Drawing.Size(160, 120), MilEnvironment.ConvertToBitmap(MIL.M_NULL).Size);
            Assert.Equal(new System.Drawing.Size(160, 120), MilEnvironment.ConvertToBitmap(image).Size);
        }

        [Fact]
        public void SharpnessScoresAnEdgeAboveAFlatImage()
        {
            MIL_ID flat = Mil.Gray(4, 2, 90, 90, 90, 90, 90, 90, 90, 90);
            MIL_ID edge = Mil.Gray(4, 2, 0, 0, 200, 200, 0, 0, 200, 200);

            // Eight equal pixels score exactly 0, and the 0 to 200 step between columns scores
            // above that.
            Assert.Equal(0, MilEnvironment.GetSharpness(flat));
            Assert.True(MilEnvironment.GetSharpness(edge) > 0);
            // The crop is licence-guarded, so the cropped image is M_NULL and scores 0.
            Assert.Equal(0, MilEnvironment.GetSharpnessWithCropRoi(edge, new ROI { Left = 1, Top = 0, Width = 2, Height = 1 }));
        }

        [Fact]
        public void BrightnessGivesTheMeanMinAndMaxAtItsPoint()
        {
            MIL_ID image = Mil.Gray(4, 1, 10, 20, 30, 60);

            // The statistics cover the whole image: (10+20+30+60)/4 = 30, min 10 and max 60, and
            // the given point is echoed back.
            BrightnessResult brightness = MilEnvironment.GetBrightness(image, new ImagePoint(1, 2));
            Assert.Equal((1.0, 2.0, 30, 10, 60), (brightness.ImagePoint.X, brightness.ImagePoint.Y, brightness.Mean, brightness.Min, brightness.Max));
            BrightnessResult cropped = MilEnvironment.GetBrightnessWithCropRoi(image, new Rect(0, 0, 2, 1));
            // With a crop rectangle the point becomes its centre, (0+2/2, 0+1/2) = (1, 0.5), while
            // the statistics come back 0, as with the cropped sharpness.
            Assert.Equal((1.0, 0.5, 0, 0, 0), (cropped.ImagePoint.X, cropped.ImagePoint.Y, cropped.Mean, cropped.Min, cropped.Max));
        }

        [Fact]
        public void ColoursMapToMilConstantsRgbValuesAndTheFallback()
        {
            Assert.Equal((MIL_INT)MIL.M_COLOR_CYAN, ColorConverter.ConvertColor(eColor.Teal));
            Assert.Equal((MIL_INT)MIL.M_RGB888(255, 165, 0), ColorConverter.ConvertColor(eColor.Orange));
            // An eColor value with no mapping falls back to pure green.
            Assert.Equal((MIL_INT)MIL.M_RGB888(0, 255, 0), ColorConverter.ConvertColor((eColor)99));
        }

        [Fact]
        public void LicenceGuardedJobsGiveTheirUnlicensedResults()
        {
            MIL_ID image = Mil.Gray(2, 2, 7, 7, 7, 7);
            MIL_ID system = MilEnvironment.GetSystemOfBuffer(image);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");

            // Each guarded call gives M_NULL or ErrorVisionUnknown, and no file is written.
            Assert.Equal(MIL.M_NULL, _Mil.CreateDisplay(IntPtr.Zero, image));
            Assert.Equal(Mil.ErrorVisionUnknown, MilEnvironment.SaveImage(file, image));
            Assert.Equal(Mil.ErrorVisionUnknown, MilEnvironment.SaveImage(file, image, new Rect(0, 0, 1, 1)));
            Assert.False(File.Exists(file));
            Assert.Equal(MIL.M_NULL, MilEnvironment.LoadImage(file, system));
            Assert.Equal(Mil.ErrorVisionUnknown, MilEnvironment.CopyImage(image, image));
            Assert.Equal(MIL.M_NULL, MilEnvironment.CloneImage(image));
            Assert.Equal(MIL.M_NULL, MilEnvironment.GetCompatibleImageBuffer(image));
            Assert.Equal(MIL.M_NULL, MilEnvironment.CropImage(image, new Rect(0, 0, 1, 1)));
            Assert.Equal(MIL.M_NULL, MilEnvironment.ConvertToGray(image));
            Assert.Equal(MIL.M_NULL, MilEnvironment.ConvertGrayToRGB(image, eBoardType.SOL, eBoardSlotPos.Dev0));
            Assert.Equal(0, MilEnvironment.GetImageSize(image).Width);
            MilEnvironment.ClearImage(image);
            Assert.Equal(Mil.ErrorVisionUnknown, MilEnvironment.FreeImage(image));
            // After Dispose, the pixels can still be read and the G2S system at Dev0 still counts
            // as allocated.
            _Mil.Dispose();

            Assert.Equal(new byte[] { 7, 7, 7, 7 }, Mil.Pixels(image, 2, 2));
            Assert.True(_Mil.IsSysAllocated(eBoardType.G2S, eBoardSlotPos.Dev0));
        }
    }
}
