/*
 * Maps master data by convention, with locations, items and parties keyed by their Code. Parties
 * and regions share one table, told apart by its Type column.
 */
using System.Collections.Generic;
using com.Daldezo.Entity.MD;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace com.Daldezo.Persistence
{
    public static partial class Mappings
    {
        static partial void MapMd(ConventionModelMapper mapper, IList<HbmSqlQuery> queries)
        {
            mapper.Class<UomConversion>(c => { });
            mapper.Class<Location>(c => c.Id(x => x.Code, m => m.Generator(Generators.Assigned)));
            mapper.Class<Item>(c => c.Id(x => x.Code, m => m.Generator(Generators.Assigned)));
            mapper.Class<FinanceCalendar>(c => { });
            // A region is a party: both in MD_Party, told apart by Type.
            mapper.Class<Party>(c =>
            {
                c.Id(x => x.Code, m => m.Generator(Generators.Assigned));
                // Rows whose Type is "Region" load as Region. Other values need a mapping of their
                // own.
                c.Discriminator(d => d.Column("Type"));
            });
            mapper.Subclass<Region>(c =>
            {
                // BeforeMapClass, where the convention turns laziness off, handles classes only,
                // so this subclass sets it itself.
                c.Lazy(false);
                c.DiscriminatorValue("Region");
            });
        }
    }
}
