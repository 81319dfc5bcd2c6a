using StringResources;
using OLMConverterWizard.Properties;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.CodeDom.Compiler;

namespace OLMConverterWizard.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance;

        static Settings()
        {
            Settings.defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());
        }

        public Settings()
        {
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        [UserScopedSetting]
        public bool clipboard_detection
        {
            get
            {
                return (bool)base[StringTable.GetString(19535)];
            }
            set
            {
                base[StringTable.GetString(19535)] = value;
            }
        }

        public static Settings Default
        {
            get
            {
                return Settings.defaultInstance;
            }
        }

        [DefaultSettingValue("0")]
        [DebuggerNonUserCode]
        [UserScopedSetting]
        public int delete_mode
        {
            get
            {
                return (int)base[StringTable.GetString(19574)];
            }
            set
            {
                base[StringTable.GetString(19574)] = value;
            }
        }

        [DefaultSettingValue("0")]
        [DebuggerNonUserCode]
        [UserScopedSetting]
        public int delete_stats
        {
            get
            {
                return (int)base[StringTable.GetString(19597)];
            }
            set
            {
                base[StringTable.GetString(19597)] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool dont_scan_hidden_folders
        {
            get
            {
                return (bool)base[StringTable.GetString(19622)];
            }
            set
            {
                base[StringTable.GetString(19622)] = value;
            }
        }

        [DefaultSettingValue("False")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public bool hide_scan_errors
        {
            get
            {
                return (bool)base[StringTable.GetString(19671)];
            }
            set
            {
                base[StringTable.GetString(19671)] = value;
            }
        }

        [DefaultSettingValue("True")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public bool ignore_0kb_files
        {
            get
            {
                return (bool)base[StringTable.GetString(19704)];
            }
            set
            {
                base[StringTable.GetString(19704)] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        [DebuggerNonUserCode]
        public bool ignore_deletion_errors
        {
            get
            {
                return (bool)base[StringTable.GetString(19737)];
            }
            set
            {
                base[StringTable.GetString(19737)] = value;
            }
        }

        [DefaultSettingValue("System Volume Information\r\nRECYCLER\r\nPapierkorb\r\nRecycled\r\nNtUninstall\r\n$RECYCLE.BIN\r\nGAC_MSIL")]
        [DebuggerNonUserCode]
        [UserScopedSetting]
        public string ignore_directories
        {
            get
            {
                return (string)base[StringTable.GetString(19782)];
            }
            set
            {
                base[StringTable.GetString(19782)] = value;
            }
        }

        [DefaultSettingValue("*.tmp\r\ndesktop.ini\r\nThumbs.db")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public string ignore_files
        {
            get
            {
                return (string)base[StringTable.GetString(19819)];
            }
            set
            {
                base[StringTable.GetString(19819)] = value;
            }
        }

        [DefaultSettingValue("10")]
        [DebuggerNonUserCode]
        [UserScopedSetting]
        public decimal infinite_loop_detection_count
        {
            get
            {
                return (decimal)base[StringTable.GetString(19844)];
            }
            set
            {
                base[StringTable.GetString(19844)] = value;
            }
        }

        [DefaultSettingValue("True")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public bool keep_system_folders
        {
            get
            {
                return (bool)base[StringTable.GetString(19903)];
            }
            set
            {
                base[StringTable.GetString(19903)] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("C:\\")]
        [DebuggerNonUserCode]
        public string last_used_directory
        {
            get
            {
                return (string)base[StringTable.GetString(19942)];
            }
            set
            {
                base[StringTable.GetString(19942)] = value;
            }
        }

        [DefaultSettingValue("-1")]
        [DebuggerNonUserCode]
        [UserScopedSetting]
        public decimal max_depth
        {
            get
            {
                return (decimal)base[StringTable.GetString(19981)];
            }
            set
            {
                base[StringTable.GetString(19981)] = value;
            }
        }

        [DefaultSettingValue("80")]
        [DebuggerNonUserCode]
        [UserScopedSetting]
        public decimal pause_between
        {
            get
            {
                return (decimal)base[StringTable.GetString(20000)];
            }
            set
            {
                base[StringTable.GetString(20000)] = value;
            }
        }
    }
}
