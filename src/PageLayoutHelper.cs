/*
 * Measures a rich-edit document's laid-out size by walking its formatted pages.
 */
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Layout;
using DevExpress.XtraRichEdit.API.Native;

namespace FlexiDesktop
{
    public sealed class PageLayoutHelper
    {
        // Do not let a created instance.
        private PageLayoutHelper()
        {
        }

        #region Public methods

        /// <summary>
        /// Sums the heights of the pages formatted so far and takes the width of page 0; three
        /// pages 1000 high and 800 wide give (800, 3000). Pages not yet formatted are not counted.
        /// </summary>
        public static System.Drawing.Point GetInformationAboutCurrentPage(DocumentLayout currentDocumentLayout, DocumentPosition currentPosition)
        {
            int height = 0;
            int formattedPageCount = currentDocumentLayout.GetFormattedPageCount();
            for (int i = 0; i < formattedPageCount; i++)
            {
                LayoutPage layoutPage = currentDocumentLayout.GetPage(i);
                height += layoutPage.Bounds.Height;
            }


            return new System.Drawing.Point(currentDocumentLayout.GetPage(0).Bounds.Width, height);
        }

        #endregion
    }
}
