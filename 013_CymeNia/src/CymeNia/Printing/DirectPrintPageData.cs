/*
 * Holds one page's list of contents, page locations, overall size and page type. Clone copies each
 * field into a new object. The two lists are copied as references, so the copy and the original
 * share the same list objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CymeNia.Printing
{
    public class DirectPrintPageData : ICloneable
    {
        public List<DirectPageContent> m_DirectPageContextList;
        public List<PointF> m_PageLocation;
        public double m_OverallPageWidth;
        public double m_OverallPageHeight;
        public int m_nPrintPageType;

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        public DirectPrintPageData Clone()
        {
            DirectPrintPageData printedPage = new DirectPrintPageData();
            // Only the list reference is copied, so adding or removing contents through either
            // object changes the list both of them see.
            printedPage.m_DirectPageContextList = m_DirectPageContextList;

            printedPage.m_PageLocation = m_PageLocation;
            printedPage.m_nPrintPageType = m_nPrintPageType;
            printedPage.m_OverallPageWidth = m_OverallPageWidth;
            printedPage.m_OverallPageHeight = m_OverallPageHeight;

            return printedPage;
        }

        #endregion
    }
}
