/*
 * Gives data objects two ways to copy themselves: Clone makes a plain memberwise copy, while
 * DeepClone builds a new T through reflection and copies each public property across. DeepClone
 * gives List and Dictionary properties their own new containers, so adding or removing entries on
 * the copy leaves the source's containers alone, but the elements, keys and values are the same
 * references in both objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace weldeLix.Models.DOs {
    public class DO : ICloneable {

        public object Clone() {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Properties are taken from the runtime type of the new T, and each value is read from
        /// this object cast to T.
        /// </summary>
        public virtual T DeepClone<T>() where T : DO, new() {
            T temp = this as T;
            T final = new T();

            PropertyInfo[] props = final.GetType().GetProperties();
            foreach (var prop in props) {

                // Only types whose namespace is exactly System.Collections.Generic take this
                // branch; a generic collection other than List or Dictionary, such as a HashSet,
                // matches neither inner test and keeps whatever new T() gave it.
                if (prop.PropertyType.Namespace == "System.Collections.Generic") {
                    if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(List<>)) {
                        Type genericType = prop.PropertyType.GetGenericArguments()[0];
                        IList newList = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(genericType));
                        IList items = prop.GetValue(temp, null) as IList;
                        // A null list on the source stays null on the copy rather than becoming an
                        // empty list.
                        if (items == null) {
                            prop.SetValue(final, null, null);
                            continue;
                        }
                        // Example: a source list holding two items yields a new list holding the
                        // same two references, so the copy's list can grow without changing the
                        // source's count.
                        foreach (var item in items) {
                            newList.Add(item);
                        }
                        prop.SetValue(final, newList, null);
                    }
                    else if (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
                        Type keyType = prop.PropertyType.GetGenericArguments()[0];
                        Type valueType = prop.PropertyType.GetGenericArguments()[1];
                        // The new dictionary uses the default key comparer, whatever comparer the
                        // source dictionary was built with.
                        IDictionary newDictionary = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(keyType, valueType));

                        IDictionary items = prop.GetValue(temp, null) as IDictionary;
                        if (items == null) {
                            prop.SetValue(final, null, null);
                            continue;
                        }
                        foreach (var key in items.Keys) {
                            newDictionary.Add(key, items[key]);
                        }

                        prop.SetValue(final, newDictionary, null);
                    }
                }
                else {
                    // Every other property, arrays and nested objects included, is assigned
                    // exactly as the getter returns it.
                    var val = prop.GetValue(temp, null);
                    prop.SetValue(final, val, null);
                }
            }

            return final;
        }

    }
}
