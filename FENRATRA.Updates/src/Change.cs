/*
 * Holds one change's text, set once from a given string or an XPath node's value, and exposes it
 * read-only to .NET and COM callers.
 */
using System;
using System.Xml.XPath;

namespace FENRATRA.Updates
{
	[Serializable]
	[System.Runtime.InteropServices.ComDefaultInterface(typeof(IChange))]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class Change : IChange
	{
		private string content;

		#region ctor
		internal Change(string content)
		{
			this.content = content;
		}

		internal Change(XPathNavigator nav)
		{
			// An element node's Value joins the text of all its descendants.
			this.content = nav.Value;
		}
		#endregion

		public string Content
		{
			get
			{
				return this.content;
			}
		}
	}
}
