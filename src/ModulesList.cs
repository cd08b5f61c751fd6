using System;
using System.Collections.Generic;

namespace Reporter
{
    public class ModulesList : ComponentsList<Module>
    {
        public Boolean CollectInformation()
        {
            foreach (Module module in Components)
                module.CollectInformation();
            return true;
        }

        /// <summary>
        /// Adds a module by its name alone, beside the base Add(T); other details are filled in
        /// later by CollectInformation.
        /// </summary>
        public void Add(String name)
        {
            Module module = new Module();            
            module.Name = name;
            Components.Add(module);            
        }

        /// <summary>
        /// Matches on the Name given to Add, so a module can be removed before it is collected. Only
        /// the first match is removed.
        /// </summary>
        public void Remove(String name)
        {
            foreach (Module module in Components)
                if (name == module.Name)
                {
                    Components.Remove(module);
                    break;
                }
        }
    }
}
