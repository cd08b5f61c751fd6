/*
 * Wraps a List<T> behind range-checked access, and is the base for the module and COM object
 * lists. Every member goes through the Components property, which throws if the protected field
 * has been set to null.
 */
using System;
using System.Collections.Generic;

namespace Reporter
{
    public class ComponentsList <T>
    {
        protected List<T> components;

        public ComponentsList()
        {
            components = new List<T>();
        }

        public int Count
        {
            get
            {
                return Components.Count;
            }
        }

        public void Clear()
        {
            Components.Clear();
        }

        public void Add(T component)
        {
            Components.Add(component);
        }

        /// <summary>
        /// The indexer checks its range but this method does not; List.RemoveAt throws
        /// ArgumentOutOfRangeException for a bad index.
        /// </summary>
        public void Remove(int index)
        {
            Components.RemoveAt(index);
        }
        
        /// <summary>
        /// Valid indices run from 0 to Count - 1. With Count 3, index 3 or -1 throws
        /// IndexOutOfRangeException with a message that names the index and the count.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if ((index >= Components.Count) || (index < 0))
                    throw new IndexOutOfRangeException("Index " + index.ToString() + " out of range. Components count is " + Components.Count);
                return Components[index];
            }
            set
            {
                if ((index >= Components.Count) || (index < 0))
                    throw new IndexOutOfRangeException("Index " + index.ToString() + " out of range. Components count is " + Components.Count);
                Components[index] = value;
            }
        }

        public List<T> Components
        {
            get
            {
                if (null == components)
                    throw new NullReferenceException("Components object not initialized");
                return components;
            }
        }       
    }
}
