/*
 * FlexiPicture is an Image that adds public fields and properties for an index, a validation flag,
 * dimensions, a size option and a ratio, which other code sets and reads; it adds no behaviour of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace FlexiDesktop.Controls
{
    public class FlexiPicture : Image
    {
        public int index = 0;
        public bool isValidate = false;
        public int widht = 0;
        public int height = 0;
        private string sizeOption;
        private double customRatio;

        public FlexiPicture() : base()
        {
        }

        public string SizeOption
        {
            get { return sizeOption; }
            set { sizeOption = value; }
        }

        public double CustomRatio
        {
            get { return customRatio; }
            set { customRatio = value; }
        }
    }
}
