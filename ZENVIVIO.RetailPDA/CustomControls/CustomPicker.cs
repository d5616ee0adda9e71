/*
 * Keeps BackgroundColor in step with IsEnabled. Whenever IsEnabled, ActiveColour or
 * NonActiveColour changes, the background becomes ActiveColour when the picker is enabled and
 * NonActiveColour when it is not.
 */
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.CustomControls
{
    // a picker whose background shows whether it can be used
    public class CustomPicker : Picker
    {
        public static readonly BindableProperty ActiveColourProperty = BindableProperty.Create("ActiveColour", typeof(Color), typeof(CustomPicker), Color.Default);
        public static readonly BindableProperty NonActiveColourProperty = BindableProperty.Create("NonActiveColour", typeof(Color), typeof(CustomPicker), Color.Default);

        public Color ActiveColour
        {
            get { return (Color)GetValue(ActiveColourProperty); }
            set { SetValue(ActiveColourProperty, value); }
        }

        public Color NonActiveColour
        {
            get { return (Color)GetValue(NonActiveColourProperty); }
            set { SetValue(NonActiveColourProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Only a change triggers this, because a bindable property raises nothing when it is
            // set to the value it already has. A picker whose colours are never set keeps its
            // BackgroundColor, and setting BackgroundColor does not come back here.
            if (propertyName == "IsEnabled" || propertyName == "ActiveColour" || propertyName == "NonActiveColour")
                BackgroundColor = IsEnabled ? ActiveColour : NonActiveColour;
        }
    }
}
