using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Evnolio.SDK.ConnectionManager
{
    /// <summary>
    /// Maps saved assembly and type names to a loaded type when objects are restored.
    /// </summary>
    internal sealed class DeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Without an assembly qualifier this searches only the calling assembly and mscorlib.
            Type typeToDeserialize = Type.GetType(typeName);
            if (typeToDeserialize != null)
            {
                return typeToDeserialize;
            }

            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // An exact full-name match is tried first.
            var assemblyToUse = assemblies.FirstOrDefault(x => x.FullName == assemblyName);
            if (assemblyToUse == null)
            {
                // Matching by simple name alone accepts data saved under another assembly version.
                AssemblyName nameToFind = new AssemblyName(assemblyName);
                assemblyToUse = assemblies.FirstOrDefault(x => x.GetName().Name == nameToFind.Name);
            }

            typeToDeserialize = assemblyToUse != null ? assemblyToUse.GetType(typeName) : null;
            if (typeToDeserialize == null)
            {
                // Last resort: this assembly; Type.GetType returns null if the type is still not
                // found.
                string executingAssemblyFullName = Assembly.GetExecutingAssembly().FullName;
                return Type.GetType(String.Format("{0}, {1}", typeName, executingAssemblyFullName));
            }
            
            return typeToDeserialize;
        }
    }
}
