using System.Collections.Generic;
using Aurora.Api.DataType;

namespace VisionCommon
{
    public class CamConfig
    {
        public ImageSize ImageSize { get; set; } = new ImageSize();
        public CamConnConfig CamConnConfig { get; set; } = new CamConnConfig();
        public double ImageSizeRatioX { get; set; } = 1.0;
        public double ImageSizeRatioY { get; set; } = 1.0;
        public ChildImage ChildImage { get; set; } = new ChildImage();
        public FlipAndRotation FlipAndRotation { get; set; } = new FlipAndRotation();
    }

    public class CamConnConfig
    {
        public eBoardType BoardType { get; set; }
        public eBoardSlotPos BoardSlotPos { get; set; }
    }

    /// <summary>
    /// The FOV frames stacked in a grid of ColCnt x RowCnt frames; PosIdx is a frame's slot.
    /// </summary>
    public class ChildImage
    {
        public List<ChildBufRowCol> ChildBufRowCols { get; set; } = new List<ChildBufRowCol>();
        public int ColCnt { get; set; }
        public int RowCnt { get; set; }
    }

    public class ChildBufRowCol
    {
        public int ColIdx { get; set; }
        public int RowIdx { get; set; }
        public int PosIdx { get; set; }
    }

    public class FlipAndRotation
    {
        public eImageFlip ImageFlip { get; set; }
        public eImageRotation ImageRotation { get; set; }
        public double ImageRotationOffset { get; set; }
    }

    public enum eImageFlip
    {
        None,
        Horizontal,
        Vertical,
        Both
    }

    public enum eImageRotation
    {
        None,
        Rotate_90,
        Rotate_180,
        Rotate_270
    }

    /// <summary>
    /// Frame grabber boards; Other stands for every board with no dedicated MIL system descriptor.
    /// </summary>
    public enum eBoardType
    {
        G2S,
        SOL,
        FBG,
        VID,
        Other
    }

    /// <summary>
    /// The board's device number.
    /// </summary>
    public enum eBoardSlotPos
    {
        Dev0 = 0,
        Dev1 = 1,
        Dev2 = 2,
        Dev3 = 3
    }

    public enum eColor
    {
        Red,
        Lime,
        Maroon,
        Blue,
        LightGray,
        Gray,
        DarkGray,
        Magenta,
        Purple,
        Orange,
        Black,
        Yellow,
        Teal
    }

    public class BrightnessResult
    {
        public ImagePoint ImagePoint { get; }
        public int Mean { get; }
        public int Min { get; }
        public int Max { get; }

        public BrightnessResult(ImagePoint imagePoint, int mean, int min, int max)
        {
            ImagePoint = imagePoint;
            Mean = mean;
            Min = min;
            Max = max;
        }
    }
}
