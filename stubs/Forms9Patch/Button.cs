// Stand-in for Forms9Patch.Button (not served): a Forms button that can toggle its selected state.
namespace Forms9Patch
{
    public class Button : Xamarin.Forms.Button
    {
        public Button(string text)
        {
            Text = text;
            // Subscribed first, so IsSelected has flipped before the app's Clicked handlers run.
            Clicked += (sender, e) =>
            {
                if (ToggleBehavior)
                    IsSelected = !IsSelected;
            };
        }

        public bool IsSelected { get; set; }

        public bool ToggleBehavior { get; set; }

        public ElementShape ElementShape { get; set; }

        public float OutlineWidth
        {
            get => (float)BorderWidth;
            set => BorderWidth = value;
        }

        public new float BorderRadius
        {
            get => CornerRadius;
            set => CornerRadius = (int)value;
        }
    }

    public enum ElementShape
    {
        Circle,
    }
}
