/*
 * Two value sets: a file's format, binary or XML, and add or delete.
 */
namespace PRIDALIN.WD
{
    public enum FileType {Binary, Xml}
    public enum FileAction { Add, Delete }

}
