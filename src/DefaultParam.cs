/*
 * Holds the paths of the download temp directory and the upgrade directory under
 * module0.GlobalParam.getCurrentDir(); constructing an instance creates either directory if it is
 * missing.
 */
namespace NTDownload
{
	public class DefaultParam
	{
		static public string strTmpDir = module0.GlobalParam.getCurrentDir() + "\\NTDownload";
		static public string strPointFileExtendName = ".point";  
		static public string strUpgradeDir = module0.GlobalParam.getCurrentDir() + "\\~upgrade";
		public DefaultParam()
		{
			if(!System.IO.Directory.Exists(strTmpDir)) 
			{
				System.IO.Directory.CreateDirectory(strTmpDir);
			}
			if(!System.IO.Directory.Exists(strUpgradeDir)) 
			{
				System.IO.Directory.CreateDirectory(strUpgradeDir);
			}
		}
	}
}
