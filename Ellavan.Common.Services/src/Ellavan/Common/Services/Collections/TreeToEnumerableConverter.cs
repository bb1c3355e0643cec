using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.Common.Services.Collections
{
    //can be use for convert tree structure with childs to single enumerable
    public class TreeToEnumerableConverter<T>
    {
        /// <summary>
        /// Null roots give an empty list. Each root is flattened in turn, in pre-order.
        /// </summary>
        public static IEnumerable<T> Convert(IEnumerable<T> roots, Func<T, IEnumerable<T>> getChilds)
        {
            var res = new List<T>();
            if (roots != null)
            {
                foreach (var root in roots)
                  res.AddRange(Convert(root, getChilds));
            }
            return res;
        }


        /// <summary>
        /// Depth-first pre-order. For A with children B (which has child C) and D, the result is A,
        /// B, C, D. The root is included even when null.
        /// </summary>
        public static IEnumerable<T> Convert(T root, Func<T, IEnumerable<T>> getChilds)
        {
            var res = new List<T>();
            res.Add(root);
            if (root!=null)
                ConvertToStorage(root, getChilds, res);
            return res;

        }

        static void ConvertToStorage(T root, Func<T, IEnumerable<T>> getChilds, List<T> bag)
        {

           // getChilds must return a non-null sequence. The structure must be acyclic, or the
           // recursion never ends.
           foreach (var child in getChilds(root))
            {
                //проигнорируем какие-то данные, неодходимо для того чтоб не нарывалось исключение 
                //- при добавлении в коллекции не может быть елемента с null
                bag.Add(child);
                if (child == null)
                    continue;

                var child1 = child;
                ConvertToStorage(child1, getChilds, bag);
            }
        }

    }
}
