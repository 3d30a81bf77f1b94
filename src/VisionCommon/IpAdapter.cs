using System.Collections.Generic;
using System.Windows;
using Aurora.Api.DataType;

namespace VisionCommon
{
    /// <summary>
    /// Hands the image environment to the rest of the program; MilEnvironment sets it when it starts.
    /// </summary>
    public class IpAdapter
    {
        public static IpAdapter Instance { get; } = new IpAdapter();

        public IIpEnvironment IpEnvironment { get; set; }
    }

    public interface IIpEnvironment
    {
        void ClearImage(object image);
        int FreeImage(object image);
        int SaveImage(string filePath, object image);
        object LoadImage(string filePath, eBoardType boardType, eBoardSlotPos boardSlotPos);
        ImageSize GetImageSize(object image);
        ImagePoint GetImageCenter(object image);
        bool ImageSizeEquals(ImageSize imageSize1, ImageSize imageSize2);
        int GetSharpnessWithCropRoi(object image, Rect cropRoi);
        int GetSharpnessWithCropRoi(object image, ROI cropRoi);
        int SaveScreenShot(string filePath, List<FovInfo> fovInfos, eDisplayType displayType, object image = null);
        bool IsFlipEnabled(CamConfig camConfig);
        bool IsRotationEnabled(CamConfig camConfig);
        bool IsHeightLongerThanWidth(CamConfig camConfig);
    }

    /// <summary>
    /// A camera display of the program's UI.
    /// </summary>
    public interface ICameraDisplay
    {
    }
}
