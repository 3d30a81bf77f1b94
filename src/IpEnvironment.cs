/*
 * Exposes the MIL image routines through the IIpEnvironment interface, so callers handle images as
 * plain objects without referencing MIL types. Each member forwards directly to MilEnvironment and
 * keeps no state of its own. Image handles arrive as object and are cast to MIL_ID before
 * forwarding.
 */
using System.Collections.Generic;
using Aurora.Api.DataType;
using System.Windows;
using Matrox.MatroxImagingLibrary;
using VisionCommon;

namespace MilCommon
    {
    public class IpEnvironment : IIpEnvironment
        {
        #region Image functions

        /// <summary>
        /// Unlike most image members, the object is passed on without a cast, leaving
        /// MilEnvironment.ClearImage to interpret it.
        /// </summary>
        public void ClearImage(object image)
            {
            MilEnvironment.ClearImage( image );
            }

        /// <summary>
        /// The cast requires image to hold a MIL_ID, such as one returned by LoadImage. Any other
        /// object fails the cast at run time before MIL is reached.
        /// </summary>
        public int FreeImage(object image)
            {
            return MilEnvironment.FreeImage((MIL_ID)image);
            }

        public int SaveImage(string filePath, object image)
            {
            return MilEnvironment.SaveImage(filePath, (MIL_ID)image);
            }

        public object LoadImage(string filePath, eBoardType boardType, eBoardSlotPos boardSlotPos)
            {
            return MilEnvironment.LoadImage(filePath, boardType, boardSlotPos);
            }

        public ImageSize GetImageSize(object image)
            {
            return MilEnvironment.GetImageSize((MIL_ID)image);
            }

        public ImagePoint GetImageCenter(object image)
            {
            return MilEnvironment.GetImageCenter((MIL_ID)image);
            }

        public bool ImageSizeEquals(ImageSize imageSize1, ImageSize imageSize2)
            {
            return MilEnvironment.ImageSizeEquals(imageSize1, imageSize2);
            }

        public int GetSharpnessWithCropRoi(object image, Rect cropRoi)
            {
            return MilEnvironment.GetSharpnessWithCropRoi((MIL_ID)image, cropRoi);
            }

        /// <summary>
        /// Forwards to the same MilEnvironment method as the overload above, but the crop region is
        /// given as an ROI instead of a System.Windows Rect.
        /// </summary>
        public int GetSharpnessWithCropRoi(object image, ROI cropRoi)
            {
            return MilEnvironment.GetSharpnessWithCropRoi((MIL_ID)image, cropRoi);
            }

        /// <summary>
        /// image is optional and is forwarded without a cast, so MilEnvironment receives null when
        /// the caller omits it.
        /// </summary>
        public int SaveScreenShot(string filePath, List<FovInfo> fovInfos, eDisplayType displayType, object image = null)
            {
            return MilEnvironment.SaveScreenShot(filePath, fovInfos, displayType, image);
            }

        /// <summary>
        /// These camera configuration queries go through MilEnvironment.Instance rather than the
        /// static methods used for images.
        /// </summary>
        public bool IsFlipEnabled(CamConfig camConfig)
            {
            return MilEnvironment.Instance.IsFlipEnabled( camConfig );
            }

        public bool IsRotationEnabled(CamConfig camConfig)
            {
            return MilEnvironment.Instance.IsRotationEnabled( camConfig );
            }

        public bool IsHeightLongerThanWidth(CamConfig camConfig)
            {
            return MilEnvironment.Instance.IsHeightLongerThanWidth( camConfig );
            }

        #endregion
        }
    }
