// Stand-in for the client's licence (module0.ClsLicense, ClsModuleStatus): it always finds no
// licence, an empty corp code and no licensed modules. Nothing turns it on.
namespace module0
{
	public class ClsLicense
	{
		public string strCorpCode = "";
		public java.util.Vector vectModule = new java.util.Vector();

		public void load()
		{
			strCorpCode = "";
			vectModule = new java.util.Vector();
		}
	}

	public class ClsModuleStatus
	{
		public string strModuleStatus = "";
		public string strModuleID = "";
	}
}
