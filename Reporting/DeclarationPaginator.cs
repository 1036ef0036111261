/*
 * Wraps a ready list of PageVisual pages as a WPF document paginator for printing. The constructor
 * sets every page's Scale to 1 so pages print at their own size. GetPage lays out the requested
 * page at PageSize before returning it. PageCount is the list length, reported as final.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows;

namespace ZendaRen.SpravkaBK.Reporting
{
    public class DeclarationPaginator : DocumentPaginator
    {
        private List<PageVisual> _pages;
        private Size _size;

        public override DocumentPage GetPage(int pageNumber)
        {
            UIElement page = _pages[pageNumber];
            // Measure and Arrange give the page its layout size before it is wrapped.
            page.Measure(PageSize);
            page.Arrange(new Rect(new Point(0, 0), PageSize));
            return new DocumentPage(page);
        }

        public override bool IsPageCountValid
        {
            get { return true; }
        }

        public override int PageCount
        {
            get { return _pages.Count; }
        }

        public override System.Windows.Size PageSize
        {
            get { return _size; }
            set { _size = value; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }

        internal DeclarationPaginator(double width, double height, List<PageVisual> pages)
        {
            _pages = pages;
            _pages.ForEach(x => x.Scale = 1);
            _size = new Size(width, height);
        }
    }
}
