/*
 * Tests the start-up of the MIL environment singleton, how the vision error-print setting changes
 * the way MIL reports errors, and how the IpEnvironment registered with IpAdapter passes calls on
 * to MilEnvironment. The tests read the state that the singleton leaves behind: the adapter, the
 * UI culture, the MIL application and the licence check.
 */
using System;
using System.Windows;
using Aurora.Api.DataType;
using Matrox.MatroxImagingLibrary;
using VisionCommon;
using Xunit;

namespace MilCommon.Tests
{
    [Collection("Mil")]
    public class StartTests
    {
        [Fact]
        public void StartRegistersTheAdapterAppliesTheLanguageAndFindsNoLicence()
        {
            // The asserts below check the state that this singleton leaves behind.
            MilEnvironment mil = MilEnvironment.Instance;

            Assert.IsType<IpEnvironment>(IpAdapter.Instance.IpEnvironment);
            Assert.Equal(Mil.Language, VisionCommonUI.Resources.StrTokens.Culture.Name);
            Assert.NotEqual(MIL.M_NULL, mil.Application);
            Assert.False(mil.HasValidLicense());
        }

        [Fact]
        public void ChangingTheVisionSettingReappliesTheMilErrorMode()
        {
            // The finally block sets Off again, so a test that fails midway leaves no thrown
            // errors or console output behind for later tests.
            try
            {
                // In Monitor mode, asking for the sharpness of an M_NULL image ends in a
                // MILException.
                Mil.SetErrPrint(eMilErrPrint.Monitor);
                Assert.Throws<MILException>(() => MilEnvironment.GetSharpness(MIL.M_NULL));

                // In Console mode, the same error is written as text holding "MIL error" and is
                // not thrown.
                Mil.SetErrPrint(eMilErrPrint.Console);
                Assert.Contains("MIL error", Mil.ConsoleOf(() => MilEnvironment.GetSharpness(MIL.M_NULL)));

                Mil.SetErrPrint(eMilErrPrint.Off);
                // In Off mode, nothing is printed and the call gives 0.
                Assert.Equal("", Mil.ConsoleOf(() => Assert.Equal(0, MilEnvironment.GetSharpness(MIL.M_NULL))));
            }
            finally
            {
                Mil.SetErrPrint(eMilErrPrint.Off);
            }
        }

        [Fact]
        public void TheIpEnvironmentForwardsToMilEnvironment()
        {
            IIpEnvironment ipEnvironment = IpAdapter.Instance.IpEnvironment;
            CamConfig camConfig = Mil.Cam(8, 4, 1);
            // Only the rotation is set, so the flip check below is expected to be false while the
            // rotation check is true.
            camConfig.FlipAndRotation.ImageRotation = eImageRotation.Rotate_270;
            MIL_ID image = Mil.Gray(4, 1, 0, 255, 0, 255);

            Assert.False(ipEnvironment.IsFlipEnabled(camConfig));
            Assert.True(ipEnvironment.IsRotationEnabled(camConfig));
            Assert.True(ipEnvironment.IsHeightLongerThanWidth(camConfig));
            Assert.True(ipEnvironment.ImageSizeEquals(camConfig.ImageSize, Mil.Cam(8, 4, 1).ImageSize));
            // The image calls are licence-guarded, and so give their unlicensed results.
            Assert.Equal(0, ipEnvironment.GetImageSize(image).Width);
            Assert.Equal(0, ipEnvironment.GetSharpnessWithCropRoi(image, new Rect(0, 0, 2, 1)));
            Assert.Equal(Mil.ErrorVisionUnknown, ipEnvironment.FreeImage(image));
            Assert.Equal(0.0, ipEnvironment.GetImageCenter(image).X);
            // The argument is cast to an image id, so a string throws InvalidCastException even
            // without a licence.
            Assert.Throws<InvalidCastException>(() => ipEnvironment.SaveImage("image.png", "not an image"));
        }
    }
}
