using System;
using System.Collections.Generic;

namespace MelviTec
{
    public static class ListExtension
    {
        /// <summary>
        /// Puts the list's items in a random order, in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this List<T> aList)
        {
            for (int i = aList.Count - 1; i > 0; i--)
            {
                int j = Random.Shared.Next(i + 1);
                T lTemp = aList[i];
                aList[i] = aList[j];
                aList[j] = lTemp;
            }
        }
    }
}
