/*
 * Tracks which of the two configured documents, keyed "prinotor" and "torberio", still need
 * confirming, and records confirmations. GetAGBToConfirm compares each configured version with the
 * version stored in the database, and confirmAGB stores the configured version under the matching
 * database key. Every lookup indexes the dictionary read from Shared.Config with no key check, so
 * an unknown name throws KeyNotFoundException.
 */
using System.Collections.Generic;
using BribeRen.Model;
using BribeRen.UI;
using System.IO;

namespace BribeRen
{
    public static class AGBManager
    {
        private static Dictionary<string, Dictionary<string, dynamic>> agbFiles = Shared.Config.agbFiles;
        public const string PrinotorAGB = "prinotor";
        public const string TorberioAGB = "torberio";
        public const string PrinotorAGBIdentifier = "conditions_prinotor";
        public const string TorberioAGBIdentifier = "conditions_torberio";
        public const string AGBDocumentIdentifier = "document_identifier";
        public const string AGBVersion = "version";
        public const string AGBFile = "file";

        /// <summary>
        /// Hands back the configured entry itself rather than a copy, so a caller that edits it
        /// changes what the other methods here read.
        /// </summary>
        public static Dictionary<string, object> GetAGBDetails(string agbName) { return agbFiles[agbName]; }

        public static List<string> GetAGBToConfirm() 
        {
            List<string> ret = new List<string>();
            var newPrinotorVersion = agbFiles[PrinotorAGB][AGBVersion];
            var newTorberioVersion = agbFiles[TorberioAGB][AGBVersion];

            var confirmedPrinotorVersion = Database.GetGeneralReferenceValue<string>(GeneralValue.Key.PrinotorAgbConfirmed);
            var confirmedTorberioVersion = Database.GetGeneralReferenceValue<string>(GeneralValue.Key.TorberioAgbConfirmed);

            // The versions are dynamic, so == is resolved at run time. If nothing has been stored
            // yet, the null value never equals a configured version, so that document is listed.
            bool prinotorAGBConfirmed = newPrinotorVersion == confirmedPrinotorVersion;
            bool torberioAGBConfirmed = newTorberioVersion == confirmedTorberioVersion;

            string prinotorAGBFile = new FileInfo(agbFiles[PrinotorAGB][AGBFile]).FullName;
            string torberioAGBFile = new FileInfo(agbFiles[TorberioAGB][AGBFile]).FullName;
            // A document is listed only when its version differs and its file exists. For example,
            // configured "2" against stored "1" with no file on disk adds nothing.
            if (!prinotorAGBConfirmed && new FileInfo(prinotorAGBFile).Exists) ret.Add(PrinotorAGB);
            if (!torberioAGBConfirmed && new FileInfo(torberioAGBFile).Exists) ret.Add(TorberioAGB);

            return ret;
        }

        /// <summary>
        /// Any name other than the two constants is still looked up, so it throws if missing, but
        /// the switch then stores nothing.
        /// </summary>
        internal static void confirmAGB(string agbFile) 
        {
            string version = agbFiles[agbFile][AGBVersion];
            switch (agbFile)
            {
                case PrinotorAGB: Database.SetGeneralValue(GeneralValue.Key.PrinotorAgbConfirmed, version); break;
                case TorberioAGB: Database.SetGeneralValue(GeneralValue.Key.TorberioAgbConfirmed, version); break;
            }
        }

        internal static string GetAGBFile(string agbFile) 
        {
            var fileName = agbFiles[agbFile][AGBFile];
            string holder = null;
            // A relative path is resolved against the current working directory. A null file entry
            // yields null, and existence is not checked here.
            if (fileName != null) holder = new FileInfo(fileName).FullName; 
            return holder;
        }
    }
}
