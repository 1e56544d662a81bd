using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Evnolio.SDK.ConnectionManager
{
    /// <summary>
    /// Maps saved assembly and type names to a loaded type when objects are restored. Only
    /// connections, the types their fields are declared with and plain values are bound; any other
    /// type in the data is refused, so stored bytes cannot make other objects.
    /// </summary>
    internal sealed class DeserializationBinder : SerializationBinder
    {
        private readonly HashSet<Type> declaredTypes = new HashSet<Type>();

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Without an assembly qualifier this searches only the calling assembly and mscorlib.
            Type typeToDeserialize = Type.GetType(typeName);
            if (typeToDeserialize != null)
            {
                return Allowed(typeToDeserialize);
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
                return Allowed(Type.GetType(String.Format("{0}, {1}", typeName, executingAssemblyFullName)));
            }
            
            return Allowed(typeToDeserialize);
        }

        private Type Allowed(Type type)
        {
            if (type == null || IsAllowed(type)) return type;
            throw new SerializationException(String.Format("Type {0} is not part of a connection.", type.FullName));
        }

        private bool IsAllowed(Type type)
        {
            if (type.IsArray) return IsAllowed(type.GetElementType());
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal) ||
                type == typeof(TimeSpan) || type == typeof(Guid) || declaredTypes.Contains(type))
                return true;
            if (Nullable.GetUnderlyingType(type) != null) return IsAllowed(Nullable.GetUnderlyingType(type));
            if (!typeof(EvnolioConnection).IsAssignableFrom(type)) return false;

            // A connection of the host may carry more fields: the types they are declared with may follow it.
            foreach (FieldInfo field in FormatterServices.GetSerializableMembers(type).OfType<FieldInfo>())
            {
                declaredTypes.Add(field.FieldType);
                foreach (var argument in field.FieldType.GetGenericArguments()) declaredTypes.Add(argument);
            }
            return true;
        }
    }
}
