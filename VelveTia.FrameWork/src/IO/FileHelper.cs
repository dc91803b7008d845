/*
 * Thin wrappers over System.IO for writing, reading, copying, deleting and renaming text files,
 * defaulting to the GB2312 code page. Writes and copies create the target directory first.
 * RenameFile is built from CopyFile followed by DeleteFile rather than a move. Readers and writers
 * are closed in finally blocks, and every exception reaches the caller unchanged.
 */
using System;
using System.Text;
using System.IO;

namespace VelveTia.FrameWork.IO
{
    /// <summary>
    /// 文件帮助类
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// 写入内容作为新的一行到文件
        /// </summary>
        /// <param name="fileName">文件完整地址</param>
        /// <param name="content">写入内容</param>
        /// <param name="isAppend">是否追加模式</param>
        /// <param name="encode">自定义编码，默认GB2312</param>
        public static void WriteLineToFile(string fileName, string content, bool isAppend = true, string encode = "GB2312")
        {
            // The newline goes before the content, so each call starts a fresh line, and a file
            // written only through this method begins with an empty line.
            WriteToFile(fileName, Environment.NewLine + content, isAppend, encode);
        }

        /// <summary>
        /// 写入内容到文件
        /// </summary>
        /// <param name="fileName">文件完整地址</param>
        /// <param name="content">写入内容</param>
        /// <param name="isAppend">是否追加模式</param>
        /// <param name="encode">自定义编码，默认GB2312</param>
        public static void WriteToFile(string fileName, string content, bool isAppend = true, string encode = "GB2312")
        {
            StreamWriter streamWriter = null;
            try
            {
                //建立路径
                string dir = Path.GetDirectoryName(fileName);
                // Missing parent folders are created before opening, so the writer does not fail
                // on a new path.
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // isAppend true adds to an existing file and false replaces its content; either
                // way a missing file is created. An unknown encode name makes Encoding.GetEncoding
                // throw.
                streamWriter = new StreamWriter(fileName, isAppend, Encoding.GetEncoding(encode));
                streamWriter.Write(content);
                streamWriter.Flush();
            }
            catch
            {
                // A bare throw keeps the original stack trace while still letting finally close
                // the writer.
                throw;
            }
            finally
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                }
            }
        }

        /// <summary>
        /// 读取文件
        /// </summary>
        /// <param name="fileName">文件地址</param>
        /// <param name="encode">编码方法</param>
        /// <returns></returns>
        public static string ReadFile(string fileName, string encode = "GB2312")
        {
            StreamReader streamReader = null;
            try
            {
                streamReader = new StreamReader(fileName, Encoding.GetEncoding(encode));
                return streamReader.ReadToEnd();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }
        }

        /// <summary>
        /// 读取文件指定行
        /// </summary>
        /// <param name="fileName">文件地址</param>
        /// <param name="lineIndex">读取行号</param>
        /// <param name="encode">编码方法</param>
        public static string ReadFileWithLine(string fileName, int lineIndex, string encode = "GB2312")
        {
            string lineString = "";
            StreamReader streamReader = null;
            try
            {
                streamReader = new StreamReader(fileName, Encoding.GetEncoding(encode));

                // Lines are counted from 1, and earlier ones are read and discarded, so lineIndex
                // 3 skips two lines and returns the third. Zero or a negative index returns an
                // empty string without reading. An index past the end returns null, because
                // ReadLine does so at end of file.
                for (int i = 1; i <= lineIndex; i++)
                {
                    if (i == lineIndex)
                    {
                        lineString = streamReader.ReadLine();
                    }
                    else
                    {
                        streamReader.ReadLine();
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (streamReader != null)
                {
                    streamReader.Close();
                }
            }
            return lineString;
        }



        /// <summary>
        /// 复制文件到目标位置
        /// </summary>
        /// <param name="fileSource">源文件地址</param>
        /// <param name="fileTarget">目标文件地址</param>
        /// <param name="isOverWrite">可否覆盖</param>
        public static void CopyFile(string fileSource, string fileTarget, bool isOverWrite = true)
        {
            //建立路径
            string dir = Path.GetDirectoryName(fileTarget);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // isOverWrite defaults to true, so an existing target is replaced.
            File.Copy(fileSource, fileTarget, isOverWrite);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="fileName">源文件地址</param>
        public static void DeleteFile(string fileName)
        {
            File.Delete(fileName);
        }

        /// <summary>
        /// 重命名文件
        /// </summary>
        /// <param name="fileName">原始文件名</param>
        /// <param name="newFileName">新文件名</param>
        public static void RenameFile(string fileName, string newFileName)
        {
            //验证源文件
            if (!Path.IsPathRooted(fileName))
            {
                // Only the source needs an absolute path; the new name may be absolute or
                // relative.
                throw new ApplicationException("源文件未指定绝对路径，无法完成RenameFile命令!");
            }

            //验证目标文件
            if (Path.IsPathRooted(newFileName))
            {
                //给定绝对路径，直接执行
                CopyFile(fileName, newFileName);
                DeleteFile(fileName);
            }
            else
            {
                //给的为相对路径
                CopyFile(fileName, Path.GetDirectoryName(fileName) + "\\" + newFileName);
                // A relative new name is placed in the source file's own folder, joined with a
                // backslash, so renaming to "b.txt" lands beside the original. The copy overwrites
                // any file of that name, and the source is deleted only after the copy succeeds.
                DeleteFile(fileName);
            }
        }
    }
}
