/*
 * Combines predicate lambdas with && or || so the result has one parameter. WithParameter rewrites
 * a lambda's body with ParamReplacer, swapping its first parameter for a given one; AndAlso and
 * OrElse use it to bind the right lambda to the left lambda's parameter before building the
 * combined lambda. Without this rebinding the body would reference a parameter the new lambda does
 * not declare, which fails when compiled or translated.
 */
using System;
using System.Linq;
using System.Linq.Expressions;


namespace Zalrator.Data.Helpers;

//這讓你可以：
//寫 x.IsLearned && x.IsReviewed
//但不用自己管 Parameter
public static class ExpressionUtils
{
    public static Expression WithParameter(
        LambdaExpression expr,
        ParameterExpression param)
    {
        // Only the first parameter is swapped, and only the body is returned, not a lambda, so
        // callers must wrap it in a new lambda with param.
        var visitor = new ParamReplacer(expr.Parameters[0], param);
        return visitor.Visit(expr.Body);
    }
    public static System.Linq.Expressions.Expression<Func<T, bool>> AndAlso<T>(
        System.Linq.Expressions.Expression<Func<T, bool>> left,
        System.Linq.Expressions.Expression<Func<T, bool>> right)
    {
        // ★ 只建立一次參數
        var param = left.Parameters[0];

        // ★ 把 right 綁到同一個 param
        var rightBody = WithParameter(right, param);

        // ★ 用 left 的 parameter 建 lambda
        return Expression.Lambda<Func<T, bool>>(
            Expression.AndAlso(left.Body, rightBody),
            param
        );
    }

    public static System.Linq.Expressions.Expression<Func<T, bool>> OrElse<T>(
        System.Linq.Expressions.Expression<Func<T, bool>> left,
        System.Linq.Expressions.Expression<Func<T, bool>> right)
    {
        var param = left.Parameters[0];
        var rightBody = WithParameter(right, param);

        return Expression.Lambda<Func<T, bool>>(
            Expression.OrElse(left.Body, rightBody),
            param
        );
    }
}

internal sealed class ParamReplacer : ExpressionVisitor
{
    private readonly ParameterExpression _from;
    private readonly ParameterExpression _to;

    public ParamReplacer(ParameterExpression from, ParameterExpression to)
    {
        _from = from;
        _to = to;
    }

    protected override Expression VisitParameter(ParameterExpression node)
    {
        // Matching is by reference, so a different ParameterExpression with the same name and type
        // is left unchanged.
        return node == _from ? _to : base.VisitParameter(node);
    }
}
