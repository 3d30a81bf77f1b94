using Aurora.Api;
using Aurora.Api.DataType;

namespace VisionCommon
{
    /// <summary>
    /// The program's environment, started with a default entry for each setting that the vision
    /// side reads. The program changes a setting by assigning a new object to its key.
    /// </summary>
    public static class VisionEnv
    {
        public static AuroraEnvironment AuroraEnv { get; } = CreateAuroraEnv();

        private static AuroraEnvironment CreateAuroraEnv()
        {
            AuroraEnvironment auroraEnv = new AuroraEnvironment();
            auroraEnv.SettingEntry["Equipment"] = new EquipmentInfo();
            auroraEnv.SettingEntry[VisionKeys.VisionSettingKey] = new VisionSetting();
            return auroraEnv;
        }
    }

    public static class VisionKeys
    {
        public const string VisionSettingKey = "Vision";
    }

    public class VisionSetting
    {
        public eMilErrPrint MilErrPrint { get; set; }
    }

    /// <summary>
    /// Where MIL errors go: nowhere, a console line, or an exception.
    /// </summary>
    public enum eMilErrPrint
    {
        Off,
        Console,
        Monitor
    }

    public static class EquipmentInfoManager
    {
        public static EquipmentInfo EquipmentInfo => VisionEnv.AuroraEnv.SettingEntry["Equipment"] as EquipmentInfo;
    }
}
