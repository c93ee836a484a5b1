/*
 * Checks that a binding made from a property path follows every link of that path on objects that
 * report changes through INotifyPropertyChanged. Node raises PropertyChanged from both setters.
 * Each test collects every value the binding passes on into a list. It then compares that list
 * with the exact sequence the changes should produce.
 */
using System.Collections.Generic;
using System.ComponentModel;
using MvvmBase.DataBinding;
using Xunit;

namespace Records.Tests
{
    public class BindingManagerTests
    {
        /// <summary>
        /// Raises PropertyChanged after every assignment, even when the new value equals the old
        /// one.
        /// </summary>
        class Node : INotifyPropertyChanged
        {
            Node child;
            string name;
            public event PropertyChangedEventHandler PropertyChanged;
            public Node Child { get { return child; } set { child = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Child))); } }
            public string Name { get { return name; } set { name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name))); } }
        }

        [Fact]
        public void PathTwoDeepFollowsBothLevels()
        {
            var root = new Node { Child = new Node { Name = "a" } };
            var seen = new List<string>();
            new BindingManager<Node>(root).AddBinding(s => s.Child.Name, seen.Add);

            var old = root.Child;
            root.Child.Name = "b";
            root.Child = new Node { Name = "c" };
            old.Name = "stale";
            root.Child.Name = "d";
            root.Child = null;

            // Trace: "a" comes when the binding is added, "b" from the renamed child, "c" when the
            // child is replaced, and "d" from the new child. "stale" is missing because the
            // replaced child no longer reaches the binding. The final null comes from the child
            // being set to null.
            Assert.Equal(new[] { "a", "b", "c", "d", null }, seen);
        }

        [Fact]
        public void SourceSwapMovesBindings()
        {
            var first = new Node { Name = "first" };
            var second = new Node { Name = "second" };
            var seen = new List<string>();
            var manager = new BindingManager<Node>();
            manager.AddBinding(s => s.Name, seen.Add);

            manager.Source = first;
            manager.Source = second;
            first.Name = "ignored";
            second.Name = "changed";

            // Binding before any source passes nothing on. Each source assignment passes its
            // current Name on, and only the latest source's changes arrive afterwards.
            Assert.Equal(new[] { "first", "second", "changed" }, seen);
        }

        [Fact]
        public void UnrelatedPropertyDoesNotCall()
        {
            var node = new Node { Name = "a" };
            var seen = new List<string>();
            new BindingManager(node).AddBinding<string>("Name", seen.Add);

            // A Child change on the bound node must not pass anything to the "Name" binding, so
            // only the initial "a" is seen.
            node.Child = new Node();

            Assert.Equal(new[] { "a" }, seen);
        }
    }
}
