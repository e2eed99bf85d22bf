// Stand-in for EntityFramework.Extended (not served here): batch Update and Delete of the rows a query
// matches, saved at once through Entity Framework 6.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace EntityFramework.Extensions
{
    public static class BatchExtensions
    {
        public static int Delete<TEntity>(this IQueryable<TEntity> source) where TEntity : class
        {
            return Run(source, (context, entity) => context.DeleteObject(entity));
        }

        // updateExpression is a member initialization (x => new T { A = ..., B = ... }); each assigned
        // member is set on every matching row.
        public static int Update<TEntity>(this IQueryable<TEntity> source, Expression<Func<TEntity, TEntity>> updateExpression) where TEntity : class
        {
            var init = updateExpression.Body as MemberInitExpression;
            if (init == null) throw new ArgumentException("The update expression must initialize members: x => new T { A = ... }.", "updateExpression");
            var setters = init.Bindings.Cast<MemberAssignment>().Select(b => new
            {
                Property = (PropertyInfo)b.Member,
                Value = Expression.Lambda<Func<TEntity, object>>(Expression.Convert(b.Expression, typeof(object)), updateExpression.Parameters).Compile()
            }).ToList();
            return Run(source, (context, entity) => setters.ForEach(s => s.Property.SetValue(entity, s.Value(entity))));
        }

        // The query runs again in a second context on the same connection and model, and that context
        // saves the change, so the caller's context (its loaded entities and pending changes) is untouched,
        // as with a statement run straight on the database.
        private static int Run<TEntity>(IQueryable<TEntity> source, Action<ObjectContext, TEntity> change) where TEntity : class
        {
            var owner = new QueryRoots().Find(source.Expression);
            if (owner == null) throw new InvalidOperationException("The query is not an Entity Framework query.");
            using (var context = new ObjectContext((EntityConnection)owner.Connection, false))
            {
                context.DefaultContainerName = owner.DefaultContainerName;
                context.ContextOptions.LazyLoadingEnabled = false;
                context.ContextOptions.ProxyCreationEnabled = false;
                var expression = new QueryRoots { Target = context }.Visit(source.Expression);
                var entities = ((IQueryable<TEntity>)context.CreateObjectSet<TEntity>()).Provider.CreateQuery<TEntity>(expression).ToList();
                entities.ForEach(e => change(context, e));
                context.SaveChanges();
                return entities.Count;
            }
        }

        // Finds the context of a query's entity sets, or moves them onto Target.
        private class QueryRoots : ExpressionVisitor
        {
            private static readonly MethodInfo CreateObjectSet = typeof(ObjectContext).GetMethod("CreateObjectSet", Type.EmptyTypes);

            public ObjectContext Target { get; set; }

            private ObjectContext found;

            public ObjectContext Find(Expression expression)
            {
                Visit(expression);
                return found;
            }

            protected override Expression VisitConstant(ConstantExpression node)
            {
                var query = node.Value as ObjectQuery;
                if (query == null) return node;
                if (Target == null)
                {
                    found = found ?? query.Context;
                    return node;
                }
                var set = CreateObjectSet.MakeGenericMethod(((IQueryable)query).ElementType).Invoke(Target, null);
                return Expression.Constant(set, node.Type);
            }
        }
    }
}
