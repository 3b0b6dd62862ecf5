/*
 * Reads, writes and refreshes named cursor values, and seals and unseals backup bytes.
 */
namespace GuangBiaoMiao
{
internal interface ICursorStore
{
    CursorValue Read(string name);
    void Write(string name,CursorValue value);
    void Refresh();
    byte[] Seal(byte[] content);
    byte[] Unseal(byte[] content);
}
}
