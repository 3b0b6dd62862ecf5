/*
 * One cursor registry value: its kind and its text.
 */
using Microsoft.Win32;
namespace GuangBiaoMiao
{
internal sealed class CursorValue
{
    internal readonly RegistryValueKind Kind;
    internal readonly string Text;
    internal CursorValue(RegistryValueKind kind,string text)
    {
        Kind=kind;
        Text=text;
    }
    internal bool Same(CursorValue other)=>Kind==other.Kind&&Text==other.Text;
}
}
