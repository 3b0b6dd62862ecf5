/*
 * File helpers for the installer: capped and hash-checked reads, create-only writes that reach the
 * disk, a refusal of links, and a check that throws InvalidDataException with its message.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
namespace GuangBiaoMiao
{
internal static class SafeFiles
{
    internal static readonly Encoding Utf8=new UTF8Encoding(false,true);
    internal static void Require(bool condition,string message)
    {
        if(!condition)throw new InvalidDataException(message);
    }
    internal static void Unlinked(string path)
    {
        Require((File.GetAttributes(path)&FileAttributes.ReparsePoint)==0,"路径不能是链接："+path+"。");
    }
    internal static string Hash(byte[] content)
    {
        using(SHA256 sha=SHA256.Create())
            return string.Concat(sha.ComputeHash(content).Select(b=>b.ToString("x2")));
    }
    internal static byte[] Read(string path,long cap,string hash)
    {
        Require(new FileInfo(path).Length<=cap,"文件过大："+path+"。");
        byte[] content=File.ReadAllBytes(path);
        Require(hash==null||Hash(content)==hash,"文件校验未通过："+path+"。");
        return content;
    }
    internal static void Create(string path,byte[] content)
    {
        using(FileStream stream=new FileStream(path,FileMode.CreateNew,FileAccess.Write,FileShare.None)){
            stream.Write(content,0,content.Length);
            stream.Flush(true);
        }
    }
}
}
