/*
 * Tests the screenshot grid helpers and the licence-guarded overlay and save paths of the MIL
 * environment. Fov builds a FovInfo whose recipe holds one UI entry per display and position pair,
 * and registers a display double under Main that is backed by a 2×1 grey image with pixels 5 and
 * 6. The grid test checks which FOV is taken as the top-left of a display's grid and whether
 * neighbours lie to its right or below. The second test checks that, with no licence, the overlay
 * and screenshot calls make nothing and report failure.
 */
using System.Collections.Generic;
using System.IO;
using Aurora.Api.DataType;
using Matrox.MatroxImagingLibrary;
using VisionCommon;
using Xunit;

namespace MilCommon.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so the shared MIL environment and the
    /// static managers are never used by two tests at once.
    /// </summary>
    [Collection("Mil")]
    public class ScreenShotTests
    {
        /// <summary>
        /// Stands for the display control of the program's UI: it hands out its image and graphic list.
        /// </summary>
        private class DisplayDouble : IMilCameraDisplay
        {
            /// <summary>
            /// Set by Fov and read back by the tests to check that the source pixels stay
            /// unchanged.
            /// </summary>
            public MIL_ID Image;
            public MIL_ID GetImage() => Image;
            /// <summary>
            /// The graphic list id is the image id itself, so any overlay call works on that same
            /// buffer.
            /// </summary>
            public MIL_ID GetGraphicListId() => Image;
            /// <summary>
            /// This and the drawing members below do nothing and report 0.
            /// </summary>
            public int FitImage(ImageSize imageSize) => 0;
            public MIL_ID GetMilDisplayId() => MIL.M_NULL;
            public MIL_ID GetGraphicContextId() => MIL.M_NULL;
            public int AddPatternEdge(MIL_ID resultContextId, ROI roi) => 0;
            public int AddCross(Cross cross, MIL_INT color) => 0;
            public int AddCrosses(List<Cross> crosses, MIL_INT color) => 0;
            public int AddLine(MIL_INT color, Line<ImagePoint> line, bool isEditable) => 0;
            public int AddLines(MIL_INT color, List<Line<ImagePoint>> lines) => 0;
            public int AddVectors(MIL_INT color, List<Line<ImagePoint>> lines, bool drawTail) => 0;
            public int AddPatternResultFindRoi(MIL_INT color, List<ROI> findRois) => 0;
            public int AddPatternResultFindRoi(MIL_INT color, ROI findRoi) => 0;
            public int AddPatternResultDots(MIL_INT color, List<ImagePoint> dots) => 0;
        }

        /// <summary>
        /// Each tuple becomes one MainUiRecipe entry, so a FOV can hold entries for both Main and
        /// Sub.
        /// </summary>
        private static FovInfo Fov(params (eDisplayType, eFovUiPos)[] positions)
        {
            FovInfo fovInfo = new FovInfo();
            FovRecipe fovRecipe = new FovRecipe();
            foreach ((eDisplayType displayType, eFovUiPos fovUiPos) in positions)
            {
                fovRecipe.MainUiRecipes.Add(new MainUiRecipe { MainDisplayType = displayType, FovUiPos = fovUiPos });
            }
            VisionRecipeManager.SetFovRecipe(fovInfo, fovRecipe);
            // The Main display is registered even when no tuple names Main, so subOnly below still
            // has a display but no Main position.
            CameraDisplayManager.SetDisplay(fovInfo, eDisplayType.Main, new DisplayDouble { Image = Mil.Gray(2, 1, 5, 6) });
            return fovInfo;
        }

        [Fact]
        public void TheGridStartsAtTheTopLeftFovAndFindsItsNeighbours()
        {
            FovInfo rightTop = Fov((eDisplayType.Main, eFovUiPos.RightTop), (eDisplayType.Sub, eFovUiPos.LeftTop));
            FovInfo leftBottom = Fov((eDisplayType.Main, eFovUiPos.LeftBottom));
            FovInfo rightBottom = Fov((eDisplayType.Main, eFovUiPos.RightBottom));
            List<FovInfo> all = new List<FovInfo> { leftBottom, rightBottom, rightTop };
            List<FovInfo> bottomRow = new List<FovInfo> { rightBottom, leftBottom };

            // None of the three FOVs has a Main LeftTop entry, and the expected top-left is
            // rightTop at RightTop; its Sub LeftTop entry belongs to the other grid.
            Assert.Equal((rightTop, eFovUiPos.RightTop), ScreenShotUtil.GetLeftTopFovInfo(all, eDisplayType.Main));
            Assert.False(ScreenShotUtil.HasRightFov(rightTop, eFovUiPos.RightTop, all, eDisplayType.Main));
            // rightBottom shares the right column, one row lower.
            Assert.True(ScreenShotUtil.HasBottomFov(rightTop, eFovUiPos.RightTop, all, eDisplayType.Main));
            // bottomRow lists rightBottom first, yet leftBottom is expected, so the pick does not
            // follow list order.
            Assert.Equal((leftBottom, eFovUiPos.LeftBottom), ScreenShotUtil.GetLeftTopFovInfo(bottomRow, eDisplayType.Main));
            Assert.True(ScreenShotUtil.HasRightFov(leftBottom, eFovUiPos.LeftBottom, bottomRow, eDisplayType.Main));
            Assert.False(ScreenShotUtil.HasBottomFov(leftBottom, eFovUiPos.LeftBottom, bottomRow, eDisplayType.Main));
            // No FOV in bottomRow has a Sub entry, so a null FOV and the default position come
            // back.
            Assert.Equal(((FovInfo)null, default(eFovUiPos)), ScreenShotUtil.GetLeftTopFovInfo(bottomRow, eDisplayType.Sub));
        }

        [Fact]
        public void OverlayAndScreenShotGiveTheirUnlicensedResults()
        {
            FovInfo leftTop = Fov((eDisplayType.Main, eFovUiPos.LeftTop));
            FovInfo subOnly = Fov((eDisplayType.Sub, eFovUiPos.LeftTop));
            DisplayDouble display = (DisplayDouble)CameraDisplayManager.GetDisplay(leftTop, eDisplayType.Main);
            // A random name in the temp folder, so the File.Exists check cannot see a file left by
            // another run.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");

            // The colour copy that the overlay is drawn into is licence-guarded, so none is made.
            Assert.Equal(MIL.M_NULL, MilEnvironment.GetOverlayImage(display));
            // The 2×1 source still reads 5 and 6, so nothing was drawn into it.
            Assert.Equal(new byte[] { 5, 6 }, Mil.Pixels(display.Image, 2, 1));
            // The save is licence-guarded too: it writes no file, and the screenshot says it failed.
            Assert.Equal(Mil.ErrorVisionUnknown, MilEnvironment.SaveScreenShot(file, new List<FovInfo> { leftTop }, eDisplayType.Main));
            Assert.False(File.Exists(file));
            // subOnly has no Main position in its recipe, and the result is the same error.
            Assert.Equal(Mil.ErrorVisionUnknown, MilEnvironment.SaveScreenShot(file, new List<FovInfo> { subOnly }, eDisplayType.Main));
        }
    }
}
