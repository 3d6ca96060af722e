/*
 * Compiles the code mapping of every entity type in the com.Daldezo.Entity namespaces. The
 * BeforeMapClass handler applies the shared convention first. Each module's MapXxx then adds its
 * own exceptions and named queries to the shared queries list, and Build attaches that list to the
 * compiled mapping. The result is what DatabaseSchema.BuildConfiguration adds to the NHibernate
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Entity.PRD;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace com.Daldezo.Persistence
{
    /// <summary>
    /// Mapping by code. By convention an entity of com.Daldezo.Entity.XXX is stored in table
    /// XXX_Name (Master → Mstr, Detail → Det), is not lazy, has its key in Id (identity when int)
    /// and a column per property of the same name. Each module lists its entities, their
    /// exceptions to that convention and its named queries in a Mappings.XXX.cs of its own.
    /// </summary>
    public static partial class Mappings
    {
        public static HbmMapping Build()
        {
            var mapper = new ConventionModelMapper();
            var queries = new List<HbmSqlQuery>();
            // Every type handed to CompileMappingFor counts as an entity and as a root, so the
            // namespace filter below decides what is mapped.
            mapper.IsEntity((type, declared) => declared);
            mapper.IsRootEntity((type, declared) => declared);
            mapper.BeforeMapClass += (inspector, type, map) =>
            {
                map.Lazy(false);
                map.Table(TableName(type));
                // The convention key: an int Id becomes an identity column, and any other type is
                // set by the code. A class that maps its own Id in a MapXxx overrides this, since
                // BeforeMapClass runs before those customizers.
                if (type.GetProperty("Id") != null)
                {
                    map.Id(type.GetProperty("Id"), id => id.Generator(type.GetProperty("Id").PropertyType == typeof(int) ? Generators.Identity : Generators.Assigned));
                }
            };

            // Modules only add customizers and queries here. Nothing is compiled until
            // CompileMappingFor below, so their order doesn't change the mapping.
            MapPrd(mapper);
            MapAcc(mapper, queries);
            MapBil(mapper, queries);
            MapCust(mapper, queries);
            MapInp(mapper, queries);
            MapInv(mapper, queries);
            MapMd(mapper, queries);
            MapMrp(mapper, queries);
            MapOrd(mapper, queries);
            MapScm(mapper, queries);
            MapSys(mapper, queries);
            MapView(mapper, queries);

            // Only types whose namespace starts with com.Daldezo.Entity are mapped, and that
            // includes nested ones such as com.Daldezo.Entity.MRP.TRANS.
            HbmMapping mapping = mapper.CompileMappingFor(typeof(Mappings).Assembly.GetTypes().Where(t => t.Namespace != null && t.Namespace.StartsWith("com.Daldezo.Entity")));
            // The named native queries are attached to the mapping alongside the classes.
            mapping.Items1 = queries.ToArray();
            return mapping;
        }

        static partial void MapAcc(ConventionModelMapper mapper, IList<HbmSqlQuery> queries);
        static partial void MapBil(ConventionModelMapper mapper, IList<HbmSqlQuery> queries);
        static partial void MapCust(ConventionModelMapper mapper, IList<HbmSqlQuery> queries);
        static partial void MapInp(ConventionModelMapper mapper, IList<HbmSqlQuery> queries);
        static partial void MapInv(ConventionModelMapper mapper, IList<HbmSqlQuery> queries);
        static partial void MapMd(ConventionModelMapper mapper, IList<HbmSqlQuery> queries);
        static partial void MapMrp(ConventionModelMapper mapper, IList<HbmSqlQuery> queries);
        static partial void MapOrd(ConventionModelMapper mapper, IList<HbmSqlQuery> queries);
        static partial void MapScm(ConventionModelMapper mapper, IList<HbmSqlQuery> queries);
        static partial void MapSys(ConventionModelMapper mapper, IList<HbmSqlQuery> queries);
        static partial void MapView(ConventionModelMapper mapper, IList<HbmSqlQuery> queries);

        /// <summary>
        /// The fourth namespace segment is the module. For example, com.Daldezo.Entity.ORD with
        /// OrderMaster gives ORD_OrderMstr, and com.Daldezo.Entity.MRP.MD with MrpPlanMaster gives
        /// MRP_MrpPlanMstr. Every occurrence of Master or Detail is replaced. A namespace with
        /// fewer than four segments throws here.
        /// </summary>
        private static string TableName(Type type)
        {
            string module = type.Namespace.Split('.')[3];
            return module + "_" + type.Name.Replace("Master", "Mstr").Replace("Detail", "Det");
        }

        /// <summary>
        /// A named native query that returns entities of type T: "select * from USP_…(?,?)".
        /// </summary>
        private static void NamedQuery<T>(IList<HbmSqlQuery> queries, string name, string sql)
        {
            // The single return of alias x makes NHibernate read each row's columns into an entity
            // of T, so the query's column names must match T's mapped columns.
            queries.Add(new HbmSqlQuery
            {
                name = name,
                Text = new[] { sql },
                Items = new object[] { new HbmReturn { alias = "x", @class = typeof(T).AssemblyQualifiedName } }
            });
        }

        /// <summary>
        /// The production-planning entities take no named queries, so only the mapper is passed.
        /// </summary>
        private static void MapPrd(ConventionModelMapper mapper)
        {
            mapper.Class<RoutingDetail>(c => { });
            mapper.Class<RoutingMaster>(c => c.Id(x => x.Code, m => m.Generator(Generators.Assigned)));
            mapper.Class<PlanBackflush>(c => { });
            mapper.Class<ProductLineLocationDetail>(c => { });
            mapper.Class<ShiftDetail>(c => { });
            mapper.Class<ShiftMaster>(c => c.Id(x => x.Code, m => m.Generator(Generators.Assigned)));
        }
    }
}
