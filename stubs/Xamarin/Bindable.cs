// Stand-in for Xamarin.Forms (not the real package): bindable properties, bindings and the binding context.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public sealed class BindableProperty
    {
        static readonly Dictionary<(Type, string), BindableProperty> Found = new Dictionary<(Type, string), BindableProperty>();

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate Changed;

        /// <summary>
        /// Null names or types are not rejected here; Xamarin.Forms throws ArgumentNullException
        /// for them.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
        {
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType,
                DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null),
                DefaultBindingMode = defaultBindingMode, Changed = propertyChanged
            };
        }

        // The property behind a CLR property: its static "<Name>Property" field, else one made on first use.
        internal static BindableProperty Find(Type type, string name)
        {
            lock (Found)
            {
                if (!Found.TryGetValue((type, name), out var p))
                {
                    var clr = type.GetProperties().FirstOrDefault(x => x.Name == name) ?? throw new MissingMemberException(type.Name, name);
                    p = clr.DeclaringType != type ? Find(clr.DeclaringType, name)
                        : (BindableProperty)type.GetField(name + "Property")?.GetValue(null) ?? Create(name, clr.PropertyType, type);
                    Found[(type, name)] = p;
                }
                return p;
            }
        }
    }

    public sealed class Binding
    {
        public Binding() { }

        public Binding(string path) { Path = path; }

        public string Path { get; set; }
        public object Source { get; set; }
        public string StringFormat { get; set; }
        public BindingMode Mode { get; set; }
    }

    public class BindableObject : INotifyPropertyChanged
    {
        sealed class Link
        {
            public BindableProperty Target;
            public Binding Binding;
            public object Source;
            public PropertyChangedEventHandler Handler;
            public BindingMode Mode => Binding.Mode == BindingMode.Default ? Target.DefaultBindingMode : Binding.Mode;
        }

        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, Link> links = new Dictionary<BindableProperty, Link>();
        object context;
        bool ownContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => context;
            set
            {
                // Setting the context here raises neither PropertyChanged for BindingContext nor a
                // BindingContextChanged event, while Xamarin.Forms raises both.
                ownContext = true;
                SetContext(value);
            }
        }

        internal void InheritContext(object value)
        {
            if (!ownContext)
            {
                SetContext(value);
            }
        }

        void SetContext(object value)
        {
            if (context != value)
            {
                context = value;
                OnBindingContextChanged();
            }
        }

        protected virtual void OnBindingContextChanged()
        {
            foreach (var link in links.Values.ToList())
            {
                Attach(link);
            }
        }

        public object GetValue(BindableProperty property) => values.TryGetValue(property, out var v) ? v : property.DefaultValue;

        /// <summary>
        /// No PropertyChanging is raised before the change, while Xamarin.Forms' SetValue raises
        /// it.
        /// </summary>
        public void SetValue(BindableProperty property, object value) => Store(property, value, true);

        internal T Get<T>([CallerMemberName] string name = null) => (T)GetValue(BindableProperty.Find(GetType(), name));

        internal void Set(object value, [CallerMemberName] string name = null) => SetValue(BindableProperty.Find(GetType(), name), value);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void SetBinding(BindableProperty targetProperty, Binding binding)
        {
            var link = new Link { Target = targetProperty, Binding = binding };
            link.Handler = (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == binding.Path?.Split('.')[0])
                {
                    Pull(link);
                }
            };
            links[targetProperty] = link;
            Attach(link);
        }

        void Store(BindableProperty property, object value, bool local)
        {
            var old = GetValue(property);
            values[property] = value;
            if (Equals(old, value))
            {
                return;
            }
            property.Changed?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
            if (local && links.TryGetValue(property, out var link) && link.Source != null
                && (link.Mode == BindingMode.TwoWay || link.Mode == BindingMode.OneWayToSource))
            {
                var target = link.Source.GetType().GetProperty(link.Binding.Path);
                target.SetValue(link.Source, XamlLoader.Convert(value, target.PropertyType));
            }
        }

        void Attach(Link link)
        {
            if (link.Source is INotifyPropertyChanged old)
            {
                old.PropertyChanged -= link.Handler;
            }
            link.Source = link.Binding.Source ?? context;
            if (link.Source is INotifyPropertyChanged source)
            {
                source.PropertyChanged += link.Handler;
            }
            Pull(link);
        }

        void Pull(Link link)
        {
            if (link.Mode == BindingMode.OneWayToSource)
            {
                return;
            }
            var value = link.Source;
            foreach (var part in (link.Binding.Path ?? "").Split('.').Where(x => x != ""))
            {
                value = value?.GetType().GetProperty(part)?.GetValue(value);
            }
            if (link.Binding.StringFormat != null)
            {
                value = string.Format(link.Binding.StringFormat, value);
            }
            Store(link.Target, value == null ? link.Target.DefaultValue : XamlLoader.Convert(value, link.Target.ReturnType), false);
        }
    }
}
