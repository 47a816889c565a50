/*
 * Describes one file to fetch or delete: its source and source kind, where it goes, its expected
 * length and checksum, and optional credentials. Two values are equal when SourcePath and
 * SourceType match, whatever their destination, length or checksum.
 */
using System;
using System.IO;

namespace BribeRen {
    public struct FileDownloadInfo {
        public string SourcePath { get; set; }
        public FileType SourceType { get; set; }
        public string AbsoluteDestinationPath { get; set; }
        public long Length { get; set; }
        public OperationType Operation { get; set; }
        public string ExpectedChecksum { get; set; }
        public string DestinationFilename { get; set; }
        public string SourceUsername { get; set; } // null: the session's user; empty: no authentication
        public string SourcePassword { get; set; }

        public enum FileType {
            PublicAbsolute,
            PublicRelative,
            PublicURL,
            PrivateAbsolute,
            PrivateRelative,
            PrivateURL,
            PrivateHashed,
            UpdatePackage,
            WebTemplate,
            ClientUpdate,
            BestellfixFile,
        }

        public enum OperationType {
            Update, // File will be saved
            Delete // File will be deleted
        }
        
        public override bool Equals(object obj) {
            if (obj is FileDownloadInfo) {
                var fileDownloadInfo = (FileDownloadInfo)obj;
                // Equals is called on the other value's SourcePath, so comparing against a
                // FileDownloadInfo whose SourcePath is null throws NullReferenceException.
                if (fileDownloadInfo.SourcePath.Equals(SourcePath)) {
                    return fileDownloadInfo.SourceType == SourceType;
                }
                return false;
            }
            return false;
        }

        public override int GetHashCode() {
            // Hashes only SourcePath, which equal values always share, so this stays consistent
            // with Equals; a null path hashes to 0.
            return SourcePath == null ? 0 : SourcePath.GetHashCode();
        }
    }
}
