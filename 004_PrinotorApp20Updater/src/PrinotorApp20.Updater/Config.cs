/*
 * Supplies the fixed names the updater uses: the target's process name, its launch file, its
 * per-user data folder and the update staging subfolder.
 */
using System.Windows;

namespace Updater
{
    class Config
    {
        public string TargetAppName { get { return "Prinotor App 2.0"; }}
        public string TargetAppLaunchFilePath { get { return TargetAppName + ".exe"; } }
        public string TargetAppUserFolderName { get { return "Prinotor App 2.0"; } }
        public string TargetAppUpdateFolderName { get { return "tempUpdateData"; } }
    }
}
