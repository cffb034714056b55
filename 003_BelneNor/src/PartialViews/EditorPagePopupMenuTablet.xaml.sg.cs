/*
 * Builds a tablet popup menu frame: a title, a divider, and a grid of icon-and-label rows whose
 * heights and visibility bind to view-model flags, and whose taps run view-model commands.
 */
namespace BelneNor.PartialViews
{
	[global::Microsoft.Maui.Controls.Xaml.XamlFilePath("PartialViews/EditorPagePopupMenuTablet.xaml")]
	public partial class EditorPagePopupMenuTablet : global::Microsoft.Maui.Controls.Frame
	{
		/// <summary>
		/// Each grid row binds its height to a flag through BooleanToGridLengthConverter with
		/// parameter "48;0". Open items bind IsELMLite directly, while Share items bind it through
		/// InverseBoolConverter.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(OpenLabel))]
		[global::System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(ShareLabel))]
		private void InitializeComponent() {
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes0 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::BelneNor.Converters.BooleanToGridLengthConverter __obj21 = new global::BelneNor.Converters.BooleanToGridLengthConverter();
			global::BelneNor.Converters.InverseBoolConverter __obj22 = new global::BelneNor.Converters.InverseBoolConverter();
			global::Microsoft.Maui.Controls.ResourceDictionary __rdict1 = new global::Microsoft.Maui.Controls.ResourceDictionary();
			global::BelneNor.XamlExtensions.TranslateExtension __ext0 = new global::BelneNor.XamlExtensions.TranslateExtension();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes1 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Label __obj23 = new global::Microsoft.Maui.Controls.Label();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes2 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.BoxView __obj24 = new global::Microsoft.Maui.Controls.BoxView();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes3 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind25 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.RowDefinition __obj25 = new global::Microsoft.Maui.Controls.RowDefinition();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes4 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind26 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.RowDefinition __obj26 = new global::Microsoft.Maui.Controls.RowDefinition();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes5 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind27 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.RowDefinition __obj27 = new global::Microsoft.Maui.Controls.RowDefinition();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes6 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind28 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.RowDefinition __obj28 = new global::Microsoft.Maui.Controls.RowDefinition();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes7 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind29 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.RowDefinition __obj29 = new global::Microsoft.Maui.Controls.RowDefinition();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes8 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind30 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.RowDefinition __obj30 = new global::Microsoft.Maui.Controls.RowDefinition();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes9 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind31 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.RowDefinition __obj31 = new global::Microsoft.Maui.Controls.RowDefinition();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes10 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind34 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind35 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr1 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Image __obj33 = new global::Microsoft.Maui.Controls.Image();
			global::BelneNor.XamlExtensions.TranslateExtension __ext1 = new global::BelneNor.XamlExtensions.TranslateExtension();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes11 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind36 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind37 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr2 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Label __obj34 = new global::Microsoft.Maui.Controls.Label();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes12 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind38 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind39 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr3 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Image __obj35 = new global::Microsoft.Maui.Controls.Image();
			global::BelneNor.XamlExtensions.TranslateExtension __ext2 = new global::BelneNor.XamlExtensions.TranslateExtension();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes13 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind40 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind41 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr4 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Label __obj36 = new global::Microsoft.Maui.Controls.Label();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes14 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind42 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind43 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr5 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Image __obj37 = new global::Microsoft.Maui.Controls.Image();
			global::BelneNor.XamlExtensions.TranslateExtension __ext3 = new global::BelneNor.XamlExtensions.TranslateExtension();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes15 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind44 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind45 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr6 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Label __obj38 = new global::Microsoft.Maui.Controls.Label();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes16 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind46 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind47 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr7 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Image __obj39 = new global::Microsoft.Maui.Controls.Image();
			global::BelneNor.XamlExtensions.TranslateExtension __ext4 = new global::BelneNor.XamlExtensions.TranslateExtension();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes17 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind48 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind49 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr8 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Label __obj40 = new global::Microsoft.Maui.Controls.Label();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes18 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind50 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind51 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr9 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Image __obj41 = new global::Microsoft.Maui.Controls.Image();
			global::BelneNor.XamlExtensions.TranslateExtension __ext5 = new global::BelneNor.XamlExtensions.TranslateExtension();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes19 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind52 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind53 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr10 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Label __obj42 = new global::Microsoft.Maui.Controls.Label();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes20 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind54 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind55 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.ReferenceExtension __refExt1 = new global::Microsoft.Maui.Controls.Xaml.ReferenceExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr11 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Image __obj43 = new global::Microsoft.Maui.Controls.Image();
			global::BelneNor.XamlExtensions.TranslateExtension __ext6 = new global::BelneNor.XamlExtensions.TranslateExtension();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes21 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind56 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind57 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.ReferenceExtension __refExt2 = new global::Microsoft.Maui.Controls.Xaml.ReferenceExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr12 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Label __obj44 = new global::Microsoft.Maui.Controls.Label();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes22 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes23 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind58 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind59 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.ReferenceExtension __refExt3 = new global::Microsoft.Maui.Controls.Xaml.ReferenceExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr13 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Image __obj45 = new global::Microsoft.Maui.Controls.Image();
			global::BelneNor.XamlExtensions.TranslateExtension __ext7 = new global::BelneNor.XamlExtensions.TranslateExtension();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes24 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension __statRes25 = new global::Microsoft.Maui.Controls.Xaml.StaticResourceExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind60 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.BindingExtension __bind61 = new global::Microsoft.Maui.Controls.Xaml.BindingExtension();
			global::Microsoft.Maui.Controls.Xaml.ReferenceExtension __refExt4 = new global::Microsoft.Maui.Controls.Xaml.ReferenceExtension();
			global::Microsoft.Maui.Controls.TapGestureRecognizer __tgr14 = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
			global::Microsoft.Maui.Controls.Label __obj46 = new global::Microsoft.Maui.Controls.Label();
			global::Microsoft.Maui.Controls.Grid __intg1 = new global::Microsoft.Maui.Controls.Grid();
			global::Microsoft.Maui.Controls.VerticalStackLayout __intg2 = new global::Microsoft.Maui.Controls.VerticalStackLayout();
			var EditorPagePopupMenuTablet = this;
			var __frame1 = EditorPagePopupMenuTablet;
			var __nameScope1 = global::Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(EditorPagePopupMenuTablet) ?? new global::Microsoft.Maui.Controls.Internals.NameScope();
			var __nameScope2 = __nameScope1;
			global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(__frame1, __nameScope2);
			__intg2.transientNamescope = (__nameScope2);
			__obj23.transientNamescope = (__nameScope2);
			__obj24.transientNamescope = (__nameScope2);
			__intg1.transientNamescope = (__nameScope2);
			__obj33.transientNamescope = (__nameScope2);
			__tgr1.transientNamescope = (__nameScope2);
			__obj34.transientNamescope = (__nameScope2);
			__tgr2.transientNamescope = (__nameScope2);
			__obj35.transientNamescope = (__nameScope2);
			__tgr3.transientNamescope = (__nameScope2);
			__obj36.transientNamescope = (__nameScope2);
			__tgr4.transientNamescope = (__nameScope2);
			__obj37.transientNamescope = (__nameScope2);
			__tgr5.transientNamescope = (__nameScope2);
			__obj38.transientNamescope = (__nameScope2);
			__tgr6.transientNamescope = (__nameScope2);
			__obj39.transientNamescope = (__nameScope2);
			__tgr7.transientNamescope = (__nameScope2);
			__obj40.transientNamescope = (__nameScope2);
			__tgr8.transientNamescope = (__nameScope2);
			__obj41.transientNamescope = (__nameScope2);
			__tgr9.transientNamescope = (__nameScope2);
			__obj42.transientNamescope = (__nameScope2);
			__tgr10.transientNamescope = (__nameScope2);
			__obj43.transientNamescope = (__nameScope2);
			__tgr11.transientNamescope = (__nameScope2);
			__obj44.transientNamescope = (__nameScope2);
			__nameScope2.RegisterName("OpenLabel", (__obj44));
			if (__obj44.StyleId == null) __obj44.StyleId = "OpenLabel";
			__tgr12.transientNamescope = (__nameScope2);
			__obj45.transientNamescope = (__nameScope2);
			__tgr13.transientNamescope = (__nameScope2);
			__obj46.transientNamescope = (__nameScope2);
			__nameScope2.RegisterName("ShareLabel", (__obj46));
			if (__obj46.StyleId == null) __obj46.StyleId = "ShareLabel";
			__tgr14.transientNamescope = (__nameScope2);
			OpenLabel = __obj44;
			ShareLabel = __obj46;
			EditorPagePopupMenuTablet.Resources = (__rdict1);
			__rdict1.Add("BooleanToGridLengthConverter", (__obj21));
			__rdict1.Add("InverseBoolConverter", (__obj22));
			EditorPagePopupMenuTablet.SetValue(global::Microsoft.Maui.Controls.Frame.HasShadowProperty, (true));
			EditorPagePopupMenuTablet.SetValue(global::Microsoft.Maui.Controls.Compatibility.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(0));
			__statRes0.Key = "AppBackgroundColor";
			var __bp2 = __statRes0;
			var __ctx2 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider3 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, new []{ __nameScope1, __nameScope2, }, false);
			var __vargetProvider5 = __valueProvider3;
			__ctx2.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider3);
			__ctx2.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider5);
			var __rrp6 = __ctx2;
			var __xtr16 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr16.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr16.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr16.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr16.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr16.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx2.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr16, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx2.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(9, 43)));
			var __v7 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp2).ProvideValue(__ctx2);
			EditorPagePopupMenuTablet.SetValue(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, __v7 is global::Microsoft.Maui.Controls.BindingBase __v7_bb ? __v7_bb : __v7);
			EditorPagePopupMenuTablet.SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Fill);
			EditorPagePopupMenuTablet.SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Fill);
			EditorPagePopupMenuTablet.Resources = (__rdict1);
			__intg2.SetValue(global::Microsoft.Maui.Controls.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(0));
			__intg2.SetValue(global::Microsoft.Maui.Controls.StackBase.SpacingProperty, (0));
			__ext0.Text = "BreakerBoxSetupPage_DrawerTitle";
			var __esp12 = __ext0;
			var __ctx13 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider15 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj23, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.Label.TextProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider17 = __valueProvider15;
			__ctx13.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider15);
			__ctx13.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider17);
			var __rrp18 = __ctx13;
			var __xtr34 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr34.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr34.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr34.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr34.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr34.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx13.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr34, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx13.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(19, 16)));
			var __v19 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__esp12).ProvideValue(__ctx13);
			__obj23.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, __v19 is global::Microsoft.Maui.Controls.BindingBase __v19_bb ? __v19_bb : __v19);
			__statRes1.Key = "BlackTextHeaderFontSize24Style";
			var __bp20 = __statRes1;
			var __ctx21 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider23 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj23, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider25 = __valueProvider23;
			__ctx21.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider23);
			__ctx21.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider25);
			var __rrp26 = __ctx21;
			var __xtr35 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr35.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr35.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr35.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr35.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr35.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx21.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr35, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx21.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(19, 82)));
			var __v27 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp20).ProvideValue(__ctx21);
			__obj23.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v27 is global::Microsoft.Maui.Controls.BindingBase __v27_bb ? __v27_bb : __v27);
			__obj23.SetValue(global::Microsoft.Maui.Controls.View.MarginProperty, new global::Microsoft.Maui.Thickness(132, 16, 0, 16));
			__intg2.Children.Add((global::Microsoft.Maui.IView)__obj23);
			__obj24.SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, (2));
			__statRes2.Key = "LinesDividersColor";
			var __bp28 = __statRes2;
			var __ctx29 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider31 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj24, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.BoxView.ColorProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider33 = __valueProvider31;
			__ctx29.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider31);
			__ctx29.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider33);
			var __rrp34 = __ctx29;
			var __xtr36 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr36.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr36.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr36.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr36.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr36.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx29.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr36, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx29.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(21, 36)));
			var __v35 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp28).ProvideValue(__ctx29);
			__obj24.SetValue(global::Microsoft.Maui.Controls.BoxView.ColorProperty, __v35 is global::Microsoft.Maui.Controls.BindingBase __v35_bb ? __v35_bb : __v35);
			__intg2.Children.Add((global::Microsoft.Maui.IView)__obj24);
			__intg1.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnDefinitionsProperty, new global::Microsoft.Maui.Controls.ColumnDefinitionCollection{ new global::Microsoft.Maui.Controls.ColumnDefinition(new global::Microsoft.Maui.GridLength(132)), new global::Microsoft.Maui.Controls.ColumnDefinition(global::Microsoft.Maui.GridLength.Star)});
			__intg1.SetValue(global::Microsoft.Maui.Controls.Grid.RowSpacingProperty, (10));
			__intg1.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnSpacingProperty, (0));
			__statRes3.Key = "BooleanToGridLengthConverter";
			var __bp36 = __statRes3;
			var __ctx37 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider39 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__bind25, __obj25, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::System.Reflection.RuntimeReflectionExtensions.GetRuntimeProperty(typeof(global::Microsoft.Maui.Controls.Xaml.BindingExtension), "Converter"), new []{ __nameScope1, __nameScope2, null, null, null, null, null, }, false);
			var __vargetProvider41 = __valueProvider39;
			__ctx37.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider39);
			__ctx37.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider41);
			var __rrp42 = __ctx37;
			var __xtr37 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr37.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr37.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr37.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr37.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr37.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx37.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr37, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx37.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(26, 32)));
			var __v43 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp36).ProvideValue(__ctx37);
			(__bind25).Converter = (global::Microsoft.Maui.Controls.IValueConverter)__v43;
			__bind25.ConverterParameter = ("48;0");
			__bind25.Path = "CanSaveLabel";
			__bind25.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanSaveLabel, true),
				(h, value) => h.CanSaveLabel = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanSaveLabel"),
});
			var __v44 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind25).ProvideValue (null);
			__obj25.SetBinding(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, __v44);
			((global::Microsoft.Maui.Controls.RowDefinitionCollection)__intg1.GetValue(global::Microsoft.Maui.Controls.Grid.RowDefinitionsProperty)).Add(__obj25);
			__statRes4.Key = "BooleanToGridLengthConverter";
			var __bp45 = __statRes4;
			var __ctx46 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider48 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__bind26, __obj26, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::System.Reflection.RuntimeReflectionExtensions.GetRuntimeProperty(typeof(global::Microsoft.Maui.Controls.Xaml.BindingExtension), "Converter"), new []{ __nameScope1, __nameScope2, null, null, null, null, null, }, false);
			var __vargetProvider50 = __valueProvider48;
			__ctx46.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider48);
			__ctx46.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider50);
			var __rrp51 = __ctx46;
			var __xtr38 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr38.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr38.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr38.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr38.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr38.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx46.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr38, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx46.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(27, 32)));
			var __v52 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp45).ProvideValue(__ctx46);
			(__bind26).Converter = (global::Microsoft.Maui.Controls.IValueConverter)__v52;
			__bind26.ConverterParameter = ("48;0");
			__bind26.Path = "CanSaveLabel";
			__bind26.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanSaveLabel, true),
				(h, value) => h.CanSaveLabel = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanSaveLabel"),
});
			var __v53 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind26).ProvideValue (null);
			__obj26.SetBinding(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, __v53);
			((global::Microsoft.Maui.Controls.RowDefinitionCollection)__intg1.GetValue(global::Microsoft.Maui.Controls.Grid.RowDefinitionsProperty)).Add(__obj26);
			__statRes5.Key = "BooleanToGridLengthConverter";
			var __bp54 = __statRes5;
			var __ctx55 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider57 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__bind27, __obj27, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::System.Reflection.RuntimeReflectionExtensions.GetRuntimeProperty(typeof(global::Microsoft.Maui.Controls.Xaml.BindingExtension), "Converter"), new []{ __nameScope1, __nameScope2, null, null, null, null, null, }, false);
			var __vargetProvider59 = __valueProvider57;
			__ctx55.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider57);
			__ctx55.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider59);
			var __rrp60 = __ctx55;
			var __xtr39 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr39.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr39.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr39.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr39.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr39.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx55.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr39, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx55.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(28, 32)));
			var __v61 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp54).ProvideValue(__ctx55);
			(__bind27).Converter = (global::Microsoft.Maui.Controls.IValueConverter)__v61;
			__bind27.ConverterParameter = ("48;0");
			__bind27.Path = "CanSetupLabel";
			__bind27.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanSetupLabel, true),
				(h, value) => h.CanSetupLabel = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanSetupLabel"),
});
			var __v62 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind27).ProvideValue (null);
			__obj27.SetBinding(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, __v62);
			((global::Microsoft.Maui.Controls.RowDefinitionCollection)__intg1.GetValue(global::Microsoft.Maui.Controls.Grid.RowDefinitionsProperty)).Add(__obj27);
			__statRes6.Key = "BooleanToGridLengthConverter";
			var __bp63 = __statRes6;
			var __ctx64 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider66 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__bind28, __obj28, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::System.Reflection.RuntimeReflectionExtensions.GetRuntimeProperty(typeof(global::Microsoft.Maui.Controls.Xaml.BindingExtension), "Converter"), new []{ __nameScope1, __nameScope2, null, null, null, null, null, }, false);
			var __vargetProvider68 = __valueProvider66;
			__ctx64.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider66);
			__ctx64.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider68);
			var __rrp69 = __ctx64;
			var __xtr40 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr40.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr40.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr40.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr40.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr40.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx64.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr40, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx64.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(29, 32)));
			var __v70 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp63).ProvideValue(__ctx64);
			(__bind28).Converter = (global::Microsoft.Maui.Controls.IValueConverter)__v70;
			__bind28.ConverterParameter = ("48;0");
			__bind28.Path = "CanShowThumbnailsOption";
			__bind28.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanShowThumbnailsOption, true),
				(h, value) => h.CanShowThumbnailsOption = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanShowThumbnailsOption"),
});
			var __v71 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind28).ProvideValue (null);
			__obj28.SetBinding(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, __v71);
			((global::Microsoft.Maui.Controls.RowDefinitionCollection)__intg1.GetValue(global::Microsoft.Maui.Controls.Grid.RowDefinitionsProperty)).Add(__obj28);
			__statRes7.Key = "BooleanToGridLengthConverter";
			var __bp72 = __statRes7;
			var __ctx73 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider75 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__bind29, __obj29, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::System.Reflection.RuntimeReflectionExtensions.GetRuntimeProperty(typeof(global::Microsoft.Maui.Controls.Xaml.BindingExtension), "Converter"), new []{ __nameScope1, __nameScope2, null, null, null, null, null, }, false);
			var __vargetProvider77 = __valueProvider75;
			__ctx73.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider75);
			__ctx73.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider77);
			var __rrp78 = __ctx73;
			var __xtr41 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr41.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr41.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr41.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr41.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr41.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx73.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr41, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx73.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(30, 32)));
			var __v79 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp72).ProvideValue(__ctx73);
			(__bind29).Converter = (global::Microsoft.Maui.Controls.IValueConverter)__v79;
			__bind29.ConverterParameter = ("48;0");
			__bind29.Path = "CanHideThumbnailsOption";
			__bind29.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanHideThumbnailsOption, true),
				(h, value) => h.CanHideThumbnailsOption = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanHideThumbnailsOption"),
});
			var __v80 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind29).ProvideValue (null);
			__obj29.SetBinding(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, __v80);
			((global::Microsoft.Maui.Controls.RowDefinitionCollection)__intg1.GetValue(global::Microsoft.Maui.Controls.Grid.RowDefinitionsProperty)).Add(__obj29);
			__statRes8.Key = "BooleanToGridLengthConverter";
			var __bp81 = __statRes8;
			var __ctx82 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider84 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__bind30, __obj30, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::System.Reflection.RuntimeReflectionExtensions.GetRuntimeProperty(typeof(global::Microsoft.Maui.Controls.Xaml.BindingExtension), "Converter"), new []{ __nameScope1, __nameScope2, null, null, null, null, null, }, false);
			var __vargetProvider86 = __valueProvider84;
			__ctx82.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider84);
			__ctx82.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider86);
			var __rrp87 = __ctx82;
			var __xtr42 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr42.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr42.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr42.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr42.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr42.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx82.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr42, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx82.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(31, 32)));
			var __v88 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp81).ProvideValue(__ctx82);
			(__bind30).Converter = (global::Microsoft.Maui.Controls.IValueConverter)__v88;
			__bind30.ConverterParameter = ("48;0");
			__bind30.Path = "IsELMLite";
			__bind30.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.IsELMLite, true),
				null,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "IsELMLite"),
});
			var __v89 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind30).ProvideValue (null);
			__obj30.SetBinding(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, __v89);
			((global::Microsoft.Maui.Controls.RowDefinitionCollection)__intg1.GetValue(global::Microsoft.Maui.Controls.Grid.RowDefinitionsProperty)).Add(__obj30);
			__statRes9.Key = "BooleanToGridLengthConverter";
			var __bp90 = __statRes9;
			var __ctx91 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider93 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__bind31, __obj31, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::System.Reflection.RuntimeReflectionExtensions.GetRuntimeProperty(typeof(global::Microsoft.Maui.Controls.Xaml.BindingExtension), "Converter"), new []{ __nameScope1, __nameScope2, null, null, null, null, null, }, false);
			var __vargetProvider95 = __valueProvider93;
			__ctx91.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider93);
			__ctx91.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider95);
			var __rrp96 = __ctx91;
			var __xtr43 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr43.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr43.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr43.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr43.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr43.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx91.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr43, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx91.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(32, 32)));
			var __v97 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp90).ProvideValue(__ctx91);
			(__bind31).Converter = (global::Microsoft.Maui.Controls.IValueConverter)__v97;
			__bind31.ConverterParameter = ("48;0");
			__bind31.Path = "CanShareLabel";
			__bind31.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanShareLabel, true),
				(h, value) => h.CanShareLabel = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanShareLabel"),
});
			var __v98 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind31).ProvideValue (null);
			__obj31.SetBinding(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, __v98);
			((global::Microsoft.Maui.Controls.RowDefinitionCollection)__intg1.GetValue(global::Microsoft.Maui.Controls.Grid.RowDefinitionsProperty)).Add(__obj31);
			__obj33.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (0));
			__obj33.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (0));
			__obj33.SetValue(global::Microsoft.Maui.Controls.Image.SourceProperty, global::Microsoft.Maui.Controls.ImageSource.FromFile("baseline_save_black_24dp.png"));
			__obj33.SetValue(global::Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, (30));
			__obj33.SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, (30));
			__statRes10.Key = "DarkImageStyle";
			var __bp99 = __statRes10;
			var __ctx100 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider102 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj33, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider104 = __valueProvider102;
			__ctx100.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider102);
			__ctx100.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider104);
			var __rrp105 = __ctx100;
			var __xtr44 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr44.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr44.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr44.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr44.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr44.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx100.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr44, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx100.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(36, 124)));
			var __v106 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp99).ProvideValue(__ctx100);
			__obj33.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v106 is global::Microsoft.Maui.Controls.BindingBase __v106_bb ? __v106_bb : __v106);
			__bind34.Path = "CanSaveLabel";
			__bind34.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanSaveLabel, true),
				(h, value) => h.CanSaveLabel = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanSaveLabel"),
});
			var __v107 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind34).ProvideValue (null);
			__obj33.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v107);
			__bind35.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind35.Path = "SaveFileCommand";
			__bind35.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.SaveFileCommand, true),
				null,
				null);
			var __v108 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind35).ProvideValue (null);
			__tgr1.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v108);
			__obj33.GestureRecognizers.Add(__tgr1);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj33);
			__obj34.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (0));
			__obj34.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (1));
			__ext1.Text = "EditorPage_SaveFile";
			var __esp109 = __ext1;
			var __ctx110 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider112 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj34, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.Label.TextProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider114 = __valueProvider112;
			__ctx110.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider112);
			__ctx110.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider114);
			var __rrp115 = __ctx110;
			var __xtr45 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr45.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr45.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr45.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr45.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr45.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx110.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr45, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx110.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(41, 49)));
			var __v116 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__esp109).ProvideValue(__ctx110);
			__obj34.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, __v116 is global::Microsoft.Maui.Controls.BindingBase __v116_bb ? __v116_bb : __v116);
			__statRes11.Key = "BlackTextLabelFontSizeStyleTablet";
			var __bp117 = __statRes11;
			var __ctx118 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider120 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj34, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider122 = __valueProvider120;
			__ctx118.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider120);
			__ctx118.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider122);
			var __rrp123 = __ctx118;
			var __xtr46 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr46.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr46.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr46.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr46.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr46.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx118.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr46, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx118.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(41, 103)));
			var __v124 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp117).ProvideValue(__ctx118);
			__obj34.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v124 is global::Microsoft.Maui.Controls.BindingBase __v124_bb ? __v124_bb : __v124);
			__obj34.SetValue(global::Microsoft.Maui.Controls.Label.VerticalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Center);
			__bind36.Path = "CanSaveLabel";
			__bind36.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanSaveLabel, true),
				(h, value) => h.CanSaveLabel = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanSaveLabel"),
});
			var __v125 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind36).ProvideValue (null);
			__obj34.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v125);
			__obj34.SetValue(global::Microsoft.Maui.Controls.Element.AutomationIdProperty, "SaveLabel");
			__bind37.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind37.Path = "SaveFileCommand";
			__bind37.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.SaveFileCommand, true),
				null,
				null);
			var __v126 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind37).ProvideValue (null);
			__tgr2.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v126);
			__obj34.GestureRecognizers.Add(__tgr2);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj34);
			__obj35.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (1));
			__obj35.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (0));
			__obj35.SetValue(global::Microsoft.Maui.Controls.Image.SourceProperty, global::Microsoft.Maui.Controls.ImageSource.FromFile("ic_save_as.png"));
			__obj35.SetValue(global::Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, (30));
			__obj35.SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, (30));
			__statRes12.Key = "DarkImageStyle";
			var __bp127 = __statRes12;
			var __ctx128 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider130 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj35, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider132 = __valueProvider130;
			__ctx128.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider130);
			__ctx128.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider132);
			var __rrp133 = __ctx128;
			var __xtr47 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr47.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr47.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr47.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr47.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr47.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx128.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr47, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx128.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(49, 110)));
			var __v134 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp127).ProvideValue(__ctx128);
			__obj35.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v134 is global::Microsoft.Maui.Controls.BindingBase __v134_bb ? __v134_bb : __v134);
			__bind38.Path = "CanSaveLabel";
			__bind38.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanSaveLabel, true),
				(h, value) => h.CanSaveLabel = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanSaveLabel"),
});
			var __v135 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind38).ProvideValue (null);
			__obj35.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v135);
			__bind39.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind39.Path = "SaveFileAsCommand";
			__bind39.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.SaveFileAsCommand, true),
				null,
				null);
			var __v136 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind39).ProvideValue (null);
			__tgr3.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v136);
			__obj35.GestureRecognizers.Add(__tgr3);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj35);
			__obj36.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (1));
			__obj36.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (1));
			__ext2.Text = "EditorPage_SaveFileAs";
			var __esp137 = __ext2;
			var __ctx138 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider140 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj36, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.Label.TextProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider142 = __valueProvider140;
			__ctx138.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider140);
			__ctx138.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider142);
			var __rrp143 = __ctx138;
			var __xtr48 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr48.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr48.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr48.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr48.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr48.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx138.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr48, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx138.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(54, 49)));
			var __v144 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__esp137).ProvideValue(__ctx138);
			__obj36.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, __v144 is global::Microsoft.Maui.Controls.BindingBase __v144_bb ? __v144_bb : __v144);
			__statRes13.Key = "BlackTextLabelFontSizeStyleTablet";
			var __bp145 = __statRes13;
			var __ctx146 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider148 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj36, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider150 = __valueProvider148;
			__ctx146.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider148);
			__ctx146.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider150);
			var __rrp151 = __ctx146;
			var __xtr49 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr49.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr49.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr49.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr49.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr49.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx146.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr49, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx146.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(54, 105)));
			var __v152 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp145).ProvideValue(__ctx146);
			__obj36.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v152 is global::Microsoft.Maui.Controls.BindingBase __v152_bb ? __v152_bb : __v152);
			__obj36.SetValue(global::Microsoft.Maui.Controls.Label.VerticalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Center);
			__bind40.Path = "CanSaveLabel";
			__bind40.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanSaveLabel, true),
				(h, value) => h.CanSaveLabel = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanSaveLabel"),
});
			var __v153 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind40).ProvideValue (null);
			__obj36.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v153);
			__obj36.SetValue(global::Microsoft.Maui.Controls.Element.AutomationIdProperty, "SaveAsLabel");
			__bind41.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind41.Path = "SaveFileAsCommand";
			__bind41.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.SaveFileAsCommand, true),
				null,
				null);
			var __v154 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind41).ProvideValue (null);
			__tgr4.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v154);
			__obj36.GestureRecognizers.Add(__tgr4);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj36);
			__obj37.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (2));
			__obj37.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (0));
			__obj37.SetValue(global::Microsoft.Maui.Controls.Image.SourceProperty, global::Microsoft.Maui.Controls.ImageSource.FromFile("ic_label_setup.png"));
			__obj37.SetValue(global::Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, (30));
			__obj37.SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, (30));
			__statRes14.Key = "DarkImageStyle";
			var __bp155 = __statRes14;
			var __ctx156 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider158 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj37, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider160 = __valueProvider158;
			__ctx156.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider158);
			__ctx156.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider160);
			var __rrp161 = __ctx156;
			var __xtr50 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr50.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr50.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr50.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr50.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr50.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx156.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr50, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx156.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(62, 114)));
			var __v162 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp155).ProvideValue(__ctx156);
			__obj37.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v162 is global::Microsoft.Maui.Controls.BindingBase __v162_bb ? __v162_bb : __v162);
			__bind42.Path = "CanSetupLabel";
			__bind42.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanSetupLabel, true),
				(h, value) => h.CanSetupLabel = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanSetupLabel"),
});
			var __v163 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind42).ProvideValue (null);
			__obj37.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v163);
			__bind43.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind43.Path = "LabelSetupCommand";
			__bind43.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.LabelSetupCommand, true),
				null,
				null);
			var __v164 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind43).ProvideValue (null);
			__tgr5.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v164);
			__obj37.GestureRecognizers.Add(__tgr5);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj37);
			__obj38.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (2));
			__obj38.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (1));
			__ext3.Text = "EditorPage_LabelSetup";
			var __esp165 = __ext3;
			var __ctx166 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider168 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj38, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.Label.TextProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider170 = __valueProvider168;
			__ctx166.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider168);
			__ctx166.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider170);
			var __rrp171 = __ctx166;
			var __xtr51 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr51.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr51.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr51.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr51.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr51.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx166.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr51, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx166.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(67, 49)));
			var __v172 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__esp165).ProvideValue(__ctx166);
			__obj38.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, __v172 is global::Microsoft.Maui.Controls.BindingBase __v172_bb ? __v172_bb : __v172);
			__statRes15.Key = "BlackTextLabelFontSizeStyleTablet";
			var __bp173 = __statRes15;
			var __ctx174 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider176 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj38, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider178 = __valueProvider176;
			__ctx174.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider176);
			__ctx174.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider178);
			var __rrp179 = __ctx174;
			var __xtr52 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr52.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr52.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr52.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr52.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr52.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx174.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr52, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx174.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(67, 105)));
			var __v180 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp173).ProvideValue(__ctx174);
			__obj38.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v180 is global::Microsoft.Maui.Controls.BindingBase __v180_bb ? __v180_bb : __v180);
			__obj38.SetValue(global::Microsoft.Maui.Controls.Label.VerticalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Center);
			__bind44.Path = "CanSetupLabel";
			__bind44.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanSetupLabel, true),
				(h, value) => h.CanSetupLabel = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanSetupLabel"),
});
			var __v181 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind44).ProvideValue (null);
			__obj38.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v181);
			__obj38.SetValue(global::Microsoft.Maui.Controls.Element.AutomationIdProperty, "LabelSetupLabel");
			__bind45.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind45.Path = "LabelSetupCommand";
			__bind45.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.LabelSetupCommand, true),
				null,
				null);
			var __v182 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind45).ProvideValue (null);
			__tgr6.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v182);
			__obj38.GestureRecognizers.Add(__tgr6);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj38);
			__obj39.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (3));
			__obj39.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (0));
			__obj39.SetValue(global::Microsoft.Maui.Controls.Image.SourceProperty, global::Microsoft.Maui.Controls.ImageSource.FromFile("ic_remove_red_eye_black_24dp.png"));
			__obj39.SetValue(global::Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, (30));
			__obj39.SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, (30));
			__statRes16.Key = "DarkImageStyle";
			var __bp183 = __statRes16;
			var __ctx184 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider186 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj39, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider188 = __valueProvider186;
			__ctx184.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider186);
			__ctx184.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider188);
			var __rrp189 = __ctx184;
			var __xtr53 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr53.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr53.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr53.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr53.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr53.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx184.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr53, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx184.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(75, 128)));
			var __v190 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp183).ProvideValue(__ctx184);
			__obj39.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v190 is global::Microsoft.Maui.Controls.BindingBase __v190_bb ? __v190_bb : __v190);
			__bind46.Path = "CanShowThumbnailsOption";
			__bind46.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanShowThumbnailsOption, true),
				(h, value) => h.CanShowThumbnailsOption = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanShowThumbnailsOption"),
});
			var __v191 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind46).ProvideValue (null);
			__obj39.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v191);
			__bind47.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind47.Path = "ShowRibbonFooterCommand";
			__bind47.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.ShowRibbonFooterCommand, true),
				null,
				null);
			var __v192 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind47).ProvideValue (null);
			__tgr7.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v192);
			__obj39.GestureRecognizers.Add(__tgr7);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj39);
			__obj40.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (3));
			__obj40.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (1));
			__ext4.Text = "EditorPage_ShowThumbnails";
			var __esp193 = __ext4;
			var __ctx194 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider196 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj40, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.Label.TextProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider198 = __valueProvider196;
			__ctx194.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider196);
			__ctx194.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider198);
			var __rrp199 = __ctx194;
			var __xtr54 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr54.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr54.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr54.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr54.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr54.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx194.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr54, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx194.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(80, 49)));
			var __v200 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__esp193).ProvideValue(__ctx194);
			__obj40.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, __v200 is global::Microsoft.Maui.Controls.BindingBase __v200_bb ? __v200_bb : __v200);
			__statRes17.Key = "BlackTextLabelFontSizeStyleTablet";
			var __bp201 = __statRes17;
			var __ctx202 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider204 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj40, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider206 = __valueProvider204;
			__ctx202.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider204);
			__ctx202.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider206);
			var __rrp207 = __ctx202;
			var __xtr55 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr55.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr55.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr55.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr55.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr55.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx202.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr55, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx202.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(80, 109)));
			var __v208 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp201).ProvideValue(__ctx202);
			__obj40.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v208 is global::Microsoft.Maui.Controls.BindingBase __v208_bb ? __v208_bb : __v208);
			__obj40.SetValue(global::Microsoft.Maui.Controls.Label.VerticalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Center);
			__bind48.Path = "CanShowThumbnailsOption";
			__bind48.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanShowThumbnailsOption, true),
				(h, value) => h.CanShowThumbnailsOption = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanShowThumbnailsOption"),
});
			var __v209 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind48).ProvideValue (null);
			__obj40.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v209);
			__obj40.SetValue(global::Microsoft.Maui.Controls.Element.AutomationIdProperty, "ShowRibbonFooterLabel");
			__bind49.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind49.Path = "ShowRibbonFooterCommand";
			__bind49.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.ShowRibbonFooterCommand, true),
				null,
				null);
			var __v210 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind49).ProvideValue (null);
			__tgr8.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v210);
			__obj40.GestureRecognizers.Add(__tgr8);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj40);
			__obj41.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (4));
			__obj41.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (0));
			__obj41.SetValue(global::Microsoft.Maui.Controls.Image.SourceProperty, global::Microsoft.Maui.Controls.ImageSource.FromFile("ic_remove_red_eye_black_24dp.png"));
			__obj41.SetValue(global::Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, (30));
			__obj41.SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, (30));
			__statRes18.Key = "DarkImageStyle";
			var __bp211 = __statRes18;
			var __ctx212 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider214 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj41, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider216 = __valueProvider214;
			__ctx212.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider214);
			__ctx212.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider216);
			var __rrp217 = __ctx212;
			var __xtr56 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr56.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr56.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr56.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr56.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr56.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx212.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr56, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx212.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(88, 128)));
			var __v218 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp211).ProvideValue(__ctx212);
			__obj41.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v218 is global::Microsoft.Maui.Controls.BindingBase __v218_bb ? __v218_bb : __v218);
			__bind50.Path = "CanHideThumbnailsOption";
			__bind50.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanHideThumbnailsOption, true),
				(h, value) => h.CanHideThumbnailsOption = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanHideThumbnailsOption"),
});
			var __v219 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind50).ProvideValue (null);
			__obj41.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v219);
			__bind51.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind51.Path = "HideRibbonFooterCommand";
			__bind51.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.HideRibbonFooterCommand, true),
				null,
				null);
			var __v220 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind51).ProvideValue (null);
			__tgr9.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v220);
			__obj41.GestureRecognizers.Add(__tgr9);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj41);
			__obj42.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (4));
			__obj42.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (1));
			__ext5.Text = "EditorPage_HideThumbnails";
			var __esp221 = __ext5;
			var __ctx222 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider224 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj42, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.Label.TextProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider226 = __valueProvider224;
			__ctx222.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider224);
			__ctx222.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider226);
			var __rrp227 = __ctx222;
			var __xtr57 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr57.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr57.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr57.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr57.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr57.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx222.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr57, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx222.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(93, 49)));
			var __v228 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__esp221).ProvideValue(__ctx222);
			__obj42.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, __v228 is global::Microsoft.Maui.Controls.BindingBase __v228_bb ? __v228_bb : __v228);
			__statRes19.Key = "BlackTextLabelFontSizeStyleTablet";
			var __bp229 = __statRes19;
			var __ctx230 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider232 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj42, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider234 = __valueProvider232;
			__ctx230.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider232);
			__ctx230.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider234);
			var __rrp235 = __ctx230;
			var __xtr58 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr58.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr58.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr58.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr58.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr58.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx230.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr58, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx230.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(93, 109)));
			var __v236 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp229).ProvideValue(__ctx230);
			__obj42.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v236 is global::Microsoft.Maui.Controls.BindingBase __v236_bb ? __v236_bb : __v236);
			__obj42.SetValue(global::Microsoft.Maui.Controls.Label.VerticalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Center);
			__bind52.Path = "CanHideThumbnailsOption";
			__bind52.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.CanHideThumbnailsOption, true),
				(h, value) => h.CanHideThumbnailsOption = value,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "CanHideThumbnailsOption"),
});
			var __v237 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind52).ProvideValue (null);
			__obj42.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v237);
			__obj42.SetValue(global::Microsoft.Maui.Controls.Element.AutomationIdProperty, "HideRibbonFooterLabel");
			__bind53.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind53.Path = "HideRibbonFooterCommand";
			__bind53.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.HideRibbonFooterCommand, true),
				null,
				null);
			var __v238 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind53).ProvideValue (null);
			__tgr10.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v238);
			__obj42.GestureRecognizers.Add(__tgr10);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj42);
			__obj43.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (5));
			__obj43.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (0));
			__obj43.SetValue(global::Microsoft.Maui.Controls.Image.SourceProperty, global::Microsoft.Maui.Controls.ImageSource.FromFile("ic_open.png"));
			__obj43.SetValue(global::Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, (30));
			__obj43.SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, (30));
			__statRes20.Key = "DarkImageStyle";
			var __bp239 = __statRes20;
			var __ctx240 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider242 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj43, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider244 = __valueProvider242;
			__ctx240.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider242);
			__ctx240.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider244);
			var __rrp245 = __ctx240;
			var __xtr59 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr59.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr59.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr59.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr59.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr59.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx240.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr59, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx240.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(101, 107)));
			var __v246 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp239).ProvideValue(__ctx240);
			__obj43.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v246 is global::Microsoft.Maui.Controls.BindingBase __v246_bb ? __v246_bb : __v246);
			__bind54.Path = "IsELMLite";
			__bind54.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.IsELMLite, true),
				null,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "IsELMLite"),
});
			var __v247 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind54).ProvideValue (null);
			__obj43.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v247);
			__bind55.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind55.Path = "OpenFileCommand";
			__bind55.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.OpenFileCommand, true),
				null,
				null);
			var __v248 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind55).ProvideValue (null);
			__tgr11.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v248);
			__refExt1.Name = "ShareLabel";
			var __ref249 = __refExt1;
			var __ctx250 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider252 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__tgr11, __obj43, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandParameterProperty, new []{ __nameScope1, __nameScope2, null, null, null, null, }, false);
			var __vargetProvider254 = __valueProvider252;
			__ctx250.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider252);
			__ctx250.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider254);
			var __rrp255 = __ctx250;
			var __xtr60 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr60.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr60.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr60.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr60.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr60.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx250.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr60, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx250.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(104, 93)));
			var __v256 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__ref249).ProvideValue(__ctx250);
			__tgr11.SetValue(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandParameterProperty, __v256 is global::Microsoft.Maui.Controls.BindingBase __v256_bb ? __v256_bb : __v256);
			__obj43.GestureRecognizers.Add(__tgr11);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj43);
			__obj44.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (5));
			__obj44.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (1));
			__ext6.Text = "FileOptions_Open";
			var __esp257 = __ext6;
			var __ctx258 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider260 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj44, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.Label.TextProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider262 = __valueProvider260;
			__ctx258.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider260);
			__ctx258.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider262);
			var __rrp263 = __ctx258;
			var __xtr61 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr61.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr61.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr61.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr61.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr61.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx258.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr61, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx258.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(107, 68)));
			var __v264 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__esp257).ProvideValue(__ctx258);
			__obj44.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, __v264 is global::Microsoft.Maui.Controls.BindingBase __v264_bb ? __v264_bb : __v264);
			__statRes21.Key = "BlackTextLabelFontSizeStyleTablet";
			var __bp265 = __statRes21;
			var __ctx266 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider268 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj44, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider270 = __valueProvider268;
			__ctx266.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider268);
			__ctx266.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider270);
			var __rrp271 = __ctx266;
			var __xtr62 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr62.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr62.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr62.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr62.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr62.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx266.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr62, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx266.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(108, 20)));
			var __v272 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp265).ProvideValue(__ctx266);
			__obj44.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v272 is global::Microsoft.Maui.Controls.BindingBase __v272_bb ? __v272_bb : __v272);
			__obj44.SetValue(global::Microsoft.Maui.Controls.Label.VerticalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Center);
			__bind56.Path = "IsELMLite";
			__bind56.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.IsELMLite, true),
				null,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "IsELMLite"),
});
			var __v273 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind56).ProvideValue (null);
			__obj44.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v273);
			__obj44.SetValue(global::Microsoft.Maui.Controls.Element.AutomationIdProperty, "ShareLabel");
			__bind57.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind57.Path = "OpenFileCommand";
			__bind57.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.OpenFileCommand, true),
				null,
				null);
			var __v274 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind57).ProvideValue (null);
			__tgr12.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v274);
			__refExt2.Name = "ShareLabel";
			var __ref275 = __refExt2;
			var __ctx276 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider278 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__tgr12, __obj44, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandParameterProperty, new []{ __nameScope1, __nameScope2, null, null, null, null, }, false);
			var __vargetProvider280 = __valueProvider278;
			__ctx276.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider278);
			__ctx276.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider280);
			var __rrp281 = __ctx276;
			var __xtr63 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr63.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr63.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr63.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr63.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr63.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx276.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr63, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx276.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(111, 93)));
			var __v282 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__ref275).ProvideValue(__ctx276);
			__tgr12.SetValue(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandParameterProperty, __v282 is global::Microsoft.Maui.Controls.BindingBase __v282_bb ? __v282_bb : __v282);
			__obj44.GestureRecognizers.Add(__tgr12);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj44);
			__obj45.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (6));
			__obj45.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (0));
			__obj45.SetValue(global::Microsoft.Maui.Controls.Image.SourceProperty, global::Microsoft.Maui.Controls.ImageSource.FromFile("ic_share.png"));
			__obj45.SetValue(global::Microsoft.Maui.Controls.VisualElement.WidthRequestProperty, (36));
			__obj45.SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, (36));
			__statRes22.Key = "DarkImageStyle";
			var __bp283 = __statRes22;
			var __ctx284 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider286 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj45, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider288 = __valueProvider286;
			__ctx284.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider286);
			__ctx284.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider288);
			var __rrp289 = __ctx284;
			var __xtr64 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr64.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr64.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr64.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr64.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr64.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx284.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr64, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx284.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(116, 108)));
			var __v290 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp283).ProvideValue(__ctx284);
			__obj45.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v290 is global::Microsoft.Maui.Controls.BindingBase __v290_bb ? __v290_bb : __v290);
			__statRes23.Key = "InverseBoolConverter";
			var __bp291 = __statRes23;
			var __ctx292 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider294 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__bind58, __obj45, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::System.Reflection.RuntimeReflectionExtensions.GetRuntimeProperty(typeof(global::Microsoft.Maui.Controls.Xaml.BindingExtension), "Converter"), new []{ __nameScope1, __nameScope2, null, null, null, null, null, }, false);
			var __vargetProvider296 = __valueProvider294;
			__ctx292.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider294);
			__ctx292.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider296);
			var __rrp297 = __ctx292;
			var __xtr65 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr65.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr65.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr65.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr65.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr65.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx292.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr65, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx292.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(117, 20)));
			var __v298 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp291).ProvideValue(__ctx292);
			__bind58.Converter = (global::Microsoft.Maui.Controls.IValueConverter)__v298;
			__bind58.Path = "IsELMLite";
			__bind58.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.IsELMLite, true),
				null,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "IsELMLite"),
});
			var __v299 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind58).ProvideValue (null);
			__obj45.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v299);
			__bind59.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind59.Path = "ShareLabelCommand";
			__bind59.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.ShareLabelCommand, true),
				null,
				null);
			var __v300 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind59).ProvideValue (null);
			__tgr13.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v300);
			__refExt3.Name = "ShareLabel";
			var __ref301 = __refExt3;
			var __ctx302 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider304 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__tgr13, __obj45, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandParameterProperty, new []{ __nameScope1, __nameScope2, null, null, null, null, }, false);
			var __vargetProvider306 = __valueProvider304;
			__ctx302.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider304);
			__ctx302.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider306);
			var __rrp307 = __ctx302;
			var __xtr66 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr66.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr66.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr66.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr66.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr66.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx302.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr66, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx302.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(119, 95)));
			var __v308 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__ref301).ProvideValue(__ctx302);
			__tgr13.SetValue(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandParameterProperty, __v308 is global::Microsoft.Maui.Controls.BindingBase __v308_bb ? __v308_bb : __v308);
			__obj45.GestureRecognizers.Add(__tgr13);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj45);
			__obj46.SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, (6));
			__obj46.SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, (1));
			__ext7.Text = "FileOptions_Share";
			var __esp309 = __ext7;
			var __ctx310 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider312 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj46, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.Label.TextProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider314 = __valueProvider312;
			__ctx310.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider312);
			__ctx310.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider314);
			var __rrp315 = __ctx310;
			var __xtr67 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr67.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr67.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr67.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr67.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr67.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx310.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr67, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx310.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(122, 69)));
			var __v316 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__esp309).ProvideValue(__ctx310);
			__obj46.SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, __v316 is global::Microsoft.Maui.Controls.BindingBase __v316_bb ? __v316_bb : __v316);
			__statRes24.Key = "BlackTextLabelFontSizeStyleTablet";
			var __bp317 = __statRes24;
			var __ctx318 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider320 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__obj46, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.VisualElement.StyleProperty, new []{ __nameScope1, __nameScope2, null, null, null, }, false);
			var __vargetProvider322 = __valueProvider320;
			__ctx318.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider320);
			__ctx318.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider322);
			var __rrp323 = __ctx318;
			var __xtr68 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr68.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr68.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr68.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr68.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr68.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx318.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr68, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx318.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(123, 20)));
			var __v324 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp317).ProvideValue(__ctx318);
			__obj46.SetValue(global::Microsoft.Maui.Controls.VisualElement.StyleProperty, __v324 is global::Microsoft.Maui.Controls.BindingBase __v324_bb ? __v324_bb : __v324);
			__obj46.SetValue(global::Microsoft.Maui.Controls.Label.VerticalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Center);
			__statRes25.Key = "InverseBoolConverter";
			var __bp335 = __statRes25;
			var __ctx336 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider338 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__bind60, __obj46, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::System.Reflection.RuntimeReflectionExtensions.GetRuntimeProperty(typeof(global::Microsoft.Maui.Controls.Xaml.BindingExtension), "Converter"), new []{ __nameScope1, __nameScope2, null, null, null, null, null, }, false);
			var __vargetProvider340 = __valueProvider338;
			__ctx336.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider338);
			__ctx336.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider340);
			var __rrp341 = __ctx336;
			var __xtr70 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr70.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr70.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr70.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr70.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr70.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx336.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr70, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx336.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(124, 21)));
			var __v342 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__bp335).ProvideValue(__ctx336);
			__bind60.Converter = (global::Microsoft.Maui.Controls.IValueConverter)__v342;
			__bind60.Path = "IsELMLite";
			__bind60.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, bool>(
				h => (h.IsELMLite, true),
				null,
				new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>[]{
					new global::System.Tuple<global::System.Func<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, object>, string>(static (global::BelneNor.ViewModels.EditorPagePopupMenuViewModel h) => h, "IsELMLite"),
});
			var __v325 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind60).ProvideValue (null);
			__obj46.SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, __v325);
			__obj46.SetValue(global::Microsoft.Maui.Controls.Element.AutomationIdProperty, "ShareLabel");
			__bind61.Mode = global::Microsoft.Maui.Controls.BindingMode.OneTime;
			__bind61.Path = "ShareLabelCommand";
			__bind61.TypedBinding = new global::Microsoft.Maui.Controls.Internals.TypedBinding<global::BelneNor.ViewModels.EditorPagePopupMenuViewModel, global::System.Windows.Input.ICommand>(
				h => (h.ShareLabelCommand, true),
				null,
				null);
			var __v326 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension<global::Microsoft.Maui.Controls.BindingBase>)__bind61).ProvideValue (null);
			__tgr14.SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, __v326);
			__refExt4.Name = "ShareLabel";
			var __ref327 = __refExt4;
			var __ctx328 = new global::Microsoft.Maui.Controls.Xaml.Internals.XamlServiceProvider();
			var __valueProvider330 = new global::Microsoft.Maui.Controls.Xaml.Internals.SimpleValueTargetProvider(new object[] {__tgr14, __obj46, __intg1, __intg2, EditorPagePopupMenuTablet, }, global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandParameterProperty, new []{ __nameScope1, __nameScope2, null, null, null, null, }, false);
			var __vargetProvider332 = __valueProvider330;
			__ctx328.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IProvideValueTarget), __valueProvider330);
			__ctx328.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IReferenceProvider), __vargetProvider332);
			var __rrp333 = __ctx328;
			var __xtr69 = new global::Microsoft.Maui.Controls.Xaml.Internals.XmlNamespaceResolver();
			__xtr69.Add("", "http://schemas.microsoft.com/dotnet/2021/maui");
			__xtr69.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			__xtr69.Add("xamlExtensions", "clr-namespace:BelneNor.XamlExtensions");
			__xtr69.Add("viewModels", "clr-namespace:BelneNor.ViewModels");
			__xtr69.Add("converters", "clr-namespace:BelneNor.Converters");
			__ctx328.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXamlTypeResolver), new global::Microsoft.Maui.Controls.Xaml.Internals.XamlTypeResolver(__xtr69, typeof(EditorPagePopupMenuTablet).Assembly));
			__ctx328.Add(typeof(global::Microsoft.Maui.Controls.Xaml.IXmlLineInfoProvider), new global::Microsoft.Maui.Controls.Xaml.Internals.XmlLineInfoProvider(new global::Microsoft.Maui.Controls.Xaml.XmlLineInfo(126, 95)));
			var __v334 = ((global::Microsoft.Maui.Controls.Xaml.IMarkupExtension)__ref327).ProvideValue(__ctx328);
			__tgr14.SetValue(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandParameterProperty, __v334 is global::Microsoft.Maui.Controls.BindingBase __v334_bb ? __v334_bb : __v334);
			__obj46.GestureRecognizers.Add(__tgr14);
			__intg1.Children.Add((global::Microsoft.Maui.IView)__obj46);
			__intg2.Children.Add((global::Microsoft.Maui.IView)__intg1);
			EditorPagePopupMenuTablet.SetValue(global::Microsoft.Maui.Controls.ContentView.ContentProperty, __intg2);
		}
	}
}
