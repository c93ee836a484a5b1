// Stand-in for Mono.Android's Android.Views.LayoutInflater: builds views from the layout XML files the
// app assembly embeds (element name -> view class, android:id -> the app's Resource.Id value).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        static Dictionary<string, Type> viewTypes;

        LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public static LayoutInflater FromContext(Context context) => From(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var layout = ResourceTable.Layout(resource);
            if (layout.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(layout, root);
                return root;
            }

            var view = Create(layout);
            if (root == null)
                return view;
            var layoutParams = root.GenerateLayoutParams(new XmlAttributes(layout));
            if (!attachToRoot)
            {
                view.LayoutParameters = layoutParams;
                return view;
            }

            root.AddView(view, layoutParams);
            return root;
        }

        View Create(XElement element)
        {
            var attrs = new XmlAttributes(element);
            if (element.Name.LocalName == "include")
            {
                var included = Create(ResourceTable.Layout(ResourceTable.Reference(attrs.Get("layout"))));
                // Only the include tag's id is applied here; Android also lets its layout_
                // attributes override those of the included root view.
                if (attrs.Get("id") is string id)
                    included.Id = ResourceTable.Reference(id);
                return included;
            }

            var type = ViewType(element.Name.LocalName);
            View view;
            try
            {
                // Falls back to a Context-only constructor, where Android requires the (Context,
                // IAttributeSet) one.
                view = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) is ConstructorInfo withAttrs
                    ? (View)withAttrs.Invoke(new object[] { Context, attrs })
                    : (View)Activator.CreateInstance(type, Context);
            }
            catch (TargetInvocationException e)
            {
                // A constructor's exception is rethrown unwrapped, and an unknown class throws
                // InvalidOperationException below; Android wraps both in InflateException.
                ExceptionDispatchInfo.Throw(e.InnerException);
                throw;
            }

            view.ApplyAttributes(attrs);
            if (view is ViewGroup group)
                AddChildren(element, group);
            return view;
        }

        void AddChildren(XElement element, ViewGroup group)
        {
            foreach (var child in element.Elements())
                group.AddView(Create(child), group.GenerateLayoutParams(new XmlAttributes(child)));
        }

        /// <summary>
        /// A widget by its class name (TextView), a support-library or other library view by its Java
        /// name (android.support.v4.widget.DrawerLayout), an app's view by its full .NET name.
        /// </summary>
        static Type ViewType(string name)
        {
            if (viewTypes == null)
            {
                // Names match case-insensitively here, unlike Android's class lookup, which is
                // case-sensitive.
                var types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                var assemblies = new[] { typeof(View).Assembly, ActivityThread.App }
                    .Concat(ActivityThread.App.GetReferencedAssemblies().Select(Load).Where(assembly => assembly != null));
                foreach (var type in assemblies.Distinct().SelectMany(Types).Where(type => type != null && typeof(View).IsAssignableFrom(type) && !type.IsAbstract))
                {
                    types.TryAdd(type.FullName, type);
                    if (type.Assembly == typeof(View).Assembly)
                        types.TryAdd(type.Name, type);
                }

                viewTypes = types;
            }

            return viewTypes.TryGetValue(name, out var found) ? found : throw new InvalidOperationException("Error inflating class " + name);
        }

        static Assembly Load(AssemblyName name)
        {
            try
            {
                return Assembly.Load(name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types;
            }
        }
    }

    /// <summary>
    /// The attributes of a layout file's element, by local name (android:id -> "id").
    /// </summary>
    sealed class XmlAttributes : Java.Lang.Object, IAttributeSet
    {
        readonly XElement element;

        public XmlAttributes(XElement element)
        {
            this.element = element;
        }

        public string Get(string name) => element.Attributes().FirstOrDefault(attribute => attribute.Name.LocalName == name)?.Value;
    }
}
