/*
 * Draws a two-row strip of square cells into absoluteLayout from two fixed pattern strings of '0'
 * and '1'. The constructor reads the app's "Primary" color resource before building the rows,
 * because each '1' cell takes that color and every other cell is transparent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PixelStripe : ContentView
    {
        public Color primaryColor;
        public int PixelSize = 16;

        public PixelStripe()
        {
            InitializeComponent();

            // This must run before MakePixelRow, since each '1' cell copies this value when it is
            // created.
            primaryColor = (Color)Application.Current.Resources["Primary"];

            MakePixelRow(0, "01110110110111101111011011101101");
            MakePixelRow(1, "01001001011101000101110110010010");
        }

        public void MakePixelRow(int rowNumber, string pattern)
        {
            char[] array = pattern.ToCharArray();
            for (int x = 0; x < array.Length; x += 1)
            {
                BoxView boxView = new BoxView();

                // Cell x of row r is placed at (x*PixelSize, r*PixelSize) with width and height
                // PixelSize; with the default of 16, x=3 in row 1 lands at (48,16).
                absoluteLayout.Children.Add(boxView, new Rectangle(x * PixelSize, rowNumber * PixelSize, PixelSize, PixelSize), AbsoluteLayoutFlags.None);

                if (array[x] == '1')
                {
                    boxView.Color = primaryColor;
                }
                else
                {
                    boxView.Color = Color.Transparent;
                }
            }
        }
    }
}
