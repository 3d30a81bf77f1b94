/*
 * Declares a drawing and identifier contract for camera displays, plus fixed integer option sets
 * for colour, speed, polarity, accuracy, detail level and model shape. Every drawing method on the
 * interface returns an int.
 */
using Matrox.MatroxImagingLibrary;
using VisionCommon;
using Aurora.Api.DataType;
using System.Collections.Generic;

namespace MilCommon;

public interface IMilCameraDisplay : ICameraDisplay
{
    MIL_ID GetImage();
    int FitImage(ImageSize imageSize);
    MIL_ID GetMilDisplayId();
    MIL_ID GetGraphicContextId();
    MIL_ID GetGraphicListId();
    int AddPatternEdge(MIL_ID resultContextId, ROI roi);
    int AddCross(Cross cross, MIL_INT color);
    int AddCrosses(List<Cross> crosses, MIL_INT color);
    int AddLine(MIL_INT color, Line<ImagePoint> line, bool isEditable);
    int AddLines(MIL_INT color, List<Line<ImagePoint>> lines);
    int AddVectors(MIL_INT color, List<Line<ImagePoint>> lines, bool drawTail);
    /// <summary>
    /// Overloaded: this form draws a list of find ROIs, the next a single ROI.
    /// </summary>
    int AddPatternResultFindRoi(MIL_INT color, List<ROI> findRois);
    int AddPatternResultFindRoi(MIL_INT color, ROI findRoi);
    int AddPatternResultDots(MIL_INT color, List<ImagePoint> dots);
}

public enum eMilForegroundColor
{
    /// <summary>
    /// Default has the same value in all five option enums that define it, and Any matches between
    /// colour and polarity.
    /// </summary>
    Default = 268435456,
    Black = 256,
    White = 128,
    Any = 285212672
}

public enum eMilSpeed
{
    Default = 268435456,
    Low = 1,
    Medium = 2,
    High = 3,
    VeryHigh = 4
}

public enum eMilPolarity
{
    Default = 268435456,
    /// <summary>
    /// Same is the only negative value in these enums.
    /// </summary>
    Same = -1,
    Reverse = 4,
    SameReverse = 5,
    Any = 285212672
}

public enum eMilAccuracy
{
    Default = 268435456,
    Low = 1,
    Medium = 2,
    High = 3,
}

public enum eMilDetailLevel
{
    Default = 268435456,
    Medium = 2,
    High = 3,
    VeryHigh = 4
}

/// <summary>
/// Unlike the other enums, this one has no Default member.
/// </summary>
public enum eModelType
{
    Circle = 8,
    Ellipse = 16,
    Square = 32,
    Rectangle = 64,
    Diamond = 32768,
    Cross = 8192,
    Triangle = 65536,
    Ring = 256,
}
