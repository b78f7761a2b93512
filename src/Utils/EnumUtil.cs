/*
 * Gives an enum type T two helpers: checking whether an int matches a defined member, and looping
 * over its values in a foreach without casting each item from the untyped array that
 * Enum.GetValues returns.
 */
using System;
using System.Collections.Generic;

namespace IxbeZo.Utils
{
    public static class EnumUtil<T>
    {
        /// <summary>
        /// 指定した整数値がT型の列挙型で定義されているかを返す。
        /// </summary>
        /// <param name="n">調べる整数値</param>
        /// <returns>整数値がT型の列挙型で定義されていればtrue、でなければfalse</returns>
        public static bool IsDefined(int n)
        {
            // Throws ArgumentException when T is not an enum, or when its underlying type is not
            // int.
            return Enum.IsDefined(typeof(T), n);
        }

        /// <summary>
        /// T型の列挙型の要素を提供する列挙子（Enumerator）を返す。
        /// </summary>
        public static EnumerateEnum Enumerate()
        {
            return new EnumerateEnum();
        }

        /// <summary>
        /// T型の列挙型を要素を提供する列挙子（Enumerator）を提供する。
        /// </summary>
        public class EnumerateEnum
        {
            /// <summary>
            /// T型の列挙型の列挙子（Enumerator）を返す。
            /// foreachで使用するためのもの。
            /// </summary>
            /// <returns>T型列挙型の列挙子（Enumerator）</returns>
            public IEnumerator<T> GetEnumerator()
            {
                // foreach needs only this public GetEnumerator, so EnumerateEnum implements no
                // interface; each loop calls Enum.GetValues again.
                foreach (T e in Enum.GetValues(typeof(T)))
                {
                    yield return e;
                }
            }
        }
    }
}
