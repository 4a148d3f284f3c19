/*
 * Static helpers for file work in a Unity game: reading a text file into one string, saving and
 * loading raw bytes, deleting files, copying a file fetched through WWW onto disk, and zipping or
 * unzipping a single file with SharpZipLib. The methods share no state and need no call order.
 * Methods taking a directory and a name join them with a double slash. getCloudResourcePath picks
 * a base directory: streaming assets in the editor, persistent data elsewhere. ReadFile and
 * readByte return null on failure, DecompressFile returns false, and readByte and DecompressFile
 * log caught exceptions through LogUtil.
 */
using UnityEngine;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

public class ZalraVikFileUtil
{
    #region 读取文件

    /// <summary>
    /// 读取整个文件变成字符串
    /// </summary>
    /// <returns>The file.</returns>
    /// <param name="path">Path.</param>
    /// <param name="name">Name.</param>
    public static string ReadFile(string path, string name)
    {
        StreamReader sr = null;
        string line;
        StringBuilder result = null;
        try
        {
            // Only opening the file is guarded; a failure there, such as a missing file, returns
            // null instead of throwing.
            sr = File.OpenText(path + "//" + name);
            result = new StringBuilder();
        }
        catch (System.Exception e)
        {
            e.ToString();
            return null;
        }
        // ReadLine strips line endings and Append adds none, so a file holding "a\nb" comes back
        // as "ab".
        while ((line = sr.ReadLine()) != null)
        {
            result.Append(line);
        }
        sr.Close();
        sr.Dispose();
        return result.ToString();
    }

    #endregion

    #region 删除文件
    /// <summary>
    /// 删除文件
    /// </summary>
    /// <param name="path"></param>
    /// <param name="name"></param>
    public static void DeleteFile(string path, string name)
    {
        // Unlike deleteFile below, this does no existence check first and passes the joined path
        // straight to File.Delete.
        File.Delete(path + "//" + name);
    }
    public static void deleteFile(string fileName)
    {
        if (File.Exists(fileName))
        {
            File.Delete(fileName);
        }
    }
    #endregion

    #region 获取平台

