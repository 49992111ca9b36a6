/*
 * Sends an XML body by HTTP POST as UTF-8 and returns the reply in an HttpDataStruct. Any failure
 * is logged, and nResult is set to -1, so no exception reaches the caller.
 */
using System;
using System.Net;
using System.Text;
using module0.log;

namespace module0
{
	/// <summary>
	/// HTTP应答：nResult为0表示成功，strData为应答内容
	/// </summary>
	public class HttpDataStruct
	{
		public int nResult = 0;
		public string strData = "";
	}

	public class HttpConnection
	{
		/// <summary>
		/// 向strUrl发送POST请求，连接或应答出错时nResult为-1
		/// </summary>
		public static HttpDataStruct postData(string strUrl, string strData, IWebProxy proxy)
		{
			HttpDataStruct httpDS = new HttpDataStruct();
			try
			{
				using (WebClient client = new WebClient())
				{
					client.Encoding = Encoding.UTF8;
					client.Headers[HttpRequestHeader.ContentType] = "text/xml";
					// With a null proxy, WebClient keeps its default proxy.
					if (proxy != null) client.Proxy = proxy;
					httpDS.strData = client.UploadString(strUrl, strData);
				}
			}
			catch (Exception e)
			{
				LogHandler.Instance().LogException(e);
				// strData stays "" here, so callers must check nResult before reading it.
				httpDS.nResult = -1;
			}
			return httpDS;
		}
	}
}
