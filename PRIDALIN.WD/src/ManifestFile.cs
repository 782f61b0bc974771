//==========================================================================
//
// One file entry of the AppManifest.xml file.
//
//==========================================================================

namespace PRIDALIN.WD {
    /// <summary>
    /// Each instance describes one file entry through plain public fields; nothing here validates
    /// them, and Version stays a string with no parsing or comparison in this class.
    /// </summary>
    public class ManifestFile
    {
        // File path of the file.
        public string FilePath;
        // Version of the file.
        public string Version;
        // Category of the file.
        public string Category;
        // Defines the action that must be taken.
        public FileAction Action;
        // Type of file.
        public FileType Type;
    }
}
