/*
 * Prepares the shared MilEnvironment for the "Mil" test collection and gives the tests small
 * helpers. The settings go into VisionEnv.AuroraEnv.SettingEntry under their keys before
 * MilEnvironment.Instance is first touched. The helpers build camera configs and gray images,
 * capture console output, and read MIL buffers back for asserts.
 */
using System;
using System.IO;
using Aurora.Api.DataType;
using Matrox.MatroxImagingLibrary;
using MilCommon;
using VisionCommon;
using Xunit;

namespace MilCommon.Tests
{
    /// <summary>
    /// Does what the host program does before it starts the library: sets the equipment (language,
    /// simulation mode), then starts MilEnvironment once for every test.
    /// </summary>
    public class MilFixture
    {
        public MilFixture()
        {
            Mil.SetEquipment(simulationMode: true);
            Mil.SetErrPrint(eMilErrPrint.Off);
            _ = MilEnvironment.Instance;
        }
    }

    [CollectionDefinition("Mil")]
    public class MilCollection : ICollectionFixture<MilFixture>
    {
    }

    public static class Mil
    {
        /// <summary>
        /// This is the code every failing MilEnvironment call is expected to return in these tests.
        /// </summary>
        public const int ErrorVisionUnknown = -1000000;
        public const string Language = "de-DE";

        public static void SetEquipment(bool simulationMode)
        {
            VisionEnv.AuroraEnv.SettingEntry["Equipment"] = new EquipmentInfo { Language = Language, SimulationMode = simulationMode };
        }

        public static void SetErrPrint(eMilErrPrint milErrPrint)
        {
            VisionEnv.AuroraEnv.SettingEntry[VisionKeys.VisionSettingKey] = new VisionSetting { MilErrPrint = milErrPrint };
        }

        /// <summary>
        /// Console.Out is restored in finally, so a throwing action does not leave later output
        /// redirected; the exception then propagates and nothing is returned.
        /// </summary>
        public static string ConsoleOf(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        public static CamConfig Cam(int width, int height, int channel)
        {
            // Every image is 8-bit, and all other CamConfig fields keep their defaults, so flip
            // and rotation start disabled.
            return new CamConfig { ImageSize = new ImageSize { Width = width, Height = height, Channel = channel, BitDepth = 8 } };
        }

        /// <summary>
        /// A one-band camera image holding the given pixels, row by row.
        /// </summary>
        public static MIL_ID Gray(int width, int height, params byte[] pixels)
        {
            MIL_ID image = MIL.M_NULL;
            // Allocation must return 0 before the pixels are written, and the pixels are expected
            // to number width*height.
            Assert.Equal(0, MilEnvironment.Instance.AllocOriginalImage(Cam(width, height, 1), ref image));
            MilEnvironment.ConvertByteArryToMil(pixels, width, height, ref image);
            return image;
        }

        public static void AssertBuffer(object image, int width, int height, int bands)
        {
            // Size X, size Y and band count are compared as one array, so a mismatch shows all
            // three.
            Assert.Equal(new[] { width, height, bands }, new[] { (int)MIL.MbufInquire((MIL_ID)image, MIL.M_SIZE_X), (int)MIL.MbufInquire((MIL_ID)image, MIL.M_SIZE_Y), (int)MIL.MbufInquire((MIL_ID)image, MIL.M_SIZE_BAND) });
        }

        public static byte[] Pixels(MIL_ID image, int width, int height)
        {
            // This reads one byte per pixel from the origin, so it suits only one-band 8-bit
            // buffers.
            byte[] pixels = new byte[width * height];
            MIL.MbufGet2d(image, 0, 0, width, height, pixels);
            return pixels;
        }
    }
}
