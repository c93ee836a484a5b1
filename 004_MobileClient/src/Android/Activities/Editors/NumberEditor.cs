/*
 * A numeric text field that shows a value as a double and reads it back, returning null when the
 * text does not parse.
 */
using Android.Content;
using Android.Widget;
using MobileClient.Core.Fields.Editors;
using MobileClient.Data;

namespace MobileClient.Android.Activities.Editors
{
    class NumberEditor : AndroidEditor
    {
        private EditText editText;

        public NumberEditor(Context context, INumberEditor editor)
            : base(context, editor)
        {
            EditText result = new EditText(context);

            // Signs are always allowed, and a decimal point is allowed only when the field has
            // decimals.
            if (editor.Decimals > 0)
            {
                result.InputType = global::Android.Text.InputTypes.ClassNumber | global::Android.Text.InputTypes.NumberFlagSigned | global::Android.Text.InputTypes.NumberFlagDecimal;
            }
            else
            {
                result.InputType = global::Android.Text.InputTypes.ClassNumber | global::Android.Text.InputTypes.NumberFlagSigned;
            }

            editText = result;
            View = result;
        }

        public override void SetValue(object value)
        {
            if (value == null)
            {
                editText.Text = null;
            }
            else
            {
                editText.Text = DataConverter.ToReal(value).ToString();
            }
        }

        public override object GetValue()
        {
            double val;
            // Parsing uses the current culture, as ToString does above. Empty or unparseable text,
            // such as "abc", yields null rather than zero.
            if (double.TryParse(editText.Text, out val))
            {
                return val;
            }

            return null;
        }
    }
}
