using Xamarin.Forms;

namespace Cyrotor.Controls
{
    /// <summary>
    /// Sizes and colours shared by the code-built controls. Sizes and button positions are set by
    /// the app at startup from the display; the colours are fixed here.
    /// </summary>
    public static class ApplicationGlobal
    {
        public static double _charWidth;
        public static double _charHeight;
        public static double _standardFontSize;
        public static double _largeFontSize;
        public static double _enhancedFontSize;
        public static double _inputVerticalSeperation;

        public static double _displayWidthPixels;
        public static double _displayHeightPixels;
        public static double _displayScale;

        public static Color _baseColor = Color.FromHex("#1F5F8B");
        public static Color _bgColor = Color.FromHex("#FFFFFF");
        public static Color _bgColorAlt = Color.FromHex("#E6EEF4");
        public static Color _darkColor = Color.FromHex("#263238");
        public static Color _accentColor = Color.FromHex("#E67E22");

        public static Rectangle _RBPositionBottomLeft;
        public static Rectangle _RBPositionBottomCenter;
        public static Rectangle _RBPositionBottomRight;
        public static Rectangle _RBPositionBottomL1;
        public static Rectangle _RBPositionBottomL2;
        public static Rectangle _RBPositionBottomR1;
        public static Rectangle _RBPositionBottomR2;
    }
}
