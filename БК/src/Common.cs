/*
 * Provides small shared helpers. PageCustomContentState is a navigation journal entry that puts a
 * saved data context and Раздел back on a Page when WPF replays it. Reference looks up texts in
 * Properties/Reference.xml, which sits beside the executing assembly. DescriptorFilterEventArgs
 * carries a descriptor list that a DescriptorFilter handler may replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using 
System.Windows;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using System.Collections;
using System.Runtime;
using System.Windows.Controls;
using 
System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Navigation;
using System.ObjectModel.DataProcessing;
using CladrBrowser;

namespace БК
{
    [Serializable]
    internal class PageCustomContentState : CustomContentState
    {
        public PageCustomContentState()
        {
        }

        public PageCustomContentState(object dataContext, Раздел раздел)
        {
            DataContext = dataContext;
            Раздел = раздел;
        }

        public object DataContext { get; set; }

        public Раздел Раздел { get; set; }

        /// <summary>
        /// WPF calls this when it navigates back or forward to the journal entry. If the content is
        /// not a Page, nothing is restored.
        /// </summary>
        public override void Replay(NavigationService navigationService, NavigationMode mode)
        {
            var page = navigationService.Content as Page;
            if (page != null)
            {
                page.DataContext = DataContext;
                // The Раздел is restored into Tag, not into a property of its own.
                page.Tag = Раздел;
            }
        }
    }

    internal class Reference
    {
        private static readonly string Path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Loaded on the first call and reused for the rest of the process, so edits to the file
        /// after that are not seen.
        /// </summary>
        private static XmlDocument Source;

        public static string GetReferenceById(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            if (Source == null)
            {
                // With no resolver, external references in the file are not fetched.
                Source = new XmlDocument { XmlResolver = null };
                Source.Load(System.IO.Path.Combine(Path, "Properties/Reference.xml"));
            }
            XmlNode item = null;
            // Only Item elements directly under the root Reference element are searched, and the
            // first one whose Id matches wins.
            foreach (XmlNode node in Source.SelectNodes("/Reference/Item"))
            {
                var element = node as XmlElement;
                if (element != null && element.HasAttribute("Id") && element.GetAttribute("Id") == id)
                {
                    item = element;
                    break;
                }
            }
            if (item != null)
            {
                // Runs of spaces, tabs and line breaks collapse to single spaces, so "\r\n
                // Текст\t справки " becomes "Текст справки".
                var words = item.InnerText.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                return string.Join(" ", words);
            }
            // An unknown Id gives null rather than an exception.
            return null;
        }
    }

    public class DescriptorFilterEventArgs : EventArgs
    {
        /// <summary>
        /// SerializableObject reads this list back after raising the event, so a handler may change
        /// it in place or assign a new list.
        /// </summary>
        public IList<PropertyDescriptor> Descriptors { get; set; }
    }
}
