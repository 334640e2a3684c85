/*
 * Scrolling page layout whose Body and Footer lists expose the child collections of views named in
 * its XAML, so derived pages add content in code. Two bindable properties drive visibility:
 * IsFooterVisible shows or hides the footer view, and IsLoading creates a loading overlay on first
 * use and then toggles it.
 */
using QrsApp.Controls;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QrsApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QrsScrollPage : QrsPageBase
    {
        public PopupLoadingControl PopupLoadingView;

        public QrsScrollPage()
        {
            InitializeComponent();
        }

        public IList<View> Body => BodyView.Children;
        public IList<View> Footer => FooterView.Children;

        /// <summary>
        /// The handler runs only on an actual change, so setting false before any true leaves
        /// FooterView.IsVisible untouched.
        /// </summary>
        public static readonly BindableProperty IsFooterVisibleProperty =
                BindableProperty.Create(nameof(IsFooterVisible), typeof(bool), typeof(QrsScrollPage), defaultValue: false, propertyChanged: OnIsFooterVisibleChanged);

        public bool IsFooterVisible
        {
            get => (bool)GetValue(IsFooterVisibleProperty);
            set => SetValue(IsFooterVisibleProperty, value);
        }

        public static void OnIsFooterVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            Console.WriteLine("==================== OnIsFooterVisibleChanged ============");
            if (bindable is QrsScrollPage page)
            {
                page.FooterView.IsVisible = (bool)newValue;
            }
        }

        public static readonly BindableProperty IsLoadingProperty =
        BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(QrsScrollPage), defaultValue: false, propertyChanged: OnIsLoadingChanged);

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        public static void OnIsLoadingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is QrsScrollPage page)
            {
                // Ensures the overlay exists before its visibility is set, so the first change
                // also creates it.
                page.CreatePopupLoadingView();
                page.PopupLoadingView.IsVisible = (bool)newValue;
            }
        }

        public void CreatePopupLoadingView()
        {
            if (PopupLoadingView == null)
            {
                PopupLoadingView = new PopupLoadingControl();
                // Added as the last child of RootGrid so it layers over the earlier children; it
                // is created once and reused afterwards.
                RootGrid.Children.Add(PopupLoadingView);
            }
        }
    }
}
