/*
 * Declares the bindable properties of a templated text input: its text, label, keyboard, error
 * text, error flag and read-only flag. Each CLR property only forwards to GetValue or SetValue on
 * its BindableProperty field, so a template binding and a page binding read and write the same
 * stored value.
 */
using Xamarin.Forms;

namespace QrsApp.Controls
{
    /// <summary>
    /// Templated text input: TextInput.xaml gives it the ControlTemplate that binds to these properties.
    /// </summary>
    public class TextInputBase : ContentView
    {
        /// <summary>
        /// TwoWay by default, so text typed through the template flows back into a page's binding
        /// on Text without the page asking for TwoWay; the value starts as the empty string, not
        /// null.
        /// </summary>
        public static readonly BindableProperty TextProperty =
          BindableProperty.Create(nameof(Text), typeof(string), typeof(TextInputBase), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty LabelTextProperty =
          BindableProperty.Create(nameof(LabelText), typeof(string), typeof(TextInputBase), null);

        /// <summary>
        /// Starts as Keyboard.Default until a page sets another keyboard.
        /// </summary>
        public static readonly BindableProperty KeyboardProperty =
          BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(TextInputBase), Keyboard.Default);

        public static readonly BindableProperty ErrorTextProperty =
          BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(TextInputBase), null);

        /// <summary>
        /// HasError and ErrorText have no change callbacks and do not set each other, so a caller
        /// that shows an error sets both.
        /// </summary>
        public static readonly BindableProperty HasErrorProperty =
          BindableProperty.Create(nameof(HasError), typeof(bool), typeof(TextInputBase), false);

        public static readonly BindableProperty IsReadOnlyProperty =
          BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(TextInputBase), false);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }
    }
}
