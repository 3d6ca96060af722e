using System.Collections.Generic;
using com.Daldezo.Entity.VIEW;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace com.Daldezo.Persistence
{
    public static partial class Mappings
    {
        static partial void MapView(ConventionModelMapper mapper, IList<HbmSqlQuery> queries)
        {
            mapper.Class<WorkingCalendarView>(c => { });
            // The permissions granted to each user, kept as rows of their own here.
            mapper.Class<UserPermissionView>(c => { });
            // Views of Sql/*.sql, read only.
            mapper.Class<LocationDetailView>(c =>
            {
                c.Table("VIEW_LocationDet");
                c.Mutable(false);
                c.SchemaAction(SchemaAction.None);
            });
        }
    }
}
