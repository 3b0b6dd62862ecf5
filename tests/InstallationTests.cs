/*
 * Drives Installation over the program's registry store and bundled scheme, each test in a fresh
 * folder, starting from known cursor values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using GuangBiaoMiao;
using Microsoft.Win32;
using Xunit;
/// <summary>
/// These tests write to the real current-user registry. The constructor creates only the parent
/// folder, a fresh GUID directory, and resets every scheme name to a known ExpandString value.
/// </summary>
public class InstallationTests:IDisposable
{
    /// <summary>
    /// Re-declaring ICursorStore makes the interface call reach this new Refresh. With Failures=2,
    /// the first and second calls throw, with the counter going 2→1→0, and the third call refreshes
    /// for real.
    /// </summary>
    private sealed class FailingStore:RegistryCursorStore,ICursorStore
    {
        internal int Failures;
        public new void Refresh()
        {
            if(Failures-->0)throw new Win32Exception();
            base.Refresh();
        }
    }
    private readonly RegistryCursorStore store=new RegistryCursorStore();
    private readonly string folder=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString("N"),"GuangBiaoMiao");
    public InstallationTests()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(folder));
        foreach(string name in Scheme.Names)store.Write(name,Known(name));
    }
    /// <summary>
    /// Deleting the GUID parent also removes whatever the installation wrote.
    /// </summary>
    public void Dispose()=>Directory.Delete(Path.GetDirectoryName(folder),true);
    private static CursorValue Known(string name)=>new CursorValue(RegistryValueKind.ExpandString,@"%SystemRoot%\Cursors\"+name+".cur");
    /// <summary>
    /// Fails naming the first value that differs in kind or text.
    /// </summary>
    private void Expect(Func<string,CursorValue> value)=>Assert.All(Scheme.Names,name=>Assert.True(store.Read(name).Same(value(name)),name));

    [Fact]
    public void InstallWritesHashNamedFilesAndValuesOnce()
    {
        Installation installation=new Installation(store,folder);
        Assert.True(installation.Install(new Scheme()));
        foreach(string name in Scheme.Names){
            string path=store.Read(name).Text;
            Assert.Equal(folder,Path.GetDirectoryName(path));
            // Each installed file lies directly in the folder, named by the SHA-256 of its own
            // content.
            Assert.Equal(SafeFiles.Hash(File.ReadAllBytes(path)),Path.GetFileNameWithoutExtension(path));
        }
        Assert.True(File.Exists(Path.Combine(folder,"previous.gbm")));
        Assert.False(installation.Install(new Scheme()));
    }
    [Fact]
    public void RestoreReturnsToPreviousThenToInstalled()
    {
        Installation installation=new Installation(store,folder);
        installation.Install(new Scheme());
        Dictionary<string,CursorValue> installed=Scheme.Names.ToDictionary(name=>name,store.Read);
        // The backup covers exactly the scheme's names.
        Assert.Equal(Scheme.Names.OrderBy(name=>name),installation.RestoreNames().OrderBy(name=>name));
        Assert.True(installation.Restore());
        Expect(Known);
        // A second Restore swaps back, so restore toggles between the two states.
        Assert.True(installation.Restore());
        Expect(name=>installed[name]);
    }
    [Fact]
    public void PendingBlocksInstallUntilRestoreReappliesIt()
    {
        Installation installation=new Installation(store,folder);
        installation.Install(new Scheme());
        // Renaming the backup makes the folder look like an operation that did not finish.
        File.Move(Path.Combine(folder,"previous.gbm"),Path.Combine(folder,"pending.gbm"));
        Assert.True(installation.Interrupted);
        Assert.Equal("上次操作尚未完成，请先恢复。",Assert.Throws<InvalidDataException>(()=>installation.Install(new Scheme())).Message);
        Assert.True(installation.Restore());
        Expect(Known);
        Assert.False(File.Exists(Path.Combine(folder,"pending.gbm")));
    }
    [Fact]
    public void FailedApplyRollsBackOrKeepsPending()
    {
        // One failed refresh makes the install roll back to the known values and leave no backup.
        // Two failures also break the rollback's refresh, so the install ends interrupted.
        FailingStore failing=new FailingStore{Failures=1};
        Installation installation=new Installation(failing,folder);
        Assert.Equal("应用失败，已恢复操作前的设置。",Assert.Throws<InvalidDataException>(()=>installation.Install(new Scheme())).Message);
        Expect(Known);
        Assert.False(installation.Available);
        failing.Failures=2;
        Assert.StartsWith("操作中断",Assert.Throws<InvalidDataException>(()=>installation.Install(new Scheme())).Message);
        Assert.True(installation.Interrupted);
    }
    [Fact]
    public void DamagedBackupAndCursorFileAreRefused()
    {
        Directory.CreateDirectory(folder);
        Installation installation=new Installation(store,folder);
        // A sealed payload that is not a backup and raw unsealed bytes must both give the same
        // message.
        foreach(byte[] backup in new[]{store.Seal(new byte[8]),new byte[8]}){
            File.WriteAllBytes(Path.Combine(folder,"previous.gbm"),backup);
            Assert.Equal("备份格式不正确。",Assert.Throws<InvalidDataException>(()=>installation.Restore()).Message);
        }
        Item item=new Scheme().Items["Arrow"];
        // A corrupt file at Arrow's hash-named path must stop the install before any registry
        // value changes.
        File.WriteAllBytes(Path.Combine(folder,item.Hash+item.Extension),new byte[1]);
        Assert.Throws<InvalidDataException>(()=>installation.Install(new Scheme()));
        Expect(Known);
    }
}
