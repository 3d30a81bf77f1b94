/*
 * Wraps the Matrox Imaging Library behind one lazily created instance. The first access to
 * Instance sets the UI culture, allocates the MIL application, reads its license module mask and
 * applies the configured error-print mode. It also subscribes to setting changes so that mode is
 * applied again whenever the setting changes. MIL systems are allocated on demand per board type
 * and slot and kept in a nested map, with one shared system for board types that have no specific
 * descriptor. The remaining members, mostly static, allocate, copy, crop, convert, measure, load,
 * save and free image buffers on those systems, bind displays to window handles, and build overlay
 * screenshots from several FOV displays. Most helpers first call Instance.HasValidLicense and,
 * when it fails, return M_NULL, false, an empty size or the error code, so a working MIL
 * application must exist for them to act.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.DataType;
using Matrox.MatroxImagingLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using VisionCommon;
using VisionCommonUI;

namespace MilCommon
{
    /// <summary>
    /// Holds process-wide MIL state shared by every caller: the application, the allocated systems
    /// and the displays created through it. Buffers handed out by its helpers are owned by the
    /// caller, not tracked here.
    /// </summary>
    public class MilEnvironment : IDisposable
    {
        private static readonly Logger _Logger = new Logger("MilEnvironment");
        /// <summary>
        /// Error code returned by the int-returning helpers, which return 0 on success. LoadImage
        /// also returns it reinterpreted as a MIL_ID, so callers of LoadImage must check for both
        /// this value and M_NULL.
        /// </summary>
        private const int ErrorVisionUnknown = -1000000;
        /// <summary>
        /// Display IDs created by CreateDisplay and removed by DestroyDisplay, changed only while
        /// LockObj is held.
        /// </summary>
        private List<MIL_ID> DisplayList;

        /// <summary>
        /// Stays M_NULL when AllocApp catches an exception, because the assignment is the last step
        /// of the try block.
        /// </summary>
        public MIL_ID Application { get; private set; }

        #region Singletone
        /// <summary>
        /// One monitor guards singleton creation, the Systems map and the display calls. Monitors
        /// are reentrant, so a thread already holding it can call Instance, IsSysAllocated or
        /// GetSystem again without blocking itself.
        /// </summary>
        private static object LockObj = new object();
        private static MilEnvironment _instance = null;
        public static MilEnvironment Instance
        {
            get
            {
                lock (LockObj)
                {
                    if (_instance == null)
                    {
                        _instance = new MilEnvironment();
                    }

                    return _instance;
                }
            }
        }
        #endregion
        /// <summary>
        /// Single system shared by every board type whose descriptor resolves to "M_DEFAULT".
        /// AllocSys allocates it once, and Dispose frees it separately from the entries in Systems.
        /// </summary>
        private MIL_ID _DefaultSys = MIL.M_NULL;
        /// <summary>
        /// License module bit mask read from the application in AllocApp. It stays 0 when
        /// allocation fails, which makes HasValidLicense return false and disables most helpers.
        /// </summary>
        private MIL_INT _LicenseModules = (MIL_INT)0;

        /// <summary>
        /// Outer key is the board type, inner key is the slot position. An inner dictionary can
        /// exist with no entry when MsysAlloc threw after the board type was first added.
        /// </summary>
        private Dictionary<eBoardType, Dictionary<eBoardSlotPos, MIL_ID>> Systems { get; set; } = new Dictionary<eBoardType, Dictionary<eBoardSlotPos, MIL_ID>>();
        private MilEnvironment()
        {
            // The order below matters: the culture is set before AllocApp so that the MIL version
            // warning raised there uses the configured language. The error-print mode is applied
            // only after the application exists.
            IpAdapter.Instance.IpEnvironment = new IpEnvironment();
            DisplayList = new List<MIL_ID>();
            CheckLangToken();
            AllocApp();
            SetMilErrPrintType();
            // Only change events whose parameter equals the vision setting key reapply the
            // error-print mode. Changes to other settings are ignored.
            VisionEnv.AuroraEnv.EventObservable
                .AsObservable("AURORA_SYS_SETTING_CHANGED")
                .Where(msg => (string)msg.Param == VisionKeys.VisionSettingKey)
                .Subscribe(msg => UpdateVisionSettingActions());
        }
        private void CheckLangToken()
        {
            // When the Equipment entry is missing or is not an EquipmentInfo, lang is null and the
            // current culture is left as it is. An empty string is skipped the same way.
            string lang = (VisionEnv.AuroraEnv.SettingEntry["Equipment"] as EquipmentInfo)?.Language;
            if (lang?.Length > 0)
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(lang);
                // The string resources are pinned to the same culture, so localized messages
                // follow the equipment setting even if the thread culture changes later.
                VisionCommonUI.Resources.StrTokens.Culture = System.Globalization.CultureInfo.CurrentCulture;
            }
        }

        private void AllocApp()
        {
            try
            {
                MIL_ID appId = MIL.M_NULL;
                // Allocating with M_DEFAULT creates the default MIL application. Later MappControl
                // calls that pass M_DEFAULT act on it.
                MIL.MappAlloc(MIL.M_NULL, MIL.M_DEFAULT, ref appId);

                _Logger.FuncI($"MilApplication : {appId}", "AllocApp");
                // The mask is read before Application is assigned. If this inquiry or the version
                // check throws, both Application and the mask keep their initial values.
                MIL.MappInquire(appId, MIL.M_LICENSE_MODULES, ref _LicenseModules);
                CheckMilVersion();
                Application = appId;
            }
            catch (Exception ex)
            {
                _Logger.E(ex.Message, "AllocApp");
            }
        }
        private void CheckMilVersion()
        {
            // A version or type mismatch only shows a warning box. Allocation continues and the
            // application is still used.
            if (!VersionChecker.CheckMilVersionAndType())
            {
                MessageBoxUtil.ShowMessageBoxWarning(string.Format(VisionCommonUI.Resources.StrTokens.MSG_W_MilVersion, VersionChecker.GetMilVersion(), VersionChecker.GetMilType()));
            }
        }

        private void UpdateVisionSettingActions()
        {
            SetMilErrPrintType();
        }
        private void SetMilErrPrintType()
        {
            // The as-cast gives null when the entry is not a VisionSetting, and reading
            // MilErrPrint then throws. In the constructor, that exception is not caught.
            VisionSetting visionSetting = VisionEnv.AuroraEnv.SettingEntry[VisionKeys.VisionSettingKey] as VisionSetting;
            switch (visionSetting.MilErrPrint)
            {
                case eMilErrPrint.Off:
                    // Each enum value picks one M_ERROR control value. Any other enum value leaves
                    // the current setting unchanged.
                    MIL.MappControl(MIL.M_DEFAULT, MIL.M_ERROR, MIL.M_PRINT_DISABLE);
                    break;
                case eMilErrPrint.Console:
                    MIL.MappControl(MIL.M_DEFAULT, MIL.M_ERROR, MIL.M_PRINT_ENABLE);
                    break;
                case eMilErrPrint.Monitor:
                    MIL.MappControl(MIL.M_DEFAULT, MIL.M_ERROR, MIL.M_THROW_EXCEPTION);
                    break;
            }
        }
        #region Sys
        public MIL_ID GetSystem(eBoardType boardType, eBoardSlotPos boardSlotPos)
        {
            // AllocSys returns immediately when the pair is already present, so repeated calls
            // cost only a lookup. Its errors are logged, not thrown, and a failed allocation shows
            // up here as an M_NULL result.
            AllocSys(boardType, boardSlotPos);

            lock (LockObj)
            {
                // When MsysAlloc threw after the board type's inner dictionary was created, the
                // slot lookup fails and the slot-specific error below is logged instead of the
                // board-type one.
                if (Systems.ContainsKey(boardType))
                {
                    if (Systems[boardType].ContainsKey(boardSlotPos))
                    {
                        return Systems[boardType][boardSlotPos];
                    }
                    else
                    {
                        _Logger.FuncE($"MilSystems[{boardType}] do not contain boardSlotPos [{boardSlotPos}]", "GetSystem");
                    }
                }
                else
                {
                    _Logger.FuncE($"MilSystems do not contain boardType [{boardType}]", "GetSystem");
                }
            }

            return MIL.M_NULL;
        }
        /// <summary>
        /// Only reports whether an ID has been stored for the pair. The stored ID can be the shared
        /// default system.
        /// </summary>
        public bool IsSysAllocated(eBoardType boardType, eBoardSlotPos boardSlotPos)
        {
            lock (LockObj)
            {
                if (Systems.ContainsKey(boardType))
                {
                    if (Systems[boardType].ContainsKey(boardSlotPos))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        public static MIL_ID GetSystemOfBuffer(MIL_ID image)
        {
            // Used so that clones, compatible buffers, displays and statistics contexts are
            // allocated on the same system that owns the source buffer.
            return (MIL_ID)MIL.MbufInquire(image, MIL.M_OWNER_SYSTEM, MIL.M_NULL);
        }
        public void AllocSys(eBoardType boardType, eBoardSlotPos boardSlotPos)
        {
            try
            {
                // AllocSys takes the same lock as the singleton getter, so only one thread
                // allocates a system at a time. GetSystem and IsSysAllocated read Systems under it
                // too.
                lock (LockObj)
                {
                    // Runs while LockObj is already held, so the check and the insert below happen
                    // as one step for all threads.
                    if (IsSysAllocated(boardType, boardSlotPos))
                    {
                        return;
                    }
                    if (!Systems.ContainsKey(boardType))
                    {
                        Systems.Add(boardType, new Dictionary<eBoardSlotPos, MIL_ID>());
                    }
                    if (!Systems[boardType].ContainsKey(boardSlotPos))
                    {
                        MIL_ID system = MIL.M_NULL;
                        string systemDescriptor = GetSystemDescriptor(boardType);
                        // The literal "M_DEFAULT" is the marker returned by GetSystemDescriptor
                        // for unmapped board types. Example: with slots A and B of such a type,
                        // the call for A allocates _DefaultSys using A's slot number, and B only
                        // stores the same ID.
                        if (systemDescriptor == "M_DEFAULT")
                        {
                            if (_DefaultSys == MIL.M_NULL)
                            {
                                MIL.MsysAlloc(MIL.M_DEFAULT, systemDescriptor, (int)boardSlotPos, MIL.M_DEFAULT, ref _DefaultSys);
                            }
                            system = _DefaultSys;
                        }
                        else
                        {
                            // Each mapped board type gets its own system per slot, allocated with
                            // the slot enum's integer value as the device number.
                            MIL.MsysAlloc(MIL.M_DEFAULT, systemDescriptor, (int)boardSlotPos, MIL.M_DEFAULT, ref system);
                        }
                        _Logger.FuncI($"BoardType : {systemDescriptor} / BoardSlotPos : {(int)boardSlotPos} / MilSystem[{(int)boardSlotPos}] : {system}", "AllocSys");
                        // The same shared MIL_ID can be stored under several keys. Dispose frees
                        // it once, after the other systems.
                        Systems[boardType].Add(boardSlotPos, system);
                    }
                }

            }
            catch (Exception ex)
            {
                _Logger.E(ex.Message, "AllocSys");
            }
        }

        private string GetSystemDescriptor(eBoardType boardType)
        {
            // In simulation mode every board type resolves to the host system, so each board type
            // and slot pair gets its own host system and no frame grabber is needed.
            if (EquipmentInfoManager.EquipmentInfo.SimulationMode)
            {
                return MIL.M_SYSTEM_HOST;
            }
            else
            {
                switch (boardType)
                {
                    case eBoardType.G2S:
                        return MIL.M_SYSTEM_GIGE_VISION;
                    case eBoardType.SOL:
                        return MIL.M_SYSTEM_SOLIOS;
                    case eBoardType.FBG:
                        return MIL.M_SYSTEM_RADIENTCXP;
                    case eBoardType.VID:
                        return MIL.M_SYSTEM_RAPIXOCXP;
                    default:
                        return "M_DEFAULT";
                }
            }
        }
        #endregion Sys


        public bool HasValidLicense()
        {
            // Tests the single bit with value 64 in the license mask read at startup. The result
            // is false whenever AllocApp did not get as far as reading the mask.
            return (_LicenseModules & (MIL_INT)64) != (MIL_INT)0;
        }

        /// <summary>
        /// Returns M_NULL without a license. Otherwise the new display lives on the system that
        /// owns imageBuffer and shows it in the given window, and the caller releases it with
        /// DestroyDisplay.
        /// </summary>
        public MIL_ID CreateDisplay(IntPtr WinFormHandle, MIL_ID imageBuffer)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            lock (LockObj)
            {
                MIL_ID displayId = MIL.M_NULL;
                // The display format argument is the literal string "MIL.M_DEFAULT", passed as
                // written.
                MIL.MdispAlloc(MilEnvironment.GetSystemOfBuffer(imageBuffer), MIL.M_DEFAULT, "MIL.M_DEFAULT", MIL.M_DEFAULT, ref displayId);
                MIL.MdispSelectWindow(displayId, imageBuffer, (MIL_WINDOW_HANDLE)WinFormHandle);
                DisplayList.Add(displayId);

                return displayId;
            }
        }

        /// <summary>
        /// Rebinds an existing display to another buffer or window, for example after the buffer is
        /// reallocated. The caller must pass a display created by CreateDisplay.
        /// </summary>
        public void SelectDisplay(IntPtr WinFormHandle, MIL_ID imageBuffer, MIL_ID displayId)
        {
            if (!Instance.HasValidLicense())
            {
                return;
            }
            lock (LockObj)
            {
                MIL.MdispSelectWindow(displayId, imageBuffer, (MIL_WINDOW_HANDLE)WinFormHandle);
            }
        }

        public void DestroyDisplay(MIL_ID displayId)
        {
            if (!Instance.HasValidLicense())
            {
                return;
            }
            lock (LockObj)
            {
                // An M_NULL display is ignored, so calling this for a display that was never
                // created does nothing.
                if (displayId != MIL.M_NULL)
                {
                    DisplayList.Remove(displayId);
                    MIL.MdispFree(displayId);
                }
            }
        }

        [Obsolete]
        public void Dispose()
        {
            if (!Instance.HasValidLicense())
            {
                return;
            }
            // Each non-default system is freed here, and entries that hold the shared default ID
            // are skipped. All systems are released before MappFree releases the application that
            // owns them.
            foreach (var milSystems in Systems)
            {
                foreach (var boardPosSystem in milSystems.Value)
                {
                    MIL_ID system = boardPosSystem.Value;
                    if (system != MIL.M_NULL && system != _DefaultSys)
                    {
                        MIL.MsysFree(system);
                    }
                }
            }
            if (_DefaultSys != MIL.M_NULL)
            {
                MIL.MsysFree(_DefaultSys);
                _DefaultSys = MIL.M_NULL;
            }
            Systems.Clear();
            if (Application != MIL.M_NULL)
            {
                MIL.MappFree(Application);
            }
        }

        #region BUFFER
        /// <summary>
        /// This function allocates the original image that is grabbed from the camera by the grab thread and stored in order to run processing on the image, and convert that image into images with multi-FOV. 
        /// </summary>
        public int AllocOriginalImage(CamConfig camConfig, ref MIL_ID image)
        {
            // The buffer uses the configured width and height as given, with no swap for rotation.
            // One channel gives an 8-bit 2D buffer, and any other channel count gives an 8-bit
            // colour buffer with that many bands.
            switch (camConfig.ImageSize.Channel)
            {
                case 1:
                    MIL.MbufAlloc2d(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                        camConfig.ImageSize.Width,
                                        camConfig.ImageSize.Height,
                                        8,
                                        MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref image);
                    ClearImage(image);

                    // Success is judged only by whether an ID came back. GetSystem returns M_NULL
                    // when the system could not be allocated.
                    return (image != MIL.M_NULL) ? 0 : ErrorVisionUnknown;
                case 3:
                default:
                    MIL.MbufAllocColor(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                        camConfig.ImageSize.Channel,
                                        camConfig.ImageSize.Width,
                                        camConfig.ImageSize.Height,
                                        8,
                                        MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref image);
                    ClearImage(image);

                    return (image != MIL.M_NULL) ? 0 : ErrorVisionUnknown;
            }
        }
        /// <summary>
        /// This function allocates the FFC (Flat Field Correction)-filtered image which can be used as the source image for auto focus function and so on.
        /// </summary>
        public int AllocFilteredImage(CamConfig camConfig, ref MIL_ID image)
        {
            // Same channel rule as AllocOriginalImage, but when the rotation is 90 or 270 degrees
            // the axes are swapped. Example: a 2448x2048 camera with Rotate_90 gives a buffer 2048
            // wide and 2448 high.
            switch (camConfig.ImageSize.Channel)
            {
                case 1:
                    if (IsHeightLongerThanWidth(camConfig))
                    {
                        MIL.MbufAlloc2d(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                        camConfig.ImageSize.Height,
                                        camConfig.ImageSize.Width,
                                        8,
                                        MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref image);
                        ClearImage(image);

                        return (image != MIL.M_NULL) ? 0 : ErrorVisionUnknown;
                    }
                    else
                    {
                        MIL.MbufAlloc2d(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                        camConfig.ImageSize.Width,
                                        camConfig.ImageSize.Height,
                                        8,
                                        MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref image);
                        ClearImage(image);

                        return (image != MIL.M_NULL) ? 0 : ErrorVisionUnknown;
                    }
                case 3:
                default:
                    if (IsHeightLongerThanWidth(camConfig))
                    {
                        MIL.MbufAllocColor(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                            camConfig.ImageSize.Channel,
                                            camConfig.ImageSize.Height,
                                            camConfig.ImageSize.Width,
                                            8,
                                            MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref image);
                        ClearImage(image);

                        return (image != MIL.M_NULL) ? 0 : ErrorVisionUnknown;
                    }
                    else
                    {
                        MIL.MbufAllocColor(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                            camConfig.ImageSize.Channel,
                                            camConfig.ImageSize.Width,
                                            camConfig.ImageSize.Height,
                                            8,
                                            MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref image);
                        ClearImage(image);

                        return (image != MIL.M_NULL) ? 0 : ErrorVisionUnknown;
                    }
            }
        }
        /// <summary>
        /// This function allocates the cropped image of the FFC (Flat Field Correction)-filtered image which represents the FOV-dedicated area. 
        /// </summary>
        public int AllocCroppedImage(CamConfig camConfig, ref MIL_ID image)
        {
            // Sizes are scaled by the ratios and truncated by the int cast, then swapped for 90 or
            // 270 degree rotation. Example: a 2448x2048 camera with RatioX 0.5 and RatioY 0.75
            // gives 1224x1536, or 1536x1224 when rotated. These match GetImageSize(CamConfig).
            switch (camConfig.ImageSize.Channel)
            {
                case 1:
                    if (IsHeightLongerThanWidth(camConfig))
                    {
                        MIL.MbufAlloc2d(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                        (int)(camConfig.ImageSize.Height * camConfig.ImageSizeRatioY),
                                        (int)(camConfig.ImageSize.Width * camConfig.ImageSizeRatioX),
                                        8,
                                        MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref image);
                        ClearImage(image);

                        return (image != MIL.M_NULL) ? 0 : ErrorVisionUnknown;
                    }
                    else
                    {
                        MIL.MbufAlloc2d(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                        (int)(camConfig.ImageSize.Width * camConfig.ImageSizeRatioX),
                                        (int)(camConfig.ImageSize.Height * camConfig.ImageSizeRatioY),
                                        8,
                                        MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref image);
                        ClearImage(image);

                        return (image != MIL.M_NULL) ? 0 : ErrorVisionUnknown;
                    }
                case 3:
                default:
                    if (IsHeightLongerThanWidth(camConfig))
                    {
                        MIL.MbufAllocColor(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                            camConfig.ImageSize.Channel,
                                            (int)(camConfig.ImageSize.Height * camConfig.ImageSizeRatioY),
                                            (int)(camConfig.ImageSize.Width * camConfig.ImageSizeRatioX),
                                            8,
                                            MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref image);
                        ClearImage(image);

                        return (image != MIL.M_NULL) ? 0 : ErrorVisionUnknown;
                    }
                    else
                    {
                        MIL.MbufAllocColor(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                            camConfig.ImageSize.Channel,
                                            (int)(camConfig.ImageSize.Width * camConfig.ImageSizeRatioX),
                                            (int)(camConfig.ImageSize.Height * camConfig.ImageSizeRatioY),
                                            8,
                                            MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref image);
                        ClearImage(image);

                        return (image != MIL.M_NULL) ? 0 : ErrorVisionUnknown;
                    }
            }
        }
        /// <summary>
        /// This function allocates the images on which processing will be done in each FOV. 
        /// The "proc images" refer to the images that will be displayed on the UI and on which processing will be done. 
        /// </summary>
        public int AllocProcImages(CamConfig camConfig, int bufferSize, ref object[] images)
        {
            // Fills images[0] to images[bufferSize-1], so the array must already have at least
            // bufferSize slots. Each slot holds a boxed MIL_ID with the unrotated camera size, and
            // FreeProcImages releases them.
            switch (camConfig.ImageSize.Channel)
            {
                case 1:
                    for (int procIdx = 0; procIdx < bufferSize; procIdx++)
                    {
                        MIL_ID id = MIL.M_NULL;
                        MIL.MbufAlloc2d(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                        camConfig.ImageSize.Width,
                                        camConfig.ImageSize.Height,
                                        8,
                                        MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref id);
                        ClearImage(id);
                        images[procIdx] = id;
                    }
                    // Both branches return 0 once every slot has been filled.
                    return 0;
                case 3:
                default:
                    for (int procIdx = 0; procIdx < bufferSize; procIdx++)
                    {
                        MIL_ID id = MIL.M_NULL;
                        MIL.MbufAllocColor(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                            camConfig.ImageSize.Channel,
                                            camConfig.ImageSize.Width,
                                            camConfig.ImageSize.Height,
                                            8,
                                            MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref id);
                        ClearImage(id);
                        images[procIdx] = id;
                    }
                    return 0;
            }
        }
        /// <summary>
        /// After making the parent image, this function allocates the child images in the parent image fit to the FOV number.
        /// </summary>
        public int AllocChildImages(CamConfig camConfig, object parentImage, ref object[] childImages)
        {
            // Cuts the parent made by AllocParentImage into camera-sized tiles. The ref array is
            // replaced by a new array with one slot per ChildBufRowCols entry.
            try
            {
                if (parentImage == null)
                {
                    _Logger.FuncE("parentImage is null.", "AllocChildImages");
                    return ErrorVisionUnknown;
                }
                if (camConfig.ChildImage.ChildBufRowCols.Count == 0)
                {
                    _Logger.FuncE("ChildBufRowCols.Count is zero.", "AllocChildImages");
                    return ErrorVisionUnknown;
                }

                childImages = new object[camConfig.ChildImage.ChildBufRowCols.Count];
                for (int i = 0; i < childImages.Length; i++)
                {
                    // Slots start as boxed M_NULL, so a slot that no entry's PosIdx points to
                    // keeps that value.
                    childImages[i] = MIL.M_NULL;
                }
                int width = camConfig.ImageSize.Width;
                int height = camConfig.ImageSize.Height;
                for (int i = 0; i < camConfig.ChildImage.ChildBufRowCols.Count; i++)
                {
                    ChildBufRowCol childBufRowCol = camConfig.ChildImage.ChildBufRowCols[i];
                    // Tile origin is the column and row index times the camera size. Example: a
                    // 1000x800 camera, ColIdx 2 and RowIdx 1 give a child at left 2000 and top
                    // 800.
                    int left = childBufRowCol.ColIdx * width;
                    int top = childBufRowCol.RowIdx * height;
                    MIL_ID id = MIL.M_NULL;
                    MIL.MbufChild2d((MIL_ID)parentImage, left, top, width, height, ref id);
                    // PosIdx, not the loop index, chooses the slot, so the order of
                    // ChildBufRowCols does not have to match the output order.
                    if (childImages.Length > childBufRowCol.PosIdx)
                    {
                        childImages[childBufRowCol.PosIdx] = id;
                    }
                    else
                    {
                        _Logger.FuncE("[ERROR] childImages.Length <= childBufRowCol.PosIdx", "AllocChildImages");
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message, "AllocChildImages");
                return ErrorVisionUnknown;
            }
            return 0;
        }
        /// <summary>
        /// After all the captured FOV-selected images from the camera are stacked in the 2D grid array, this function allocates the parent image which consists of the child images representing all FOVs.
        /// </summary>
        public int AllocParentImage(CamConfig camConfig, ref object image)
        {
            // The parent is a grid of ColCnt x RowCnt camera-sized tiles. Example: a 1000x800
            // camera with 3 columns and 2 rows gives a 3000x1600 buffer.
            MIL_ID id = MIL.M_NULL;
            switch (camConfig.ImageSize.Channel)
            {
                case 1:
                    MIL.MbufAlloc2d(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                        camConfig.ImageSize.Width * camConfig.ChildImage.ColCnt,
                                        camConfig.ImageSize.Height * camConfig.ChildImage.RowCnt,
                                        8,
                                        MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref id);
                    break;
                case 3:
                default:
                    MIL.MbufAllocColor(GetSystem(camConfig.CamConnConfig.BoardType, camConfig.CamConnConfig.BoardSlotPos),
                                        camConfig.ImageSize.Channel,
                                        camConfig.ImageSize.Width * camConfig.ChildImage.ColCnt,
                                        camConfig.ImageSize.Height * camConfig.ChildImage.RowCnt,
                                        8,
                                        MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref id);
                    break;
            }
            // ClearImage skips an M_NULL ID, so a failed allocation reaches the return check
            // without a MIL call on it.
            ClearImage(id);
            image = id;

            return (id != MIL.M_NULL) ? 0 : ErrorVisionUnknown;
        }
        public bool IsFlipEnabled(VisionCommon.CamConfig camConfig)
        {
            if (camConfig.FlipAndRotation.ImageFlip.Equals(eImageFlip.None)) return false;
            else return true;
        }
        public bool IsRotationEnabled(VisionCommon.CamConfig camConfig)
        {
            // A nonzero rotation offset alone also counts as rotation. The offset is compared to
            // exactly 0.0.
            if (camConfig.FlipAndRotation.ImageRotation.Equals(eImageRotation.None) && camConfig.FlipAndRotation.ImageRotationOffset == 0.0) return false;
            else return true;
        }
        public bool IsHeightLongerThanWidth(CamConfig camConfig)
        {
            // True exactly for the quarter turns that exchange the image axes. 180 degrees, None
            // and every other value keep the camera's width and height.
            switch (camConfig.FlipAndRotation.ImageRotation)
            {
                case eImageRotation.Rotate_90:
                case eImageRotation.Rotate_270:
                    return true;
                default:
                    return false;
            }
        }
        #endregion BUFFER
        /// <summary>
        /// Returns the inner save's result, which is 0 on success or the error code, or the error
        /// code when the license check fails or an exception is thrown.
        /// </summary>
        public static int SaveImage(string filePath, MIL_ID imageId, Rect roi)
        {
            if (!Instance.HasValidLicense())
            {
                return ErrorVisionUnknown;
            }
            try
            {
                // The crop is a child buffer of imageId when the ROI size differs from the image
                // size. It is freed once saved.
                MIL_ID croppedImage = CropImage(imageId, roi);
                // CropImage returns imageId itself when the ROI matches the image size, and then
                // the comparison below skips the free.
                int result = SaveImage(filePath, croppedImage);
                if (croppedImage != imageId)
                {
                    FreeImage(croppedImage);
                }
                if (result != 0)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message, "SaveImage");
                return ErrorVisionUnknown;
            }

            return 0;
        }

        public static int SaveImage(string filePath, MIL_ID imageId)
        {
            if (!Instance.HasValidLicense())
            {
                return ErrorVisionUnknown;
            }
            try
            {
                // The directory is created when missing. A bare file name gives an empty folder
                // path: the file goes to the current directory.
                string folderPath = Path.GetDirectoryName(filePath);
                if (folderPath != string.Empty && Directory.Exists(folderPath) == false)
                {
                    new DirectoryInfo(folderPath).Create();
                }

                #region SAVE IMG
                // The format is chosen by the lower-cased suffix alone, without needing a dot.
                // "photo.BMP" saves as BMP, "x.jpg" as lossy JPEG, and ".jpeg", ".tif" or any
                // other ending saves PNG data under the given name.
                if (filePath.ToLower().EndsWith("bmp"))
                {
                    MIL.MbufExport(filePath, MIL.M_BMP, imageId);
                }
                else if (filePath.ToLower().EndsWith("png"))
                {
                    MIL.MbufExport(filePath, MIL.M_PNG, imageId);
                }
                else if (filePath.ToLower().EndsWith("jpg"))
                {
                    MIL.MbufExport(filePath, MIL.M_JPEG_LOSSY, imageId);
                }
                else
                {
                    MIL.MbufExport(filePath, MIL.M_PNG, imageId);
                }
                #endregion
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message, "SaveImage");
                return ErrorVisionUnknown;
            }

            return 0;
        }

        public static MIL_ID LoadImage(string filePath, eBoardType boardType, eBoardSlotPos boardSlotPos)
        {
            // Resolves or allocates the system for the board pair first, so the restored buffer is
            // owned by that system.
            return LoadImage(filePath, Instance.GetSystem(boardType, boardSlotPos));
        }
        public static MIL_ID LoadImage(string filePath, MIL_ID milSystemId)
        {
            // Three results are possible: M_NULL without a license, the error code cast to MIL_ID
            // for a missing file or an exception, or the restored buffer, which the caller frees.
            MIL_ID imgID = MIL.M_NULL;

            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            try
            {
                if (File.Exists(filePath) == false)
                {
                    return unchecked((MIL_ID)ErrorVisionUnknown);
                }

                MIL.MbufRestore(filePath, milSystemId, ref imgID);
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message, "LoadImage");
                return unchecked((MIL_ID)ErrorVisionUnknown);
            }
            return imgID;
        }

        public static int CopyImage(MIL_ID srcImage, MIL_ID dstImage)
        {
            if (!Instance.HasValidLicense())
            {
                return ErrorVisionUnknown;
            }
            // Only width and height are compared, so a gray source and a colour destination of the
            // same size pass and are copied.
            if (IsCopyableBuffer(srcImage, dstImage))
            {
                MIL.MbufCopy(srcImage, dstImage);
                return 0;
            }

            return ErrorVisionUnknown;
        }

        public static bool IsCopyableBuffer(MIL_ID srcImage, MIL_ID dstImage)
        {
            if (!Instance.HasValidLicense())
            {
                return false;
            }
            ImageSize srcImageSize = GetImageSize(srcImage);
            ImageSize dstImageSize = GetImageSize(dstImage);
            // Band count and bit depth play no part in the result.
            if (srcImageSize.Width == dstImageSize.Width && srcImageSize.Height == dstImageSize.Height)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Use this for original image only
        /// </summary>
        public static MIL_ID CloneImage(MIL_ID imageId)
        {
            // The clone is made on the system that owns the source. Only a MILException is caught
            // here, and other exceptions reach the caller.
            try
            {

                if (!Instance.HasValidLicense())
                {
                    return MIL.M_NULL;
                }
                return CloneImage(imageId, GetSystemOfBuffer(imageId));
            }
            catch (MILException ex)
            {
                _Logger.E("Mil Exception Catch >> Message(" + ex.Message + ")", "CloneImage");
                return MIL.M_NULL;
            }
        }
        /// <summary>
        /// Use this for original image only
        /// </summary>
        public static MIL_ID CloneImage(MIL_ID imageId, MIL_ID systemId)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            // The clone gets image, processing and display attributes but not the grab attribute,
            // so it cannot be a grab target. The caller frees it.
            return MIL.MbufClone(imageId, systemId, MIL.M_DEFAULT, MIL.M_DEFAULT, MIL.M_DEFAULT, MIL.M_IMAGE + MIL.M_PROC + MIL.M_DISP, 1, MIL.M_NULL);
        }

        public static MIL_ID GetCompatibleImageBuffer(MIL_ID imageId)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            ImageSize imgSize = GetImageSize(imageId);
            return GetCompatibleImageBuffer(imgSize, GetSystemOfBuffer(imageId));
        }
        public static MIL_ID GetCompatibleImageBuffer(ImageSize imageSize, eBoardType boardType, eBoardSlotPos boardSlotPos)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            return GetCompatibleImageBuffer(imageSize, Instance.GetSystem(boardType, boardSlotPos));
        }
        public static MIL_ID GetCompatibleImageBuffer(ImageSize imageSize, MIL_ID systemId)
        {
            // Only exactly one channel picks a gray buffer. Any other count, including -1 from a
            // failed size inquiry, gets a 3-band colour buffer.
            if (imageSize.Channel == 1)
            {
                return GetCompatibleGrayImageBuffer(imageSize, systemId);
            }
            else
            {
                return GetCompatibleColorImageBuffer(imageSize, systemId);
            }
        }
        public static MIL_ID GetCompatibleGrayImageBuffer(MIL_ID imageId)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            ImageSize imgSize = GetImageSize(imageId);
            return GetCompatibleGrayImageBuffer(imgSize, GetSystemOfBuffer(imageId));
        }

        public static MIL_ID GetCompatibleGrayImageBuffer(ImageSize imageSize, eBoardType boardType, eBoardSlotPos boardSlotPos)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            return GetCompatibleGrayImageBuffer(imageSize, Instance.GetSystem(boardType, boardSlotPos));
        }

        public static MIL_ID GetCompatibleGrayImageBuffer(ImageSize imageSize, MIL_ID systemId)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            MIL_ID compatibleImageBuffer = MIL.M_NULL;
            // Always 8-bit and one band, whatever the bit depth of the size passed in, and cleared
            // to 0. The caller frees the buffer.
            MIL.MbufAlloc2d(systemId, imageSize.Width, imageSize.Height, 8, MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref compatibleImageBuffer);
            MIL.MbufClear(compatibleImageBuffer, 0.0);

            return compatibleImageBuffer;
        }
        public static MIL_ID GetCompatibleColorImageBuffer(MIL_ID imageId)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            ImageSize imgSize = GetImageSize(imageId);
            return GetCompatibleColorImageBuffer(imgSize, GetSystemOfBuffer(imageId));
        }

        public static MIL_ID GetCompatibleColorImageBuffer(ImageSize imageSize, eBoardType boardType, eBoardSlotPos boardSlotPos)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            return GetCompatibleColorImageBuffer(imageSize, Instance.GetSystem(boardType, boardSlotPos));
        }

        public static MIL_ID GetCompatibleColorImageBuffer(ImageSize imageSize, MIL_ID systemId)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            MIL_ID compatibleImageBuffer = MIL.M_NULL;
            // Always 3 bands and 8 bits, whatever band count is passed in, and cleared to 0. The
            // caller frees the buffer.
            MIL.MbufAllocColor(systemId, 3L, imageSize.Width, imageSize.Height, 8, MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref compatibleImageBuffer);
            MIL.MbufClear(compatibleImageBuffer, 0.0);

            return compatibleImageBuffer;
        }
        public static MIL_ID CropImage(MIL_ID imageId, Rect roi)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            ImageSize imageSize = GetImageSize(imageId);
            // Only the size decides, so an ROI with the image's exact size returns the image
            // itself even when its offset is not zero. Any other size makes a child at the
            // truncated ROI coordinates.
            if (imageSize.Width == roi.Width && imageSize.Height == roi.Height)
            {
                return imageId;
            }
            else
            {
                return MIL.MbufChild2d(imageId, (int)roi.Left, (int)roi.Top, (int)roi.Width, (int)roi.Height, MIL.M_NULL);
            }
        }
        public static MIL_ID CropImage(MIL_ID imageId, ROI roi)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            ImageSize imageSize = GetImageSize(imageId);
            // The ROI must be strictly smaller in both dimensions to get a child. Example: a
            // 1000x800 image with a 1000x400 ROI returns the whole image, unlike the Rect
            // overload.
            if (imageSize.Width > roi.Width && imageSize.Height > roi.Height)
            {
                return MIL.MbufChild2d(imageId, (int)roi.Left, (int)roi.Top, (int)roi.Width, (int)roi.Height, MIL.M_NULL);
            }
            else
            {
                return imageId;
            }
        }
        public static int FreeImage(MIL_ID imageId)
        {
            if (!Instance.HasValidLicense())
            {
                return ErrorVisionUnknown;
            }
            // M_NULL is skipped and counts as success, so callers can free unconditionally.
            if (imageId != MIL.M_NULL)
            {
                MIL.MbufFree(imageId);
            }

            return 0;
        }

        public static int FreeImage(object imageId)
        {
            if (!Instance.HasValidLicense())
            {
                return ErrorVisionUnknown;
            }
            // The object is unboxed to MIL_ID before freeing, so it must hold a boxed MIL_ID.
            if (imageId != null)
            {
                MIL.MbufFree((MIL_ID)imageId);
            }

            return 0;
        }

        public static int FreeProcImages(int bufferSize, object[] images)
        {
            if (images == null)
            {
                return ErrorVisionUnknown;
            }
            // Frees the first bufferSize slots filled by AllocProcImages. A null slot makes the
            // unboxing cast throw, because MIL_ID is a value type.
            for (int procIdx = 0; procIdx < bufferSize; procIdx++)
            {
                FreeImage((MIL_ID)images[procIdx]);
            }

            return 0;
        }
        public static ImagePoint GetRectCenter(Rect roi)
        {
            // Integer ROI example: Left 100 and Width 50 give x 125. Odd sizes give a half pixel,
            // for example Width 51 gives 125.5.
            return new ImagePoint(roi.Left + roi.Width / 2, roi.Top + roi.Height / 2);
        }
        public static ImagePoint GetImageCenter(MIL_ID imageId)
        {
            if (!Instance.HasValidLicense())
            {
                return new ImagePoint(0.0, 0.0);
            }
            var imageSize = GetImageSize(imageId);
            // Half of each dimension as a double, so a 1001-pixel width gives 500.5. Without a
            // license the result is (0, 0).
            return new ImagePoint(imageSize.Width * 0.5, imageSize.Height * 0.5);
        }

        public static ImageSize GetImageSize(MIL_ID imageId)
        {
            if (!Instance.HasValidLicense())
            {
                return new ImageSize();
            }
            int width = -1;
            int height = -1;
            int channel = -1;
            int bitDepth = -1;
            try
            {
                // The four inquiries run in order. If a later one throws, the earlier fields keep
                // their values and the rest stay -1.
                width = (int)MIL.MbufInquire(imageId, MIL.M_SIZE_X);
                height = (int)MIL.MbufInquire(imageId, MIL.M_SIZE_Y);
                channel = (int)MIL.MbufInquire(imageId, MIL.M_SIZE_BAND);
                bitDepth = (int)MIL.MbufInquire(imageId, MIL.M_SIZE_BIT);
            }
            catch (Exception)
            {
                //don't need to report exception. because window open is delayed.
            }
            return new ImageSize { Width = width, Height = height, Channel = channel, BitDepth = bitDepth };
        }

        /// <summary>
        /// The rotation-aware size of the cropped image: ratios are applied to the camera size and
        /// truncated, then the axes are swapped for 90 or 270 degrees, matching AllocCroppedImage.
        /// </summary>
        public ImageSize GetImageSize(VisionCommon.CamConfig camConfig)
        {
            ImageSize size = new ImageSize();
            if (IsHeightLongerThanWidth(camConfig))
            {
                size.Width = (int)(camConfig.ImageSize.Height * camConfig.ImageSizeRatioY);
                size.Height = (int)(camConfig.ImageSize.Width * camConfig.ImageSizeRatioX);
            }
            else
            {
                size.Width = (int)(camConfig.ImageSize.Width * camConfig.ImageSizeRatioX);
                size.Height = (int)(camConfig.ImageSize.Height * camConfig.ImageSizeRatioY);
            }
            size.Channel = camConfig.ImageSize.Channel;
            size.BitDepth = camConfig.ImageSize.BitDepth;
            return size;
        }

        public static bool ImageSizeEquals(MIL_ID image1, MIL_ID image2)
        {
            ImageSize imageSize1 = GetImageSize(image1);
            ImageSize imageSize2 = GetImageSize(image2);

            return ImageSizeEquals(imageSize1, imageSize2);
        }

        public static bool ImageSizeEquals(ImageSize imageSize1, ImageSize imageSize2)
        {
            // All four fields must match. Sizes from two buffers whose inquiries both failed
            // compare as equal at -1.
            if (imageSize1.Width != imageSize2.Width ||
                imageSize1.Height != imageSize2.Height ||
                imageSize1.BitDepth != imageSize2.BitDepth ||
                imageSize1.Channel != imageSize2.Channel)
            {
                return false;
            }
            return true;
        }
        public static bool IsImageSizeNull(ImageSize imageSize)
        {
            // Only width and height are checked, matching the -1 values GetImageSize leaves when
            // the inquiry throws.
            if (imageSize.Width == -1 && imageSize.Height == -1)
            {
                return true;
            }
            return false;
        }

        public static bool IsColorImage(MIL_ID imageId)
        {
            if (!Instance.HasValidLicense())
            {
                return false;
            }
            ImageSize imageSize = GetImageSize(imageId);
            // Any band count other than 1 counts as colour, including -1 from a failed inquiry.
            return imageSize.Channel != 1;
        }

        public static byte[] ConvertMilToByteArry(MIL_ID imageId)
        {
            ImageSize imageSize = GetImageSize(imageId);
            // The array holds width x height x bands bytes, one byte per sample for 8-bit buffers,
            // and MbufGet2d fills it with the buffer's data.
            byte[] dstBuffer = new byte[imageSize.Width * imageSize.Height * imageSize.Channel];
            MIL.MbufGet2d(imageId, 0L, 0L, imageSize.Width, imageSize.Height, dstBuffer);
            return dstBuffer;
        }

        public static void ConvertByteArryToMil(byte[] byteArry, int width, int height, ref MIL_ID imageId)
        {
            ImageSize imageSize = GetImageSize(imageId);
            // Only exactly 3 bands use the colour path. Any other count goes through MbufPut2d,
            // which for a gray buffer expects width x height bytes. The ID is passed by ref but
            // never reassigned.
            if (imageSize.Channel == 3)
            {
                // Packed, interleaved 24-bit colour, so byteArry must hold width*height*3 bytes
                // in pixel order rather than one plane per band.
                MIL.MbufPutColor2d(imageId, MIL.M_PACKED + MIL.M_BGR24, MIL.M_ALL_BANDS, 0L, 0L, width, height, byteArry);
            }
            else
            {
                MIL.MbufPut2d(imageId, 0L, 0L, width, height, byteArry);
            }
        }
        public static MIL_ID ConvertToGray(MIL_ID colorImageId)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            // The gray buffer is new, on the source's system and the same size. The caller frees
            // it.
            MIL_ID grayImageId = GetCompatibleGrayImageBuffer(colorImageId);
            ConvertToGray(colorImageId, grayImageId);

            return grayImageId;
        }
        public static int ConvertToGray(MIL_ID colorImageId, MIL_ID grayImageId)
        {
            if (!Instance.HasValidLicense())
            {
                return ErrorVisionUnknown;
            }
            // M_RGB_TO_L writes a luminance value for each pixel of the colour source into the
            // one-band destination.
            MIL.MimConvert(colorImageId, grayImageId, MIL.M_RGB_TO_L);

            return 0;
        }
        public static MIL_ID ConvertGrayToRGB(MIL_ID imageId, eBoardType boardType, eBoardSlotPos boardSlotPos)
        {
            if (!Instance.HasValidLicense())
            {
                return MIL.M_NULL;
            }
            ImageSize imageSize = GetImageSize(imageId);
            // A source that is already colour is cloned rather than returned, so the caller always
            // gets a new buffer to free.
            if (IsColorImage(imageSize))
            {
                return CloneImage(imageId);
            }
            MIL_ID imgRGB = MIL.M_NULL;
            // Copying the gray plane into the red, green and blue bands gives a colour buffer in
            // which each pixel has equal channels.
            MIL.MbufAllocColor(Instance.GetSystem(boardType, boardSlotPos), 3L, imageSize.Width, imageSize.Height, 8, MIL.M_IMAGE + MIL.M_GRAB + MIL.M_PROC + MIL.M_DISP, ref imgRGB);
            MIL.MbufCopyColor(imageId, imgRGB, MIL.M_RED);
            MIL.MbufCopyColor(imageId, imgRGB, MIL.M_GREEN);
            MIL.MbufCopyColor(imageId, imgRGB, MIL.M_BLUE);

            return imgRGB;
        }

        public static Bitmap ConvertToBitmap(MIL_ID image)
        {
            Bitmap bitmap;
            // An M_NULL image, or any failure below, gives the default thumbnail instead of
            // throwing.
            if (image == MIL.M_NULL)
            {
                return ThumbnailUtil.GetDefaultImage();
            }
            try
            {
                ImageSize imageSize = GetImageSize(image);
                // A failed size inquiry gives -1 for all fields, the product is negative, the
                // array allocation throws and the catch returns the default thumbnail.
                byte[] buffer = new byte[imageSize.Width * imageSize.Height * imageSize.Channel];
                Bitmap mapImage;
                if (imageSize.Channel == 3)
                {
                    // Packed, interleaved 24-bit colour, so the buffer layout matches a
                    // Format24bppRgb row of width*3 bytes with no padding between rows.
                    MIL.MbufGetColor2d(image, MIL.M_PACKED + MIL.M_RGB24, MIL.M_ALL_BANDS, 0L, 0L, imageSize.Width, imageSize.Height, buffer);
                    mapImage = new Bitmap(imageSize.Width, imageSize.Height, PixelFormat.Format24bppRgb);
                }
                else
                {
                    MIL.MbufGet2d(image, 0L, 0L, imageSize.Width, imageSize.Height, buffer);
                    // The gray values are written as palette indices, so the palette is set to the
                    // gray ramp: index i shows gray level i.
                    mapImage = new Bitmap(imageSize.Width, imageSize.Height, PixelFormat.Format8bppIndexed);
                    ColorPalette palette = mapImage.Palette;
                    for (int i = 0; i < palette.Entries.Length; i++)
                    {
                        palette.Entries[i] = Color.FromArgb(i, i, i);
                    }
                    mapImage.Palette = palette;
                }
                // Rows are copied one by one because a GDI+ bitmap pads each stride to a multiple
                // of 4 bytes. Example: a 1001-pixel gray row is 1001 bytes in the buffer but 1004
                // bytes in the bitmap.
                int lineByte = mapImage.Width * imageSize.Channel;
                BitmapData data = mapImage.LockBits(new Rectangle(0, 0, mapImage.Width, mapImage.Height), ImageLockMode.WriteOnly, mapImage.PixelFormat);
                for (int y = 0; y < mapImage.Height; y++)
                {
                    Marshal.Copy(buffer, y * lineByte, data.Scan0 + y * data.Stride, lineByte);
                }
                mapImage.UnlockBits(data);

                bitmap = mapImage;
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message, "ConvertToBitmap");
                bitmap = ThumbnailUtil.GetDefaultImage();
            }
            return bitmap;
        }

        public static bool IsColorImage(ImageSize imageSize)
        {
            return imageSize.Channel != 1;
        }

        public static void ClearImage(MIL_ID image)
        {
            if (!Instance.HasValidLicense())
            {
                return;
            }
            // Fills every band with 0. An M_NULL ID is skipped.
            if (image != MIL.M_NULL)
            {
                MIL.MbufClear(image, 0.0);
            }
        }

        public static void ClearImage(object image)
        {
            if (!Instance.HasValidLicense())
            {
                return;
            }
            // Null is skipped, and any other value is unboxed as a MIL_ID before clearing.
            if (image != null)
            {
                MIL.MbufClear((MIL_ID)image, 0.0);
            }
        }
        public static int GetSharpnessWithCropRoi(MIL_ID image, Rect cropRoi)
        {
            // When the ROI is smaller than the image, the child buffer created here is freed
            // after measuring.
            MIL_ID child = CropImage(image, cropRoi);
            int sharpness = GetSharpness(child);
            if (child != image)
            {
                FreeImage(child);
            }
            return sharpness;
        }
        public static int GetSharpnessWithCropRoi(MIL_ID image, ROI cropRoi)
        {
            // The ROI crop rule applies, so the child exists only when the ROI is strictly smaller
            // than the image in both dimensions. It is freed after measuring.
            MIL_ID child = CropImage(image, cropRoi);
            int sharpness = GetSharpness(child);
            if (child != image)
            {
                FreeImage(child);
            }
            return sharpness;
        }
        public static int GetSharpness(MIL_ID image)
        {
            MIL_INT sharpness = 0;
            // No digitizer is passed, so MdigFocus only scores the given buffer with the sharpness
            // method. The result covers the whole buffer passed in and is truncated to int.
            MIL.MdigFocus(MIL.M_NULL, image, MIL.M_DEFAULT, null, IntPtr.Zero, MIL.M_DEFAULT, MIL.M_DEFAULT, MIL.M_DEFAULT, MIL.M_DEFAULT, MIL.M_SHARPNESS_FOCUS, ref sharpness);

            return (int)sharpness;
        }

        public static BrightnessResult GetBrightnessWithCropRoi(MIL_ID image, Rect cropRoi)
        {
            MIL_ID child = CropImage(image, cropRoi);
            // Statistics cover only the cropped area, while the reported point is the centre of
            // the Rect in the full image's coordinates.
            BrightnessResult brightness = GetBrightness(child, GetRectCenter(cropRoi));
            if (child != image)
            {
                FreeImage(child);
            }
            return brightness;
        }
        public static BrightnessResult GetBrightnessWithCropRoi(MIL_ID image, ROI cropRoi)
        {
            MIL_ID child = CropImage(image, cropRoi);
            // Same as the Rect overload but with the ROI crop rule, and the ROI's own Center is
            // reported as the point.
            BrightnessResult brightness = GetBrightness(child, cropRoi.Center);
            if (child != image)
            {
                FreeImage(child);
            }
            return brightness;
        }
        /// <summary>
        /// The point is only carried into the result and plays no part in the calculation. Mean,
        /// minimum and maximum are computed over the whole buffer and read as integers.
        /// </summary>
        public static BrightnessResult GetBrightness(MIL_ID image, ImagePoint imagePoint)
        {
            MIL_ID imgStat = MIL.M_NULL;
            MIL_ID resultStat = MIL.M_NULL;
            MIL_INT meanValue = 0;
            MIL_INT minValue = 0;
            MIL_INT maxValue = 0;

            // The statistics context and result live on the buffer's own system, and both are
            // freed before returning.
            MIL.MimAlloc(GetSystemOfBuffer(image), MIL.M_STATS_CONTAINER, MIL.M_DEFAULT, ref imgStat);
            MIL.MimAllocResult(GetSystemOfBuffer(image), MIL.M_DEFAULT, MIL.M_STATS_LIST, ref resultStat);
            MIL.MimControl(imgStat, MIL.M_STAT_MEAN, MIL.M_ENABLE);
            MIL.MimControl(imgStat, MIL.M_STAT_MIN, MIL.M_ENABLE);
            MIL.MimControl(imgStat, MIL.M_STAT_MAX, MIL.M_ENABLE);
            MIL.MimStatCalculate(imgStat, image, resultStat, MIL.M_DEFAULT);
            MIL.MimGetResult(resultStat, MIL.M_STAT_MEAN, ref meanValue);
            MIL.MimGetResult(resultStat, MIL.M_STAT_MIN, ref minValue);
            MIL.MimGetResult(resultStat, MIL.M_STAT_MAX, ref maxValue);

            MIL.MimFree(resultStat);
            MIL.MimFree(imgStat);

            return new BrightnessResult(imagePoint, (int)meanValue, (int)minValue, (int)maxValue);
        }
        public static MIL_ID GetOverlayImage(IMilCameraDisplay milCameraDisplay, object grabImage = null)
        {
            try
            {
                MIL_ID imageOri = MIL.M_NULL;
                // With no grab image the display's current image is used. A grab image given by
                // the caller is used as is.
                if (grabImage == null)
                {
                    imageOri = milCameraDisplay.GetImage();
                }
                else
                {
                    imageOri = (MIL_ID)grabImage;
                }
                // The copy is a new 3-band buffer of the same size even for a gray source, so
                // coloured graphics can be drawn on it. The caller frees it.
                MIL_ID imgDrawn = GetCompatibleColorImageBuffer(imageOri);
                CopyImage(imageOri, imgDrawn);
                // Draws the display's graphic list into the pixels of the copy, so the annotations
                // are kept when the copy is saved.
                MIL.MgraDraw(milCameraDisplay.GetGraphicListId(), imgDrawn, MIL.M_DEFAULT);

                return imgDrawn;
            }
            catch (MILException ex)
            {
                _Logger.E("Mil Exception Catch >> Message(" + ex.Message + ")", "GetOverlayImage");
            }
            // Reached only after a MILException. Other exceptions propagate to the caller.
            return MIL.M_NULL;
        }
        public static int SaveScreenShot(string filePath, List<FovInfo> fovInfos, eDisplayType displayType, object image = null)
        {
            Dictionary<FovInfo, MIL_ID> overlayImages = new Dictionary<FovInfo, MIL_ID>();
            MIL_ID gridBuffer = MIL.M_NULL;
            try
            {
                foreach (FovInfo fovInfo in fovInfos)
                {
                    // When an image is given, the same image is used under every FOV's graphics.
                    // Otherwise each FOV's own displayed image is used.
                    IMilCameraDisplay milCameraDisplay = CameraDisplayManager.GetDisplay(fovInfo, displayType) as IMilCameraDisplay;
                    MIL_ID overlayImage = GetOverlayImage(milCameraDisplay, image);
                    overlayImages[fovInfo] = overlayImage;
                }

                if (0 < overlayImages.Count)
                {
                    ImageSize gridSize = GetScreenShotImageSize(overlayImages, displayType);
                    // A null size means no left-top FOV could be found, and the finally block
                    // still frees every overlay.
                    if (gridSize == null)
                    {
                        return ErrorVisionUnknown;
                    }
                    // The grid is allocated on the system of the first overlay in the dictionary.
                    gridBuffer = GetCompatibleColorImageBuffer(gridSize, GetSystemOfBuffer(overlayImages.Values.ToList()[0]));

                    (FovInfo leftTopFovInfo, eFovUiPos leftTopFovUiPos) = ScreenShotUtil.GetLeftTopFovInfo(overlayImages.Keys.ToList(), displayType);

                    (int leftTopRowIdx, int leftTopColIdx) = FovRecipe.GetFovUiPosRowCol(leftTopFovUiPos);
                    // The left-top FOV's row and column are the origin, so each tile goes at its
                    // row and column offset times its own overlay size. Example: origin row 0,
                    // column 1 and a FOV at row 1, column 2 with a 640x480 overlay gives an offset
                    // of (640, 480).
                    foreach (FovInfo fovInfo in fovInfos)
                    {
                        FovRecipe fovRecipe = VisionRecipeManager.GetFovRecipe(fovInfo);
                        // Stays 0 when no MainUiRecipe matches the display type. When several
                        // match, the last one wins.
                        eFovUiPos fovUiPos = 0;
                        foreach (MainUiRecipe mainUiRecipe in fovRecipe.MainUiRecipes)
                        {
                            if (mainUiRecipe.MainDisplayType == displayType)
                            {
                                fovUiPos = mainUiRecipe.FovUiPos;
                            }
                        }

                        (int rowIdx, int colIdx) = FovRecipe.GetFovUiPosRowCol(fovUiPos);
                        ImageSize imageSize = GetImageSize(overlayImages[fovInfo]);
                        // MbufCopyClip drops the parts of a tile that fall outside the grid, so a
                        // tile beyond the 2x2 size is clipped rather than raising an error.
                        MIL.MbufCopyClip(overlayImages[fovInfo], gridBuffer, (colIdx - leftTopColIdx) * imageSize.Width, (rowIdx - leftTopRowIdx) * imageSize.Height);
                    }
                    // The save runs before the finally block, so the grid and overlays are freed
                    // only after the file is written.
                    return SaveImage(filePath, gridBuffer);
                }
            }
            catch (Exception ex)
            {
                _Logger.E(ex.Message, "SaveScreenShot");
                return ErrorVisionUnknown;
            }
            finally
            {
                // Runs on every path, including the early returns. FreeImage skips an M_NULL grid.
                FreeImage(gridBuffer);
                foreach (MIL_ID overlayImage in overlayImages.Values)
                {
                    FreeImage(overlayImage);
                }
            }

            // With no FOV given there is nothing to save.
            return 0;
        }

        private static ImageSize GetScreenShotImageSize(Dictionary<FovInfo, MIL_ID> overlayImages, eDisplayType displayType)
        {
            if (0 < overlayImages.Count)
            {
                (FovInfo leftTopFovInfo, eFovUiPos leftTopFovUiPos) = ScreenShotUtil.GetLeftTopFovInfo(overlayImages.Keys.ToList(), displayType);
                // At most a 2x2 grid is sized: the left-top overlay's size is doubled in width
                // when a right neighbour exists and in height when a bottom neighbour exists.
                // Example: 640x480 with both neighbours gives 1280x960.
                if (leftTopFovInfo == null)
                {
                    return null;
                }
                ImageSize imageSize = GetImageSize(overlayImages[leftTopFovInfo]);
                // Forced to 3 channels so the grid matches the colour overlays even when the
                // camera is gray.
                imageSize.Channel = 3;
                if (ScreenShotUtil.HasRightFov(leftTopFovInfo, leftTopFovUiPos, overlayImages.Keys.ToList(), displayType))
                {
                    imageSize.Width *= 2;
                }

                if (ScreenShotUtil.HasBottomFov(leftTopFovInfo, leftTopFovUiPos, overlayImages.Keys.ToList(), displayType))
                {
                    imageSize.Height *= 2;
                }

                return imageSize;
            }
            return null;
        }
    }
}
