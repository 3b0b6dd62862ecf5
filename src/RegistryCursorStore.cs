/*
 * The program's store: the current user's Control Panel\Cursors values, reloaded through user32,
 * with backups sealed for the current user by the data protection API.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32;
namespace GuangBiaoMiao
{
internal class RegistryCursorStore:ICursorStore
{
    [DllImport("user32.dll",SetLastError=true)]
    private static extern bool SystemParametersInfo(uint action,uint param,IntPtr data,uint update);
    /// <summary>
    /// CreateSubKey opens the key writable and creates it when absent; each call returns a new
    /// handle that its callers dispose.
    /// </summary>
    private static RegistryKey Key()=>Registry.CurrentUser.CreateSubKey(@"Control Panel\Cursors");
    public CursorValue Read(string name)
    {
        using(RegistryKey key=Key()){
            // Without expansion, text such as %SystemRoot%\Cursors\Arrow.cur stays as stored, so
            // an ExpandString value read here can be written back unchanged. A missing value reads
            // as an empty String.
            object value=key.GetValue(name,null,RegistryValueOptions.DoNotExpandEnvironmentNames);
            return value==null?new CursorValue(RegistryValueKind.String,""):new CursorValue(key.GetValueKind(name),value.ToString());
        }
    }
    public void Write(string name,CursorValue value)
    {
        using(RegistryKey key=Key())key.SetValue(name,value.Text,value.Kind);
    }
    public void Refresh()
    {
        // SPI_SETCURSORS with SPIF_UPDATEINIFILE|SPIF_SENDCHANGE.
        if(!SystemParametersInfo(0x57,0,IntPtr.Zero,3))throw new Win32Exception();
    }
    /// <summary>
    /// With the CurrentUser scope and no extra entropy, only the same Windows user can unseal the
    /// backup.
    /// </summary>
    public byte[] Seal(byte[] content)=>ProtectedData.Protect(content,null,DataProtectionScope.CurrentUser);
    public byte[] Unseal(byte[] content)
    {
        try{return ProtectedData.Unprotect(content,null,DataProtectionScope.CurrentUser);}
        catch(CryptographicException){throw new InvalidDataException("备份格式不正确。");}
    }
}
}
