/*
 * Checks how the shared MilEnvironment allocates MIL systems and image buffers from a CamConfig,
 * and checks its size and orientation helpers. All classes in the "Mil" collection share the
 * instance and run one after another, so allocated systems and the simulation flag carry over
 * between tests. Failures are expected as ErrorVisionUnknown, with the ref id reset to M_NULL.
 */
using System.Collections.Generic;
using System.Windows;
using Aurora.Api.DataType;
using Matrox.MatroxImagingLibrary;
using VisionCommon;
using Xunit;

namespace MilCommon.Tests
{
    [Collection("Mil")]
    public class BufferTests
    {
        private readonly MilEnvironment _Mil = MilEnvironment.Instance;

        [Fact]
        public void SystemsAreHostSystemsInSimulationAndBoardsWithoutDescriptorShareOne()
        {
            // This holds only while no earlier test in the collection has asked for this system.
            Assert.False(_Mil.IsSysAllocated(eBoardType.FBG, eBoardSlotPos.Dev3));
            MIL_ID system = MIL.M_NULL;
            // In simulation mode, the console text printed during allocation names the host
            // system.
            Assert.Contains(MIL.M_SYSTEM_HOST, Mil.ConsoleOf(() => system = _Mil.GetSystem(eBoardType.FBG, eBoardSlotPos.Dev3)));
            Assert.NotEqual(MIL.M_NULL, system);
            Assert.True(_Mil.IsSysAllocated(eBoardType.FBG, eBoardSlotPos.Dev3));
            // A repeat request returns the same id, so systems are kept per board type and slot.
            Assert.Equal(system, _Mil.GetSystem(eBoardType.FBG, eBoardSlotPos.Dev3));
            try
            {
                Mil.SetEquipment(simulationMode: false);
                // Without simulation the board type picks the descriptor, and G2S uses GigE
                // Vision.
                Assert.Contains(MIL.M_SYSTEM_GIGE_VISION, Mil.ConsoleOf(() => _Mil.AllocSys(eBoardType.G2S, eBoardSlotPos.Dev3)));
                // Other boards at Dev2 and Dev3 share one system, which is distinct from the G2S
                // one.
                MIL_ID shared = _Mil.GetSystem(eBoardType.Other, eBoardSlotPos.Dev2);
                Assert.Equal(shared, _Mil.GetSystem(eBoardType.Other, eBoardSlotPos.Dev3));
                Assert.NotEqual(shared, _Mil.GetSystem(eBoardType.G2S, eBoardSlotPos.Dev3));
            }
            finally
            {
                // Simulation is restored in finally so that later tests still get host systems.
                Mil.SetEquipment(simulationMode: true);
            }
        }

        [Fact]
        public void CameraBuffersFollowTheChannelsTheRotationAndTheRatios()
        {
            // Filtered images apply the rotation, so Rotate_90 turns 40x30 into 30x40. Cropped
            // images scale the unrotated width by ImageSizeRatioX and the height by
            // ImageSizeRatioY, then rotate: 40*0.5 = 20 and 30*0.2 = 6 give 6x20 for the rotated
            // camera and 20x6 for the gray one.
            CamConfig color = Mil.Cam(40, 30, 3);
            color.FlipAndRotation.ImageRotation = eImageRotation.Rotate_90;
            color.ImageSizeRatioX = 0.5;
            color.ImageSizeRatioY = 0.2;
            CamConfig gray = Mil.Cam(40, 30, 1);
            gray.ImageSizeRatioX = 0.5;
            gray.ImageSizeRatioY = 0.2;
            MIL_ID image = MIL.M_NULL;

            Assert.Equal(0, _Mil.AllocOriginalImage(color, ref image));
            Mil.AssertBuffer(image, 40, 30, 3);
            Assert.Equal(0, _Mil.AllocFilteredImage(color, ref image));
            Mil.AssertBuffer(image, 30, 40, 3);
            Assert.Equal(0, _Mil.AllocCroppedImage(color, ref image));
            Mil.AssertBuffer(image, 6, 20, 3);
            Assert.Equal(0, _Mil.AllocFilteredImage(gray, ref image));
            Mil.AssertBuffer(image, 40, 30, 1);
            Assert.Equal(0, _Mil.AllocCroppedImage(gray, ref image));
            Mil.AssertBuffer(image, 20, 6, 1);
            object[] procImages = new object[2];
            Assert.Equal(0, _Mil.AllocProcImages(gray, 2, ref procImages));
            Mil.AssertBuffer(procImages[1], 40, 30, 1);

            // A zero width fails and resets the ref id to M_NULL, even though it held the cropped
            // buffer.
            Assert.Equal(Mil.ErrorVisionUnknown, _Mil.AllocOriginalImage(Mil.Cam(0, 30, 1), ref image));
            Assert.Equal(MIL.M_NULL, image);
        }

