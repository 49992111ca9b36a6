/*
 * Declares callback types for download progress, connection, completion and error events, plus two
 * interfaces through which a viewer exposes those callbacks as settable properties.
 */
namespace NTDownload
{
	public delegate void OnRead(object Sender,int BytesCount);
	public delegate void OnReadFinished(object Sender);
	public delegate void OnConnected(object Sender);
	public delegate void OnConnecting(object Sender);
	public delegate void OnDisConnected(object Sender);
	public delegate void OnError(object Sender,string ErrorDesc);
   public interface INTDownLoadFileViewer
	{
		OnConnecting Connecting {get;set;}
		OnConnected Connected   {get;set;}
		OnDisConnected DisConnected {get;set;}
		OnReadFinished ReadFinished{get;set;}
		OnRead ReadData{get;set;}
		OnError Error{get;set;}
	}
	public delegate void OnStarting();
	/// <summary>
	/// ProcessControler passes true only when no list entry was seen in error.
	/// </summary>
	public delegate void OnFinish(bool b);
	public interface INTProcessControlerViwer//进程控制器的事件响应
	{
		OnStarting Starting {get;set;}
		OnFinish   Finish   {get;set;}
	}
}
