/*
 * Carries a rendered report page and its XML fragment when a page-created event is raised.
 */
using System;

namespace ZendaRen.SpravkaBK.Reporting
{
	public class PageCreatedEventArgs: EventArgs
	{
		public PageVisual Page { get; private set; }
		public string XmlContent { get; private set; }

		public PageCreatedEventArgs(PageVisual page, string xml)
		{
			Page = page;
			XmlContent = xml;
		}
	}
}
