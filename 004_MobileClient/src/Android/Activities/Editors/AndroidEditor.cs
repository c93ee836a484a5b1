/*
 * Base for Android field editors: it pairs a context with a core IEditor, and each subclass builds
 * View and converts between the widget and a plain value. ReadValue and WriteValue move a value
 * between a DataRow and the widget through Editor.
 */
using System;
using Android.Content;
using Android.Views;
using MobileClient.Core.Fields.Editors;
using MobileClient.Data;

namespace MobileClient.Android.Activities.Editors
{
    abstract class AndroidEditor
    {
        public AndroidEditor(Context context, IEditor editor)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (editor == null)
                throw new ArgumentNullException("editor");

            Context = context;
            Editor = editor;
        }

        public Context Context { get; private set; }
        public IEditor Editor { get; private set; }

        public View View { get; protected set; }

        public abstract void SetValue(object value);
        public abstract object GetValue();

        public void ReadValue(DataRow row)
        {
            SetValue(Editor.GetValue(row));
        }

        public void WriteValue(DataRow row)
        {
            Editor.SetValue(row, GetValue());
        }
    }
}
