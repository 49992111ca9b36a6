/*
 * Parameterless and message-string callback types used across the namespace.
 */
namespace NTDownload
{
    public delegate void OnShowMsg(string msg);
    public delegate void UserRefresh();
}
