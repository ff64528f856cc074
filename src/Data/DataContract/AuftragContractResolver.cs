using System;
using System.Data.Entity.Core.Objects;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace Elrovia.Elster.Versendeliste.Data.DataContract
{
    /// <summary>
    /// Lets the DataContractSerializer write entity proxies as their entity type and read back the
    /// types of the given assembly by name.
    /// </summary>
    public class AuftragContractResolver : DataContractResolver
    {
        private readonly Assembly _Assembly;

        public AuftragContractResolver(Assembly assembly)
        {
            _Assembly = assembly;
        }

        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null)
                ?? _Assembly.GetType(typeNamespace + "." + typeName, false);
        }

        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            // A lazy-loading proxy is written as the entity type it derives from.
            Type entityType = ObjectContext.GetObjectType(type);

            if (knownTypeResolver.TryResolveType(entityType, declaredType, null, out typeName, out typeNamespace))
            {
                return true;
            }

            if (entityType.Assembly != _Assembly)
            {
                return false;
            }

            var dictionary = new XmlDictionary();
            typeName = dictionary.Add(entityType.Name);
            typeNamespace = dictionary.Add(entityType.Namespace);
            return true;
        }
    }
}
