/*
 * Code-behind for a compiled-XAML control extending TextInputBase.
 */
using Xamarin.Forms.Xaml;


namespace QrsApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextInput : TextInputBase
    {
        /// <summary>
        /// Builds the markup's elements when the control is constructed.
        /// </summary>
        public TextInput() => InitializeComponent();
    }
}
