/*
 * The bundled cursor scheme: the value names it sets, and one cursor file embedded in the program
 * for each of them.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
namespace GuangBiaoMiao
{
/// <summary>
/// Holds one embedded cursor file: its key, its lowercase extension, the SHA-256 hex of its bytes,
/// and the bytes.
/// </summary>
internal sealed class Item
{
    internal string Name,Extension,Hash;
    internal byte[] Content;
}
internal sealed class Scheme
{
    /// <summary>
    /// These are the registry value names the program sets; the constructor does not check
    /// resources against this list.
    /// </summary>
    internal static readonly string[] Names={"Arrow","Help","AppStarting","Wait","Crosshair","IBeam","NWPen","No","SizeNS","SizeWE","SizeNWSE","SizeNESW","SizeAll","UpArrow","Hand","Pin","Person"};
    internal readonly Dictionary<string,Item> Items=new Dictionary<string,Item>();
    internal Scheme()
    {
        Assembly assembly=typeof(Scheme).Assembly;
        // Every manifest resource becomes an item. GetFileNameWithoutExtension removes only the
        // last dotted suffix, so Arrow.cur gives the key Arrow. Two resources with the same key
        // make Add throw.
        foreach(string resource in assembly.GetManifestResourceNames())
            using(Stream source=assembly.GetManifestResourceStream(resource))
            using(MemoryStream stream=new MemoryStream()){
                source.CopyTo(stream);
                byte[] content=stream.ToArray();
                string name=Path.GetFileNameWithoutExtension(resource);
                // The hash is computed once here from the resource bytes.
                Items.Add(name,new Item{Name=name,Extension=Path.GetExtension(resource).ToLowerInvariant(),Hash=SafeFiles.Hash(content),Content=content});
            }
    }
}
}
