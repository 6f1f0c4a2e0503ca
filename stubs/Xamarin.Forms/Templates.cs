// Stand-in for Xamarin.Forms DataTemplate, DataTemplateSelector and ResourceDictionary (own keys,
// then merged dictionaries, last merged first).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    public class ElementTemplate
    {
        internal ElementTemplate() { }
        internal ElementTemplate(Type type) : this(() => Activator.CreateInstance(type)) { }
        internal ElementTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate)); }
        public Func<object> LoadTemplate { get; set; }
        public object CreateContent() => LoadTemplate?.Invoke() ?? throw new InvalidOperationException("The template has no content");
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { Type = type; }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
        internal Type Type { get; }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var t = OnSelectTemplate(item, container);
            // When the chosen template is itself a selector, this stub asks that selector in turn
            // and returns its answer, whereas Xamarin.Forms throws NotSupportedException when
            // OnSelectTemplate returns a selector.
            return t is DataTemplateSelector s ? s.SelectTemplate(item, container) : t;
        }
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> own = new Dictionary<string, object>();
        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new ObservableCollection<ResourceDictionary>();
        public Uri Source { get; set; }

        public bool TryGetValue(string key, out object value)
        {
            if (own.TryGetValue(key, out value)) return true;
            foreach (var m in MergedDictionaries.Reverse())
                if (m.TryGetValue(key, out value)) return true;
            return false;
        }

        public object this[string key]
        {
            get => TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set => own[key] = value;
        }

        public void Add(string key, object value)
        {
            if (own.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            own[key] = value;
        }

        /// <summary>
        /// A style with a Class is stored under its bare class name and overwrites any entry with
        /// that key, while Xamarin.Forms gathers class styles into a list under a prefixed key and,
        /// for an implicit style, throws on a duplicate key.
        /// </summary>
        public void Add(Style style) => own[style.Class ?? style.TargetType.FullName] = style;
        public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);
        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public bool Remove(string key) => own.Remove(key);
        public void Clear() => own.Clear();
        public int Count => own.Count;
        public ICollection<string> Keys => own.Keys;
        public ICollection<object> Values => own.Values;
        public bool IsReadOnly => false;
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => own.Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int index) => ((ICollection<KeyValuePair<string, object>>)own).CopyTo(array, index);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => own.Remove(item.Key);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => own.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
