/*
 * Applies cursor values through the store while keeping a two-file backup. Change reads the
 * current values for the target names and does nothing if they already match. Otherwise it writes
 * a sealed snapshot as the pending file, reads it back to check it, then applies and verifies the
 * new values. On success pending becomes previous; on failure the old values are written back and
 * pending is deleted. A pending file left on disk marks an interrupted change, which blocks
 * Install until Restore reapplies it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
namespace GuangBiaoMiao
{
internal sealed class Installation
{
    private readonly ICursorStore store;
    private readonly string folder,previous,pending;
    internal Installation(ICursorStore store,string folder)
    {
        this.store=store;
        this.folder=folder;
        previous=Path.Combine(folder,"previous.gbm");
        pending=Path.Combine(folder,"pending.gbm");
    }
    internal bool Interrupted=>File.Exists(pending);
    internal bool Available=>Interrupted||File.Exists(previous);

    private Dictionary<string,CursorValue> ReadBackup(string path)
    {
        Dictionary<string,CursorValue> values=new Dictionary<string,CursorValue>();
        // The backup is read with a 2097152-byte cap and unsealed by the store. Its layout is a
        // marker, a count, then name, kind and text for each state, and nothing may follow.
        using(BinaryReader reader=new BinaryReader(new MemoryStream(store.Unseal(SafeFiles.Read(path,2097152,null))),SafeFiles.Utf8)){
            SafeFiles.Require(reader.ReadInt32()==0x47424D31,"备份格式不正确。");
            int count=reader.ReadInt32();
            SafeFiles.Require(count>0&&count<=Scheme.Names.Length,"备份状态数异常。");
            while(count-->0){
                string name=reader.ReadString();
                SafeFiles.Require(Scheme.Names.Contains(name),"备份包含未知状态。");
                // Dictionary.Add throws on a repeated name.
                values.Add(name,new CursorValue((RegistryValueKind)reader.ReadInt32(),reader.ReadString()));
            }
            SafeFiles.Require(reader.BaseStream.Position==reader.BaseStream.Length,"备份包含额外数据。");
        }
        return values;
    }
    private void Snapshot(Dictionary<string,CursorValue> before)
    {
        using(MemoryStream stream=new MemoryStream()){
            BinaryWriter writer=new BinaryWriter(stream,SafeFiles.Utf8);
            writer.Write(0x47424D31);
            writer.Write(before.Count);
            foreach(KeyValuePair<string,CursorValue> item in before){
                writer.Write(item.Key);
                writer.Write((int)item.Value.Kind);
                writer.Write(item.Value.Text);
            }
            writer.Flush();
            // The snapshot is written to a random temp name, then read back and compared before it
            // becomes pending. The finally block deletes the temp file only when the move did not
            // happen.
            string temp=Path.Combine(folder,Guid.NewGuid().ToString("N")+".tmp");
            try{
                SafeFiles.Create(temp,store.Seal(stream.ToArray()));
                Dictionary<string,CursorValue> backup=ReadBackup(temp);
                SafeFiles.Require(before.All(p=>p.Value.Same(backup[p.Key])),"备份校验未通过。");
                File.Move(temp,pending);
            }
            finally{if(File.Exists(temp))File.Delete(temp);}
        }
    }
    private void Replace(Dictionary<string,CursorValue> next)
    {
        foreach (KeyValuePair<string,CursorValue> item in next)
            store.Write(item.Key,item.Value);
        store.Refresh();
        SafeFiles.Require(next.All(p=>store.Read(p.Key).Same(p.Value)),"未能验证应用后的设置。");
    }
    private bool Change(Dictionary<string,CursorValue> next)
    {
        Dictionary<string,CursorValue> before=next.Keys.ToDictionary(key=>key,key=>store.Read(key));
        if (next.All(p=>p.Value.Same(before[p.Key])))
            return false;
        Snapshot(before);
        try{
            Replace(next);
            // File.Replace needs an existing target, so the first change moves pending instead.
            // Previous ends up holding the settings from before the last successful change.
            if(File.Exists(previous)){
                SafeFiles.Unlinked(previous);
                File.Replace(pending,previous,null);
            }
            else File.Move(pending,previous);
            return true;
        }
        catch {
            // If the rollback fails, pending stays on disk, so Interrupted turns true and Restore
            // will use it.
            try{Replace(before);File.Delete(pending);}
            catch {throw new InvalidDataException("操作中断，已保留原设置备份。请重新打开安装器并选择恢复。");}
            throw new InvalidDataException("应用失败，已恢复操作前的设置。");
        }
    }
    internal bool Install(Scheme scheme)
    {
        SafeFiles.Require(!Interrupted,"上次操作尚未完成，请先恢复。");
        SafeFiles.Unlinked(Path.GetDirectoryName(folder));
        Directory.CreateDirectory(folder);
        SafeFiles.Unlinked(folder);
        Dictionary<string,CursorValue> next=new Dictionary<string,CursorValue>();
        foreach(Item item in scheme.Items.Values){
            string path=Path.Combine(folder,item.Hash+item.Extension);
            if(!File.Exists(path))SafeFiles.Create(path,item.Content);
            // Files that already existed under the same name are also read again, with a
            // 33554432-byte cap and the item hash.
            SafeFiles.Read(path,33554432,item.Hash);
            next.Add(item.Name,new CursorValue(RegistryValueKind.String,path));
        }
        return Change(next);
    }
    internal string[] RestoreNames()
    {
        return ReadBackup(Interrupted?pending:previous).Keys.ToArray();
    }

    internal bool Restore()
    {
        if (Interrupted){
            Dictionary<string,CursorValue> next=ReadBackup(pending);
            foreach(string name in next.Keys) store.Read(name);
            Replace(next);
            File.Delete(pending);
            return true;
        }
        // Going through Change makes the current settings the new previous. With previous A and
        // current B, Restore applies A and saves B, so a second Restore returns to B.
        return Change(ReadBackup(previous));
    }
}
}
