using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace VisionCommon
{
    /// <summary>
    /// A field of view; the registries below are keyed by it.
    /// </summary>
    public class FovInfo
    {
    }

    public enum eDisplayType
    {
        Main,
        Sub
    }

    /// <summary>
    /// A FOV's cell in the 2x2 grid of a display type.
    /// </summary>
    public enum eFovUiPos
    {
        LeftTop,
        RightTop,
        LeftBottom,
        RightBottom
    }

    public class MainUiRecipe
    {
        public eDisplayType MainDisplayType { get; set; }
        public eFovUiPos FovUiPos { get; set; }
    }

    public class FovRecipe
    {
        public List<MainUiRecipe> MainUiRecipes { get; set; } = new List<MainUiRecipe>();

        public static (int rowIdx, int colIdx) GetFovUiPosRowCol(eFovUiPos fovUiPos)
        {
            return ((int)fovUiPos / 2, (int)fovUiPos % 2);
        }
    }

    /// <summary>
    /// The FOV recipes that the program has loaded.
    /// </summary>
    public static class VisionRecipeManager
    {
        private static readonly ConcurrentDictionary<FovInfo, FovRecipe> FovRecipes = new ConcurrentDictionary<FovInfo, FovRecipe>();

        public static FovRecipe GetFovRecipe(FovInfo fovInfo)
        {
            return FovRecipes.TryGetValue(fovInfo, out FovRecipe fovRecipe) ? fovRecipe : null;
        }

        public static void SetFovRecipe(FovInfo fovInfo, FovRecipe fovRecipe)
        {
            FovRecipes[fovInfo] = fovRecipe;
        }
    }

    /// <summary>
    /// The camera displays that the program's UI has opened, by FOV and display type.
    /// </summary>
    public static class CameraDisplayManager
    {
        private static readonly ConcurrentDictionary<(FovInfo, eDisplayType), ICameraDisplay> Displays = new ConcurrentDictionary<(FovInfo, eDisplayType), ICameraDisplay>();

        public static ICameraDisplay GetDisplay(FovInfo fovInfo, eDisplayType displayType)
        {
            return Displays.TryGetValue((fovInfo, displayType), out ICameraDisplay display) ? display : null;
        }

        public static void SetDisplay(FovInfo fovInfo, eDisplayType displayType, ICameraDisplay display)
        {
            Displays[(fovInfo, displayType)] = display;
        }
    }

    /// <summary>
    /// Where FOVs stand in the grid of a display type, from their recipes.
    /// </summary>
    public static class ScreenShotUtil
    {
        /// <summary>
        /// The FOV in the smallest row, then column, with its position; (null, default) when no FOV
        /// has a position on that display type.
        /// </summary>
        public static (FovInfo, eFovUiPos) GetLeftTopFovInfo(List<FovInfo> fovInfos, eDisplayType displayType)
        {
            FovInfo leftTopFovInfo = null;
            eFovUiPos leftTopFovUiPos = default;
            foreach (FovInfo fovInfo in fovInfos)
            {
                if (TryGetFovUiPos(fovInfo, displayType, out eFovUiPos fovUiPos) &&
                    (leftTopFovInfo == null || FovRecipe.GetFovUiPosRowCol(fovUiPos).CompareTo(FovRecipe.GetFovUiPosRowCol(leftTopFovUiPos)) < 0))
                {
                    leftTopFovInfo = fovInfo;
                    leftTopFovUiPos = fovUiPos;
                }
            }
            return (leftTopFovInfo, leftTopFovUiPos);
        }

        public static bool HasRightFov(FovInfo leftTopFovInfo, eFovUiPos leftTopFovUiPos, List<FovInfo> fovInfos, eDisplayType displayType)
        {
            return fovInfos.Any(fovInfo => fovInfo != leftTopFovInfo && TryGetFovUiPos(fovInfo, displayType, out eFovUiPos fovUiPos) &&
                                           FovRecipe.GetFovUiPosRowCol(fovUiPos).colIdx > FovRecipe.GetFovUiPosRowCol(leftTopFovUiPos).colIdx);
        }

        public static bool HasBottomFov(FovInfo leftTopFovInfo, eFovUiPos leftTopFovUiPos, List<FovInfo> fovInfos, eDisplayType displayType)
        {
            return fovInfos.Any(fovInfo => fovInfo != leftTopFovInfo && TryGetFovUiPos(fovInfo, displayType, out eFovUiPos fovUiPos) &&
                                           FovRecipe.GetFovUiPosRowCol(fovUiPos).rowIdx > FovRecipe.GetFovUiPosRowCol(leftTopFovUiPos).rowIdx);
        }

        /// <summary>
        /// As SaveScreenShot reads it: the last main UI recipe of that display type wins.
        /// </summary>
        private static bool TryGetFovUiPos(FovInfo fovInfo, eDisplayType displayType, out eFovUiPos fovUiPos)
        {
            MainUiRecipe mainUiRecipe = VisionRecipeManager.GetFovRecipe(fovInfo)?.MainUiRecipes.LastOrDefault(recipe => recipe.MainDisplayType == displayType);
            fovUiPos = mainUiRecipe?.FovUiPos ?? default;
            return mainUiRecipe != null;
        }
    }
}
