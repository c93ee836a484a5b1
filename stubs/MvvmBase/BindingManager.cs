// Stand-in for MvvmBase.DataBinding (not served): bindings that follow a property path through
// PropertyChanged and call their action with the value at its end.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace MvvmBase.DataBinding
{
    public class BindingManager
    {
        readonly List<Binding> bindings = new List<Binding>();
        object source;

        public BindingManager()
        {
        }

        public BindingManager(object source)
        {
            this.source = source;
        }

        protected object SourceObject
        {
            get { return source; }
            set
            {
                source = value;
                foreach (var binding in bindings)
                    binding.Attach(source);
            }
        }

        public void AddBinding<V>(string propertyName, Action<V> action)
        {
            var steps = new List<Func<object, object>>();
            foreach (var name in propertyName.Split('.'))
                steps.Add(o => o.GetType().GetProperty(name)?.GetValue(o));
            Add(propertyName.Split('.'), steps, action);
        }

        protected void Add<V>(string[] names, List<Func<object, object>> steps, Action<V> action)
        {
            var binding = new Binding(names, steps, v => action(v == null ? default(V) : (V)v));
            bindings.Add(binding);
            binding.Attach(source);
        }

        class Binding
        {
            readonly string[] names;
            readonly List<Func<object, object>> steps;
            readonly Action<object> action;
            readonly List<(INotifyPropertyChanged Owner, string Name)> watched = new List<(INotifyPropertyChanged, string)>();
            object source;

            public Binding(string[] names, List<Func<object, object>> steps, Action<object> action)
            {
                this.names = names;
                this.steps = steps;
                this.action = action;
            }

            public void Attach(object source)
            {
                this.source = source;
                Refresh();
            }

            // Watches every object on the path again and calls the action with the value at its end.
            void Refresh()
            {
                foreach (var w in watched)
                    w.Owner.PropertyChanged -= OnPropertyChanged;
                watched.Clear();
                if (source == null)
                    return;
                object value = source;
                for (int i = 0; i < steps.Count && value != null; i++)
                {
                    if (value is INotifyPropertyChanged n)
                    {
                        n.PropertyChanged += OnPropertyChanged;
                        watched.Add((n, names[i]));
                    }
                    value = steps[i](value);
                }
                action(value);
            }

            void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (watched.Exists(w => w.Owner == sender && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == w.Name)))
                    Refresh();
            }
        }
    }

    public class BindingManager<T> : BindingManager
    {
        public BindingManager()
        {
        }

        public BindingManager(T source)
            : base(source)
        {
        }

        /// <summary>
        /// Setting it moves every binding to the new source and calls each action with its value.
        /// </summary>
        public T Source
        {
            get { return (T)SourceObject; }
            set { SourceObject = value; }
        }

        public void AddBinding<V>(Expression<Func<T, V>> path, Action<V> action)
        {
            var names = new List<string>();
            var steps = new List<Func<object, object>>();
            var node = path.Body;
            while (node is MemberExpression member)
            {
                names.Insert(0, member.Member.Name);
                if (member.Member is PropertyInfo property)
                    steps.Insert(0, property.GetValue);
                else
                    steps.Insert(0, ((FieldInfo)member.Member).GetValue);
                node = member.Expression;
            }
            if (!(node is ParameterExpression))
                throw new ArgumentException("The path must be a chain of properties of the parameter.", nameof(path));
            Add(names.ToArray(), steps, action);
        }
    }
}
