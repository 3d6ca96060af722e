using System;
using System.Linq;
using com.Daldezo.Entity.PRD;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace com.Daldezo.Persistence
{
    /// <summary>
    /// Mapping by code. By convention an entity of com.Daldezo.Entity.XXX is stored in table
    /// XXX_Name (Master → Mstr, Detail → Det), is not lazy, has its key in Id (identity when int)
    /// and a column per property of the same name. Each module lists its entities and their
    /// exceptions to that convention.
    /// </summary>
    public static class Mappings
    {
        public static HbmMapping Build()
        {
            var mapper = new ConventionModelMapper();
            mapper.IsEntity((type, declared) => declared);
            mapper.IsRootEntity((type, declared) => declared);
            mapper.BeforeMapClass += (inspector, type, map) =>
            {
                map.Lazy(false);
                map.Table(TableName(type));
                if (type.GetProperty("Id") != null)
                {
                    map.Id(type.GetProperty("Id"), id => id.Generator(type.GetProperty("Id").PropertyType == typeof(int) ? Generators.Identity : Generators.Assigned));
                }
            };

            MapPrd(mapper);

            return mapper.CompileMappingFor(typeof(Mappings).Assembly.GetTypes().Where(t => t.Namespace != null && t.Namespace.StartsWith("com.Daldezo.Entity")));
        }

        private static string TableName(Type type)
        {
            string module = type.Namespace.Split('.')[3];
            return module + "_" + type.Name.Replace("Master", "Mstr").Replace("Detail", "Det");
        }

        private static void MapPrd(ConventionModelMapper mapper)
        {
            mapper.Class<RoutingDetail>(c => { });
        }
    }
}
