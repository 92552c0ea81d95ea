/*
 * Builds and caches Module instances by name through reflection. The first request for a name
 * resolves the type named name + "Module" and constructs it with the shared Database. Later
 * requests for the same name return that same cached instance.
 */
using System;
using System.Collections.Generic;
using Jalsato.Ville;

namespace Jalsato.Animal
{
    public class ModuleEngine
    {
        private Dictionary<string, Module> mModules;
        private Database mDB;

        public ModuleEngine(Database pDB)
        {
            mDB = pDB;
            mModules = new Dictionary<string, Module>();
        }


        public Module GetModule(string pName)
        {
            if (mModules.ContainsKey(pName))
            {
                return mModules[pName];
            }
            else
            {
                string module_name = pName + "Module";
                // Type.GetType without an assembly name searches only the calling assembly and
                // mscorlib, so pName must include its namespace. For example,
                // "Jalsato.Animal.Shop" resolves "Jalsato.Animal.ShopModule".
                Type type = Type.GetType(module_name);
                if (type == null)
                {
                    throw new Exception(pName + "Module does not exist");
                }
                // The type needs a public constructor that takes a Database. If the type is not a
                // Module, `as` yields null, which the next check reports.
                Module module = Activator.CreateInstance(type, mDB) as Module;
                if (module == null)
                {
                    throw new Exception(pName + "Module is not a Module derivative");
                }
                // The cache key is pName, not the generated type name.
                mModules[pName] = module;
                return module;
            }
        }
    }
}
