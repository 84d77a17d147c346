// Stands in for EntityFramework.Extended (namespace EntityFramework.Extensions, not served):
// `Delete()` and `Update(t => new T { ... })` on a query of an Entity Framework context. Both are
// carried out through the query's own context: the matching entities are loaded, removed or given
// the new values, and the context saves at once (which also saves what else it had pending; the
// real library sends one statement past the change tracker). Both answer the number of rows.
using System;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace EntityFramework.Extensions
{
    public static class BatchExtensions
    {
        public static int Delete<T>(this IQueryable<T> source) where T : class
        {
            var query = ToObjectQuery(source);
            var entities = query.ToList();
            foreach (var entity in entities) query.Context.DeleteObject(entity);
            query.Context.SaveChanges();
            return entities.Count;
        }

        public static int Update<T>(this IQueryable<T> source, Expression<Func<T, T>> updateExpression) where T : class
        {
            var init = updateExpression.Body as MemberInitExpression
                ?? throw new ArgumentException("The update expression must be of the form t => new T { Member = value, ... }.", nameof(updateExpression));
            var update = updateExpression.Compile();
            var query = ToObjectQuery(source);
            var entities = query.ToList();
            foreach (var entity in entities)
            {
                var values = update(entity);
                foreach (var binding in init.Bindings.Cast<MemberAssignment>())
                {
                    var property = (PropertyInfo)binding.Member;
                    property.SetValue(entity, property.GetValue(values));
                }
            }
            query.Context.SaveChanges();
            return entities.Count;
        }

        // A DbSet or DbQuery keeps its ObjectQuery behind the non-public InternalQuery.
        static ObjectQuery<T> ToObjectQuery<T>(IQueryable<T> source) where T : class
        {
            if (source is ObjectQuery<T> objectQuery) return objectQuery;
            var internalQuery = source.GetType().GetProperty("InternalQuery", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(source);
            return internalQuery?.GetType().GetProperty("ObjectQuery", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(internalQuery) as ObjectQuery<T>
                ?? throw new ArgumentException("The query is not an Entity Framework query.", nameof(source));
        }
    }
}
