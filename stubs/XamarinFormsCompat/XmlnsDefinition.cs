// Stand-in for the Forms 4 types that Forms 5 dropped: they join the Forms XAML namespace, as they were in it.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2014/forms", "Xamarin.Forms", AssemblyName = "XamarinFormsCompat")]
