/*
 * Content view that exposes a bindable list of command data items to the pages hosting it.
 */
using QrsApp.Data;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommandDataView : ContentView
    {
        /// <summary>
        /// The default is null and the default mode is two-way, so a binding that names no mode
        /// also writes the view's value back to the source.
        /// </summary>
        public static readonly BindableProperty CommandDataItemsProperty = BindableProperty.Create(nameof(CommandDataItems), typeof(List<CommandDataItem>), typeof(CommandDataView), null, BindingMode.TwoWay);


        public List<CommandDataItem> CommandDataItems 
        {
            get => (List<CommandDataItem>)GetValue(CommandDataItemsProperty);
            set => SetValue(CommandDataItemsProperty, value); 
        }

        /// <summary>
        /// Loads the children defined in the paired XAML, which is compiled ahead because of the
        /// class attribute.
        /// </summary>
        public CommandDataView()
        {
            InitializeComponent();
        }
    }
}