        [Fact]
        public void ChildImagesSitInTheirGridCellsAndTakeTheSlotOfTheirPosIdx()
        {
            // The parent is ColCnt by RowCnt camera images, so 4x2. Pixels 1..8 fill row 0 with
            // 1,2,3,4 and row 1 with 5,6,7,8. Cell (col 1, row 1) holds 7,8 and goes to slot 0,
            // its PosIdx.
            CamConfig camConfig = Mil.Cam(2, 1, 1);
            camConfig.ChildImage.ColCnt = 2;
            camConfig.ChildImage.RowCnt = 2;
            camConfig.ChildImage.ChildBufRowCols = new List<ChildBufRowCol>
            {
                new ChildBufRowCol { ColIdx = 1, RowIdx = 1, PosIdx = 0 },
                new ChildBufRowCol { ColIdx = 1, RowIdx = 0, PosIdx = 1 },
                new ChildBufRowCol { ColIdx = 0, RowIdx = 1, PosIdx = 7 }
            };
            object parent = null;
            object[] children = null;

            Assert.Equal(0, _Mil.AllocParentImage(camConfig, ref parent));
            Mil.AssertBuffer(parent, 4, 2, 1);
            MIL.MbufPut2d((MIL_ID)parent, 0, 0, 4, 2, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            Assert.Equal(0, _Mil.AllocChildImages(camConfig, parent, ref children));

            Assert.Equal(new byte[] { 7, 8 }, Mil.Pixels((MIL_ID)children[0], 2, 1));
            Assert.Equal(new byte[] { 3, 4 }, Mil.Pixels((MIL_ID)children[1], 2, 1));
            // PosIdx 7 is past the three slots, so the third slot stays empty.
            Assert.Equal(MIL.M_NULL, children[2]);
        }

        [Fact]
        public void MultiFovAllocationReportsANullParentNoRowsAndAFailedParent()
        {
            CamConfig camConfig = Mil.Cam(2, 1, 3);
            object[] children = null;
            object parent = null;

            // Both a null parent and an M_NULL parent are rejected.
            Assert.Equal(Mil.ErrorVisionUnknown, _Mil.AllocChildImages(camConfig, null, ref children));
            Assert.Equal(Mil.ErrorVisionUnknown, _Mil.AllocChildImages(camConfig, MIL.M_NULL, ref children));
            camConfig.ChildImage.RowCnt = 1;
            // With only RowCnt set to 1, the parent still fails and stays M_NULL.
            Assert.Equal(Mil.ErrorVisionUnknown, _Mil.AllocParentImage(camConfig, ref parent));
            Assert.Equal(MIL.M_NULL, parent);
        }

        [Fact]
        public void OrientationChecksAndTheConfiguredImageSize()
        {
            CamConfig camConfig = Mil.Cam(2448, 2048, 3);
            Assert.False(_Mil.IsFlipEnabled(camConfig));
            Assert.False(_Mil.IsRotationEnabled(camConfig));
            // An offset alone, with no rotation step, counts as rotation.
            camConfig.FlipAndRotation.ImageRotationOffset = 0.5;
            Assert.True(_Mil.IsRotationEnabled(camConfig));
            camConfig.FlipAndRotation.ImageFlip = eImageFlip.Vertical;
            Assert.True(_Mil.IsFlipEnabled(camConfig));
            camConfig.FlipAndRotation.ImageRotation = eImageRotation.Rotate_180;
            // Rotate_180 keeps the 2448x2048 image wider than tall.
            Assert.False(_Mil.IsHeightLongerThanWidth(camConfig));

            camConfig.FlipAndRotation.ImageRotation = eImageRotation.Rotate_90;
            camConfig.ImageSizeRatioX = 0.5;
            camConfig.ImageSizeRatioY = 0.25;
            // Width is 2048*0.25 = 512 and height is 2448*0.5 = 1224, while channel and bit depth
            // pass through.
            ImageSize size = _Mil.GetImageSize(camConfig);
            Assert.Equal(new[] { 512, 1224, 3, 8 }, new[] { size.Width, size.Height, size.Channel, size.BitDepth });
        }

        [Fact]
        public void ImageSizeRules()
        {
            ImageSize size = new ImageSize { Width = 4, Height = 3, Channel = 1, BitDepth = 8 };
            // Channel and bit depth count for equality too.
            Assert.True(MilEnvironment.ImageSizeEquals(size, new ImageSize { Width = 4, Height = 3, Channel = 1, BitDepth = 8 }));
            Assert.False(MilEnvironment.ImageSizeEquals(size, new ImageSize { Width = 4, Height = 3, Channel = 1, BitDepth = 16 }));
            Assert.False(MilEnvironment.ImageSizeEquals(size, new ImageSize { Width = 4, Height = 3, Channel = 3, BitDepth = 8 }));
            // A size counts as null only when both width and height are -1.
            Assert.True(MilEnvironment.IsImageSizeNull(new ImageSize { Width = -1, Height = -1 }));
            Assert.False(MilEnvironment.IsImageSizeNull(new ImageSize { Width = -1, Height = 3 }));
            Assert.False(MilEnvironment.IsColorImage(size));
            Assert.True(MilEnvironment.IsColorImage(new ImageSize { Channel = 3 }));
            // The centre is left plus half the width and top plus half the height: 10+15 = 25 and
            // 20+20 = 40.
            ImagePoint center = MilEnvironment.GetRectCenter(new Rect(10, 20, 30, 40));
            Assert.Equal((25.0, 40.0), (center.X, center.Y));
        }
    }
}
