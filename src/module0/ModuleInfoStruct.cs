/*
 * Plain data holder for one local module; every string starts empty and FrameStartup starts false.
 */
using System;

namespace module0
{
	/// <summary>
	/// 本地模块信息
	/// </summary>
	public class ModuleInfoStruct
	{
		public string ModuleDir = "";
		public string ModuleID = "";
		public string ModuleName = "";
		public string ModuleKind = "";
		public string ModuleRight = "";
		public string ModuleVersion = "";
		public bool FrameStartup = false;
	}
}
