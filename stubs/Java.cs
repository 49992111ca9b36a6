// Replacement for the J# runtime classes the component calls (java.util.Vector,
// java.lang.StringBuffer, java.io.File): no package serves them, so these do the same work
// on top of the .NET classes.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace java.util
{
	public class Vector
	{
		private ArrayList items = new ArrayList();

		public void addElement(object obj) { items.Add(obj); }
		public object elementAt(int index) { return items[index]; }
		public int size() { return items.Count; }
		public bool isEmpty() { return items.Count == 0; }
	}
}

namespace java.lang
{
	public class StringBuffer
	{
		internal StringBuilder sb;

		public StringBuffer(int capacity) { sb = new StringBuilder(capacity); }
		public override string ToString() { return sb.ToString(); }
	}
}

namespace java.io
{
	public class File
	{
		private string strPath;

		public File(string path) { strPath = path; }
		/// <summary>The names in the folder, null where the path is no folder.</summary>
		public string[] list()
		{
			if (!Directory.Exists(strPath)) return null;
			return Array.ConvertAll(Directory.GetFileSystemEntries(strPath), Path.GetFileName);
		}
		public bool isDirectory() { return Directory.Exists(strPath); }
		public bool exists() { return System.IO.File.Exists(strPath) || Directory.Exists(strPath); }
	}
}
