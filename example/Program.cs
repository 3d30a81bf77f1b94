using System;
using Aurora.Api.DataType;
using Matrox.MatroxImagingLibrary;
using MilCommon;
using VisionCommon;

/// <summary>
/// Does the host program's part: sets the settings, starts MilEnvironment, and runs the library's
/// jobs on an image that it makes, printing what comes back.
/// </summary>
public static class Program
{
    public static void Main()
    {
        VisionEnv.AuroraEnv.SettingEntry["Equipment"] = new EquipmentInfo { SimulationMode = true };
        VisionEnv.AuroraEnv.SettingEntry[VisionKeys.VisionSettingKey] = new VisionSetting { MilErrPrint = eMilErrPrint.Console };
        MilEnvironment mil = MilEnvironment.Instance;
        Console.WriteLine($"MIL application {mil.Application}, licence valid: {mil.HasValidLicense()}");

        CamConfig camConfig = new CamConfig { ImageSize = new ImageSize { Width = 64, Height = 48, Channel = 1, BitDepth = 8 } };
        MIL_ID image = MIL.M_NULL;
        int result = mil.AllocOriginalImage(camConfig, ref image);
        Console.WriteLine($"AllocOriginalImage: {result}, buffer {image} of {MIL.MbufInquire(image, MIL.M_SIZE_X)}x{MIL.MbufInquire(image, MIL.M_SIZE_Y)}, {MIL.MbufInquire(image, MIL.M_SIZE_BAND)} band(s)");

        // Left half 20, right half 220: one sharp vertical edge.
        byte[] pattern = new byte[64 * 48];
        for (int i = 0; i < pattern.Length; i++)
        {
            pattern[i] = (byte)(i % 64 < 32 ? 20 : 220);
        }
        MilEnvironment.ConvertByteArryToMil(pattern, 64, 48, ref image);
        Console.WriteLine($"Sharpness of the edge pattern: {MilEnvironment.GetSharpness(image)}");
        BrightnessResult brightness = MilEnvironment.GetBrightness(image, new ImagePoint(32, 24));
        Console.WriteLine($"Brightness at ({brightness.ImagePoint.X}, {brightness.ImagePoint.Y}): mean {brightness.Mean}, min {brightness.Min}, max {brightness.Max}");

        camConfig.FlipAndRotation.ImageRotation = eImageRotation.Rotate_90;
        ImageSize rotatedSize = mil.GetImageSize(camConfig);
        Console.WriteLine($"Image size for the camera rotated by 90 degrees: {rotatedSize.Width}x{rotatedSize.Height}");
        Console.WriteLine($"Orange as a MIL colour: 0x{(int)ColorConverter.ConvertColor(eColor.Orange):X8}");

        MIL_ID clone = MilEnvironment.CloneImage(image);
        Console.WriteLine($"CloneImage with no MIL licence: {(clone == MIL.M_NULL ? "refused, M_NULL" : clone.ToString())}");
    }
}
