using System.Windows;
using PRIDALIN.MDL;
using PRIDALIN.MDL.Tools;

namespace PRIDALIN.WD
{
    public enum FileType {Binary, Xml}
    public enum FileAction { Add, Delete }

}
