// Stand-in for XFGloss (not served): the switch colours as attached properties, handed to the Forms
// switch's own colours.
using Xamarin.Forms;

namespace Backload.XFGloss
{
    public static class SwitchGloss
    {
        public static readonly BindableProperty OnTintColorProperty = BindableProperty.CreateAttached("OnTintColor", typeof(Color), typeof(SwitchGloss), Color.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((Switch)bindable).OnColor = (Color)newValue);

        /// <summary>
        /// Here the thumb takes this colour in both states. XFGloss uses it only while the switch
        /// is off and uses ThumbOnTintColor while it is on.
        /// </summary>
        public static readonly BindableProperty ThumbTintColorProperty = BindableProperty.CreateAttached("ThumbTintColor", typeof(Color), typeof(SwitchGloss), Color.Default,
            propertyChanged: (bindable, oldValue, newValue) => ((Switch)bindable).ThumbColor = (Color)newValue);

        public static Color GetOnTintColor(BindableObject bindable) => (Color)bindable.GetValue(OnTintColorProperty);

        public static void SetOnTintColor(BindableObject bindable, Color value) => bindable.SetValue(OnTintColorProperty, value);

        public static Color GetThumbTintColor(BindableObject bindable) => (Color)bindable.GetValue(ThumbTintColorProperty);

        public static void SetThumbTintColor(BindableObject bindable, Color value) => bindable.SetValue(ThumbTintColorProperty, value);
    }
}
