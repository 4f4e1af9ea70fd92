/*
 * Narrows a LINQ query by combining a caller's condition with either a not-deleted check, when no
 * since time is given, or an updated-after check otherwise. The selector lambdas are rebound onto
 * the condition's parameter through ExpressionUtils, so the combined predicate has a single
 * parameter that a query provider can translate.
 */
using System;
using System.Linq.Expressions;
using Zalrator.Data.Helpers;


namespace Zalrator.Data.Extensions;

public static class QueryableExtension
{
    public static IQueryable<T> WithSinceFilter<T>(
        this IQueryable<T> source,
        DateTime? since,
        Expression<Func<T, bool>> userCondition,
        Expression<Func<T, DateTime>> updatedAtSelector,
        Expression<Func<T, bool>> isDeletedSelector)
    {
        if (!since.HasValue)
        {
            var param = userCondition.Parameters[0];

            var notDeleted = Expression.Lambda<Func<T, bool>>(
                Expression.Not(ExpressionUtils.WithParameter(isDeletedSelector, param)),
                param
            );

            var combined = ExpressionUtils.AndAlso(userCondition, notDeleted);

            return source.Where(combined);
        }
        else
        {
            // isDeletedSelector is not applied on this branch, so rows marked deleted are included
            // when their updated time is strictly greater than since.
            var param = userCondition.Parameters[0];

            var timeCheck = Expression.Lambda<Func<T, bool>>(
                Expression.GreaterThan(
                    ExpressionUtils.WithParameter(updatedAtSelector, param),
                    Expression.Constant(since.Value)
                ),
                param
            );

            var combined = ExpressionUtils.AndAlso(userCondition, timeCheck);

            return source.Where(combined);
        }
    }
}
