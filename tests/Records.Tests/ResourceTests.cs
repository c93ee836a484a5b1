using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Records.Tests
{
    public class ResourceTests
    {
        // Every Resource.<Kind>.<Name> the records app names must be in the class made from aapt's
        // R.txt; a missing one stops the screen that uses it.
        [Fact]
        public void GeneratedResourceClassHoldsEveryNameTheAppUses()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "MobileClient.sln")))
                root = Path.GetDirectoryName(root);
            var uses = Directory.GetFiles(Path.Combine(root, "004_MobileClient", "src", "Android"), "*.cs", SearchOption.AllDirectories)
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), @"(?<![\w.:])Resource\.(\w+)\.(\w+)"))
                .Select(m => m.Groups[1].Value + "." + m.Groups[2].Value)
                .Distinct().ToList();
            var missing = uses.Where(use => typeof(MobileClient.Android.Resource).GetNestedType(use.Split('.')[0])?.GetField(use.Split('.')[1]) == null);

            Assert.True(uses.Count > 200);
            Assert.Empty(missing);
        }
    }
}
