// Stand-in for the upgrade server (the real one can't be had here): an HTTP server on 127.0.0.1
// that answers the component's request XML with the .zip packages of one folder and sends those
// packages, resuming from "Range: bytes=N-". A package named ID_VERSION.zip is module ID at VERSION.
// Start: mono Stubs.exe PORT FOLDER
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace UpgradeStub
{
	public class UpgradeServer
	{
		private HttpListener listener = new HttpListener();
		private string strBaseUrl;
		private string strFolder;

		public UpgradeServer(int port, string folder)
		{
			strBaseUrl = "http://127.0.0.1:" + port + "/";
			strFolder = folder;
			listener.Prefixes.Add(strBaseUrl);
		}

		static void Main(string[] args)
		{
			new UpgradeServer(int.Parse(args[0]), args[1]).Start();
			Console.WriteLine("Upgrade server on 127.0.0.1:" + args[0] + ", packages from " + Path.GetFullPath(args[1]));
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			listener.Start();
			Thread thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext ctx = listener.GetContext();
				try
				{
					if (ctx.Request.HttpMethod == "POST") Answer(ctx);
					else Send(ctx);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				ctx.Response.Close();
			}
		}

		/// <summary>GET /NAME: the package NAME, from byte N on where the request asks for bytes=N-.</summary>
		private void Send(HttpListenerContext ctx)
		{
			string path = Path.Combine(strFolder, Path.GetFileName(Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath)));
			if (!File.Exists(path))
			{
				ctx.Response.StatusCode = 404;
				return;
			}
			byte[] data = File.ReadAllBytes(path);
			long start = 0;
			string range = ctx.Request.Headers["Range"];
			if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
			{
				start = long.Parse(range.Substring(6, range.Length - 7));
				if (start >= data.Length)
				{
					ctx.Response.StatusCode = 416;
					ctx.Response.AddHeader("Content-Range", "bytes */" + data.Length);
					return;
				}
				ctx.Response.StatusCode = 206;
				ctx.Response.AddHeader("Content-Range", "bytes " + start + "-" + (data.Length - 1) + "/" + data.Length);
			}
			ctx.Response.ContentLength64 = data.Length - start;
			ctx.Response.OutputStream.Write(data, (int)start, (int)(data.Length - start));
		}

		/// <summary>POST: an ErrorResponse where the request has no CorpCode, else the folder's packages.</summary>
		private void Answer(HttpListenerContext ctx)
		{
			string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
			XElement request = null;
			try { request = XElement.Parse(body); } catch (System.Xml.XmlException) { }
			XElement answer = new XElement("iDeclMsg", new XAttribute("version", "1.0"));
			if (request == null || string.IsNullOrEmpty((string)request.Element("CorpCode")))
			{
				answer.Add(new XAttribute("type", "ErrorResponse"), new XElement("ErrorDesc", "请求中没有企业编码，请先激活软件"));
			}
			else
			{
				bool download = (string)request.Attribute("type") == "DownloadRequest";
				XElement list = new XElement("ModuleList");
				string[] files = Directory.GetFiles(strFolder, "*.zip");
				Array.Sort(files);
				foreach (string file in files)
				{
					string name = Path.GetFileNameWithoutExtension(file);
					int split = name.LastIndexOf('_');
					string id = split < 0 ? name : name.Substring(0, split);
					string version = split < 0 ? "" : name.Substring(split + 1);
					string hash;
					using (MD5 md5 = MD5.Create()) hash = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "");
					list.Add(new XElement("ModuleInfo",
						new XElement("ModuleID", id),
						new XElement("ModuleVersion", version),
						new XElement("Url", strBaseUrl + Uri.EscapeDataString(Path.GetFileName(file))),
						new XElement("Hash", hash),
						new XElement("ModuleVersion_desc", id + " " + version)));
				}
				answer.Add(new XAttribute("type", download ? "DownloadResponse" : "UpgradeResponse"), list);
			}
			byte[] reply = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
			ctx.Response.ContentType = "text/xml; charset=utf-8";
			ctx.Response.ContentLength64 = reply.Length;
			ctx.Response.OutputStream.Write(reply, 0, reply.Length);
		}
	}
}
