/*
 * Whitelist of raw prefab names the bowl accepts, plus per-species favourites; every favourite
 * also appears in the accepted set. Lookups use the default case-sensitive string comparison.
 */
using System.Collections.Generic;

namespace CozyCritters
{
    public static class Food
    {
        private static readonly HashSet<string> All = new HashSet<string>
        {
            // raw only
            "Raspberry", "Blueberries", "Cloudberry", "Vineberry", "Carrot", "Turnip", "Dandelion", "Thistle", "Fiddleheadfern",
            "Barley", "Flax", "BeechSeeds", "Acorn", "BirchSeeds", "CarrotSeeds", "TurnipSeeds", "OnionSeeds",
        };

        public static bool Accepts(string prefab)
        {
            return All.Contains(prefab);
        }

        /// <summary>
        /// Any species other than GuineaPig is checked against the hamster favourites.
        /// </summary>
        public static bool IsFavourite(Species s, string prefab)
        {
            return (s == Species.GuineaPig ? GuineaFav : HamsterFav).Contains(prefab);
        }

        private static readonly HashSet<string> HamsterFav = new HashSet<string>
        {
            "BeechSeeds", "Acorn", "BirchSeeds", "CarrotSeeds", "TurnipSeeds", "OnionSeeds", "Barley", "Flax",
        };

        private static readonly HashSet<string> GuineaFav = new HashSet<string>
        {
            "Carrot", "Dandelion", "Thistle", "Fiddleheadfern", "Turnip",
        };
    }
}