    /// <summary>
    /// 获取平台，Android、iPhone
    /// </summary>
    /// <returns>The platform name.</returns>
    public static string getPlatformName()
    {
        string platform;
        // Each supported platform maps to a numeric string code, with editor and player sharing a
        // code on macOS and on Windows; any other platform yields an empty string.
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
                platform = "11";
                break;
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                platform = "10";
                break;
            case RuntimePlatform.IPhonePlayer:
                platform = "9";
                break;
            case RuntimePlatform.Android:
                platform = "8";
                break;
            default:
                platform = "";
                break;
        }
        return platform;
    }

    /// <summary>
    /// 根据原始文件生成可以识别的文件，将自己解压的原始格式文件转化为可以识别的格式文件
    /// </summary>
    /// <param name="inFile"></param>
    /// <param name="outFile"></param>
    public static void translateFile(string inFile, string outFile)
    {
        // An input path that already exists as a plain file returns at once, so nothing is copied
        // to outFile.
        if (File.Exists(inFile))
        {
            return;
        }

        // The loop below blocks the calling thread until the request finishes; on an error nothing
        // is written, and on success outFile is created or overwritten with the received bytes.
        WWW www = new WWW(inFile);
        while (!www.isDone) ;
        if (!string.IsNullOrEmpty(www.error))
        {
            return;
        }
        File.WriteAllBytes(outFile, www.bytes);
    }
    #endregion

    #region 存数据

    /// <summary>
    /// 将bytes存进fileName
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="fileName"></param>
    public static void saveByte(byte[] bytes, string fileName)
    {
        // A null array leaves any existing file untouched; otherwise the old file is removed
        // before the new bytes are written.
        if (bytes != null)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            File.WriteAllBytes(fileName, bytes);
        }
    }

    /// <summary>
    /// 读取fileName中的byte
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public static byte[] readByte(string fileName)
    {
        try
        {
            if (File.Exists(fileName))
            {
                return File.ReadAllBytes(fileName);
            }
        }
        catch (System.Exception e)
        {
            LogUtil.Log(e.ToString(), null);
        }
        // Null covers both a missing file and a read error, so callers cannot tell the two apart.
        return null;
    }
    #endregion

    #region  获取Prefab的名字
    /// <summary>
    /// 获取Prefab的名字
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static string getPrefabName(string path)
    {
        string prefabName;
        // For "a/b/Hero.prefab", startIndex is 3 and endIndex is 8, so Substring(4, 4) returns
        // "Hero".
        if (path != null && !"".Equals(path))
        {
            int startIndex = path.LastIndexOf("/");
            // A path with no slash, or whose only slash is at index 0, gives an empty name.
            if (startIndex > 0)
            {
                int endIndex = path.LastIndexOf(".prefab");
                prefabName = path.Substring(startIndex + 1, endIndex - (startIndex + 1));
            }
            else
            {
                prefabName = "";
            }
        }
        else
        {
            prefabName = "";
        }
        return prefabName;
    }
    #endregion

    #region 获取resource 的path
    /// <summary>
    /// 获取resource 的path
    /// </summary>
    /// <returns></returns>
    public static string getCloudResourcePath()
    {
        string path;
        // Editor runs read from the project's streaming assets folder; builds use the writable
        // persistent data folder.
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            path = Application.streamingAssetsPath;
        }
        else
        {
            path = Application.persistentDataPath;
        }
        return path;
    }
    #endregion

    #region 压缩文件
    /// <summary>
    /// 将 sourcefilename 这个文件压缩成zipfilename这个文件，zipfilename命名为fileName
    /// </summary>
    /// <param name="sourcefilename"></param>
    /// <param name="zipfilename"></param>
    /// <param name="fileName"></param>
    public static void ZipFile(string sourcefilename, string zipfilename, string fileName)
    {
        FileStream source = File.OpenRead(sourcefilename);

        // The whole source is buffered in memory with a single Read call before the archive is
        // created.
        byte[] data = new byte[source.Length];
        source.Read(data, 0, data.Length);
        source.Close();

        FileStream zipFileStream = File.Create(zipfilename);
        ZipOutputStream zipFile = new ZipOutputStream(zipFileStream);
        // The archive holds one entry named fileName, which need not match the source file's own
        // name.
        ZipEntry zipEntry = new ZipEntry(fileName);
        zipFile.PutNextEntry(zipEntry);
        zipFile.SetLevel(6);
        zipFile.Write(data, 0, data.Length);
        // Finish writes the archive's trailing directory, and Close also closes zipFileStream.
        zipFile.Finish();
        zipFile.Close();
    }
    #endregion

    #region 解压缩
    /// <summary>
    /// 解压文件
    /// </summary>
    /// <param name="inFile">进入的文件</param>
    /// <param name="outFile">出去的文件</param>
    /// <returns>false when the archive can't be read or the output can't be written</returns>
    public static bool DecompressFile(string inFile, string outFile)
    {
        try
        {
            using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(inFile)))
            {
                ZipEntry entry;
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    string directoryName = Path.GetDirectoryName(entry.Name);
                    string fileName = Path.GetFileName(entry.Name);

                    // Directories from entry names are created relative to the process working
                    // directory, not beside outFile.
                    if (directoryName.Length > 0)
                    {
                        Directory.CreateDirectory(directoryName);
                    }

                    // Entries whose name ends in a directory separator have an empty file name and
                    // are skipped.
                    if (fileName != string.Empty)
                    {
                        // Every file entry recreates outFile, so with several entries only the
                        // last one's bytes remain.
                        using (FileStream streamWriter = File.Create(outFile))
                        {
                            int bytesRead = 2048;
                            byte[] data = new byte[2048];

                            while (true)
                            {
                                // Read returns data only for the current entry and returns 0 at
                                // its end, which ends this copy loop.
                                bytesRead = zipStream.Read(data, 0, data.Length);
                                if (bytesRead <= 0)
                                {
                                    break;
                                }
                                streamWriter.Write(data, 0, bytesRead);
                            }
                        }
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            LogUtil.Log(e.ToString(), null);
            return false;
        }
        return true;
    }
    #endregion
}
