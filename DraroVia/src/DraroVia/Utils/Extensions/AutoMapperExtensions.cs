using AutoMapper;

using System;

namespace DraroVia.Utils.Extensions
{
    public static class AutoMapperExtensions
    {
        /// <summary>
        /// Maps a member with special requirements, e.g. not type-safe.
        /// Overloads: <see cref="MapMembers{TSource,TDestination}(IMappingExpression{TSource, TDestination}, Action{TDestination, TSource, ResolutionContext})"/>
        /// </summary>
        /// <seealso cref="MapMembers{TSource,TDestination}(IMappingExpression{TSource, TDestination}, Action{TDestination, TSource, ResolutionContext})"/>
        public static IMappingExpression<TSource, TDestination> MapMembers<TSource, TDestination>(this IMappingExpression<TSource, TDestination> mappingExpression,
            Action<TDestination, TSource> mapAction)
        {
            // AfterMap runs once normal member mapping is done, so mapAction can overwrite mapped
            // values. Arguments are swapped: destination first, then source.
            return mappingExpression.AfterMap((src, dest) => mapAction(dest, src));
        }

        /// <summary>
        /// Maps a member with special requirements, e.g. not type-safe.
        /// Overloads: <see cref="MapMembers{TSource,TDestination}(IMappingExpression{TSource, TDestination}, Action{TDestination, TSource})"/>
        /// </summary>
        /// <seealso cref="MapMembers{TSource,TDestination}(IMappingExpression{TSource, TDestination}, Action{TDestination, TSource})"/>
        public static IMappingExpression<TSource, TDestination> MapMembers<TSource, TDestination>(this IMappingExpression<TSource, TDestination> mappingExpression,
            Action<TDestination, TSource, ResolutionContext> mapAction)
        {
            // Same as the overload above, with the ResolutionContext passed through for nested Map
            // calls or its Items.
            return mappingExpression.AfterMap((src, dest, context) => mapAction(dest, src, context));
        }

        /// <summary>
        /// Ignores a member. Useful when using ReverseMap(), which makes all members bi-directional by default (so they are mapped).
        /// </summary>
        public static IMappingExpression<TSource, TDestination> IgnoreMember<TSource, TDestination, TMember>(this IMappingExpression<TSource, TDestination> mappingExpression,
            System.Linq.Expressions.Expression<Func<TDestination, TMember>> destinationMember)
        {
            // ForMember changes the expression in place; the same instance is returned so calls
            // keep chaining.
            mappingExpression.ForMember(destinationMember, act => act.Ignore());

            return mappingExpression;
        }
    }
}
