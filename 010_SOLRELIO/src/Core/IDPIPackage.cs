using System.IO;

namespace SOLRELIO.Core
{
    /// <summary>
    /// The application's install folder: turns relative paths into absolute ones and reads files
    /// beneath it (implemented by DPIPackage).
    /// </summary>
    public interface IDPIPackage
    {
        string AppplicationPath { get; set; }
        string GetFileAbsoultePath(string relativePath);
        StreamReader GetFileStreamReader(string relativePath);
        string GetFileContent(string relativePath);
        byte[] GetFileBinaryData(string relativePath);
    }
}
