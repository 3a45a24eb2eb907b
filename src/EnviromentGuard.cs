/*
 * Registers the "gsql" file extension with a custom editor in the current user's Visual Studio
 * registry. CheckEnviroment picks the experimental-instance keys or the normal ones and stores
 * them in two static fields. It then calls CheckGSQLFileMapping, which reads those fields and so
 * depends on that earlier step. Keys are created only when missing, and values are written only
 * into newly created keys, so repeated runs leave existing entries unchanged.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace VALRELIO.Studio.VSExtension.Designer
{
    public static class EnviromentGuard
    {
        private const string REG_VS_PATH = @"Software\Microsoft\VisualStudio\10.0";
        private const string REG_VS_CONFIG_PATH = @"Software\Microsoft\VisualStudio\10.0_Config";
        private const string REG_VS_EXP_PATH = @"Software\Microsoft\VisualStudio\10.0Exp";
        private const string REG_VS_EXP_CONFIG_PATH = @"Software\Microsoft\VisualStudio\10.0Exp_Config";

        /// <summary>
        /// 检查环境是否合适，如果不合适，自动配置为合适状态.
        /// </summary>
        public static void CheckEnviroment()
        {
            // Contains is case-sensitive, so only a package folder path containing "Exp" with that
            // casing selects the experimental keys.
            if (DesignerPackage.Instance.PackageFolder.Contains("Exp"))
            {
                // Both keys are opened writable; OpenSubKey returns null when a key does not
                // exist, so these keys must already be present.
                _vsReg = Registry.CurrentUser.OpenSubKey(REG_VS_EXP_PATH, true);
                _vsConfigReg = Registry.CurrentUser.OpenSubKey(REG_VS_EXP_CONFIG_PATH, true);
            }
            else
            {
                _vsReg = Registry.CurrentUser.OpenSubKey(REG_VS_PATH, true);
                _vsConfigReg = Registry.CurrentUser.OpenSubKey(REG_VS_CONFIG_PATH, true);
            }

            CheckGSQLFileMapping();
        }

        /// <summary>
        /// 检查GSQL文件映射
        /// </summary>
        private static void CheckGSQLFileMapping()
        {
            // The editor entry goes under the config hive's FileExtensionMapping, keyed by the
            // braced editor GUID.
            RegistryKey mappingKey = _vsConfigReg.OpenSubKey("FileExtensionMapping", true);
            if (mappingKey == null)
            {
                mappingKey = _vsConfigReg.CreateSubKey("FileExtensionMapping");
            }
            // In the format string "{{" and "}}" produce literal braces, so "{{{0}}}" with "X"
            // gives "{X}".
            string guid = String.Format("{{{0}}}", "6474F68B-B832-4EC2-A171-D12B177D0CB0");
            RegistryKey guidExists = mappingKey.OpenSubKey(guid, true);
            // Values are written only when this key is created here; an existing key is kept even
            // if its values differ.
            if (guidExists == null)
            {
                guidExists = mappingKey.CreateSubKey(guid);
                guidExists.SetValue(null, "GSQL编辑器");
                guidExists.SetValue("DisplayName", "#103");
                guidExists.SetValue("Package", String.Format("{{{0}}}", "7285a454-9625-4590-bf44-1fcf1d6c613c"));
                guidExists.SetValue("EditorGUID", guid);
            }

            // Default Editors\gsql names the editor GUID as Custom, with Type stored as DWORD 1.
            RegistryKey mapping2Key = _vsReg.OpenSubKey("Default Editors", true);
            if (mapping2Key == null)
            {
                mapping2Key = _vsReg.CreateSubKey("Default Editors");
            }
            RegistryKey subMappingKey = mapping2Key.OpenSubKey("gsql", true);
            if(subMappingKey == null)
            {
                subMappingKey = mapping2Key.CreateSubKey("gsql");
                subMappingKey.SetValue("Custom", guid);
                subMappingKey.SetValue("Type",1, RegistryValueKind.DWord);
            }

            // FileExtensionMapping\gsql in the main hive gets the editor GUID as its default
            // value.
            RegistryKey mapping3Key = _vsReg.OpenSubKey("FileExtensionMapping", true);
            if(mapping3Key == null)
            {
                mapping3Key = _vsReg.CreateSubKey("FileExtensionMapping");
            }
            RegistryKey subMapping3Key = mapping3Key.OpenSubKey("gsql", true);
            if (subMapping3Key == null)
            {
                subMapping3Key = mapping3Key.CreateSubKey("gsql");
                subMapping3Key.SetValue(null, guid);
                subMapping3Key.SetValue("LogViewID", "{00000000-0000-0000-0000-000000000000}");
            }
        }

        /// <summary>
        /// Set by CheckEnviroment and read by CheckGSQLFileMapping.
        /// </summary>
        private static RegistryKey _vsReg;
        private static RegistryKey _vsConfigReg;
    }
}
