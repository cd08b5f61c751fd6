/*
 * Keeps a list of COMObject entries, each built from a name and a CLSID, and adds name and CLSID
 * lookups to the generic ComponentsList. CollectInformation asks each entry, in list order, to
 * gather its own data and returns true whatever the entries do.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Reporter
{
    public class COMObjectsList : ComponentsList<COMObject>
    {
        public Boolean CollectInformation()
        {
            foreach (COMObject component in Components)            
                component.CollectInformation();
            return true;
        }

        public void Add(String name, String clsID)
        {
            COMObject component = new COMObject(name, clsID);
            Components.Add(component);
        }

        /// <summary>
        /// Removes only the first entry whose CLSID matches; the break leaves the loop right after
        /// the removal, before the enumerator moves on over the changed list.
        /// </summary>
        public void Remove(String clsID)
        {
            foreach (COMObject component in Components)
                if (clsID == component.CLSID)
                {
                    Components.Remove(component);
                    break;
                }
        }

        /// <summary>
        /// Get returns the first entry with that name, or null; set replaces every entry with that
        /// name and adds nothing when none matches.
        /// </summary>
        public COMObject this[String name]
        {
            get
            {
                foreach (COMObject component in components)
                    if (name == component.Name)
                        return component;
                return null;
            }
            set
            {
                for (int i = 0; i < Components.Count; i++)
                    if (name == Components[i].Name)
                        Components[i] = value;
            }
        }
    }
}
