/*
 * Treats two objects as equal when a key taken from each of them is equal. A projection turns each
 * value into a key. A key comparer then decides equality and hash codes; it is
 * EqualityComparer<TKey>.Default unless one is passed. The static Create overloads only build the
 * generic comparer. They differ only in which type arguments the compiler can infer.
 */
using System;
using System.Collections.Generic;

namespace alroVel
{
    public static class ProjectionEqualityComparer
    {
        public static ProjectionEqualityComparer<TSource, TKey> Create<TSource, TKey>(Func<TSource, TKey> projection)
        {
            return new ProjectionEqualityComparer<TSource, TKey>(projection);
        }

        /// <summary>
        /// The ignored argument is never read. It only lets the compiler infer TSource from a
        /// sample value, which is how an anonymous type can be named.
        /// </summary>
        public static ProjectionEqualityComparer<TSource, TKey> Create<TSource, TKey>(TSource ignored, Func<TSource, TKey> projection)
        {
            return new ProjectionEqualityComparer<TSource, TKey>(projection);
        }
    }

    public static class ProjectionEqualityComparer<TSource>
    {
        public static ProjectionEqualityComparer<TSource, TKey> Create<TKey>(Func<TSource, TKey> projection)
        {
            return new ProjectionEqualityComparer<TSource, TKey>(projection);
        }
    }

    public class ProjectionEqualityComparer<TSource, TKey> : IEqualityComparer<TSource>
    {
        private readonly Func<TSource, TKey> projection;
        private readonly IEqualityComparer<TKey> comparer;

        public ProjectionEqualityComparer(Func<TSource, TKey> projection)
            : this(projection, null)
        {
        }

        public ProjectionEqualityComparer(Func<TSource, TKey> projection, IEqualityComparer<TKey> comparer)
        {
            if (projection == null)
            {
                throw new ArgumentNullException("projection");
            }

            this.comparer = comparer ?? EqualityComparer<TKey>.Default;
            this.projection = projection;
        }

        public bool Equals(TSource x, TSource y)
        {
            // Two nulls are equal and a single null is unequal, so the projection is only called
            // on non-null values. For example, projecting strings to Length makes "ab" and "cd"
            // equal.
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return comparer.Equals(projection(x), projection(y));
        }

        public int GetHashCode(TSource obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Hashes the projected key with the same comparer that Equals uses, so values with
            // equal keys get equal hash codes.
            return comparer.GetHashCode(projection(obj));
        }

    }
}
