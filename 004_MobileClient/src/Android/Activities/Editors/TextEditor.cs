/*
 * A plain text field whose keyboard and line mode follow the core editor's settings; values pass
 * through as text.
 */
using Android.Content;
using Android.Widget;
using MobileClient.Core.Fields.Editors;
using MobileClient.Data;

namespace MobileClient.Android.Activities.Editors
{
    class TextEditor : AndroidEditor
    {
        private EditText editText;

        public TextEditor(Context context, ITextEditor editor)
            : base(context, editor)
        {
            EditText result = new EditText(context);

            switch (editor.KeyboardLayout)
            {
                // Any layout without its own case gets the plain text keyboard.
                default:
                    result.InputType = global::Android.Text.InputTypes.ClassText;
                    break;

                case TextEditorKeyboardLayout.Email:
                    result.InputType = global::Android.Text.InputTypes.ClassText | global::Android.Text.InputTypes.TextVariationEmailAddress;
                    break;

                case TextEditorKeyboardLayout.Phone:
                    result.InputType = global::Android.Text.InputTypes.ClassPhone;
                    break;

                case TextEditorKeyboardLayout.Url:
                    result.InputType = global::Android.Text.InputTypes.ClassText | global::Android.Text.InputTypes.TextVariationUri;
                    break;

                // Number sets only the number class, with no signed or decimal flags, so the
                // keyboard offers digits alone.
                case TextEditorKeyboardLayout.Number:
                    result.InputType = global::Android.Text.InputTypes.ClassNumber;
                    break;
            }

            // Normal is the single-line case. Every other editor type becomes multi-line without
            // horizontal scrolling, so long text wraps.
            switch (editor.EditorType)
            {
                case TextEditorType.Normal:
                    result.SetSingleLine();
                    break;

                default:
                    result.SetSingleLine(false);
                    result.SetWidth(global::Android.Views.ViewGroup.LayoutParams.WrapContent);
                    result.SetHorizontallyScrolling(false);
                    break;
            }

            editText = result;
            View = result;
        }

        public override void SetValue(object value)
        {
            // The value is converted with DataConverter.ToText, while GetValue hands back the
            // widget's text unconverted.
            editText.Text = DataConverter.ToText(value);
        }

        public override object GetValue()
        {
            return editText.Text;
        }
    }
}
