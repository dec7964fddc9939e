/*
 * Colour palettes for each species and the weighted random choice among them. A Coat parses its
 * hex colours once and maps its rarity to a draw weight. Coats are referred to by their position
 * in a species array, so Roll, Mix and Blend return indices and Get turns an index back into a
 * Coat. Mix picks between two parent indices, a colour-blended nearest match, or a fresh weighted
 * roll.
 */
using System;
using UnityEngine;

namespace CozyCritters
{
    public class Coat
    {
        public string Key;
        public Color Fur;
        public Color Belly;
        public Color Patch;
        public Rarity Rarity;
        public bool Shiny;

        /// <summary>
        /// A null patch reuses the fur colour.
        /// </summary>
        public Coat(string key, string fur, string belly, string patch, Rarity r, bool shiny = false)
        {
            Key = key;
            Fur = Hex(fur);
            Belly = Hex(belly);
            Patch = patch == null ? Fur : Hex(patch);
            Rarity = r;
            Shiny = shiny;
        }

        private static Color Hex(string h)
        {
            Color c;
            ColorUtility.TryParseHtmlString("#" + h, out c);
            return c;
        }

        /// <summary>
        /// Weights sum to 65.05 for hamsters, so the one legendary coat (0.45) is drawn about 0.7%
        /// of the time by Roll.
        /// </summary>
        public float Weight
        {
            get
            {
                switch (Rarity)
                {
                    case Rarity.Common:
                        return 10f;
                    case Rarity.Uncommon:
                        return 4f;
                    case Rarity.Rare:
                        return 1.3f;
                    default:
                        return 0.45f;
                }
            }
        }
    }

    public static class Coats
    {
        public static readonly Coat[] Hamster =
        {
            new Coat("golden",   "D9963F", "F5EBDD", null,     Rarity.Common),
            new Coat("black",    "2B2725", "45403C", null,     Rarity.Common),
            new Coat("grey",     "8D8A86", "D8D3CC", null,     Rarity.Common),
            new Coat("greywhite","9A9895", "F4F1EC", "F4F1EC", Rarity.Common),
            new Coat("cream",    "EAD3A8", "FAF3E6", null,     Rarity.Common),
            new Coat("cinnamon", "B36A3C", "EFD9C3", null,     Rarity.Uncommon),
            new Coat("panda",    "2A2626", "F2EFEA", "F2EFEA", Rarity.Uncommon),
            new Coat("sable",    "5A4433", "8A7461", null,     Rarity.Uncommon),
            new Coat("snow",     "F7F5F2", "FFFFFF", null,     Rarity.Rare),
            new Coat("lilac",    "A99AAE", "E8E1EA", null,     Rarity.Rare),
            new Coat("odingold", "F2C14E", "FFE9A8", "FFD36B", Rarity.Legendary, true),
        };

        public static readonly Coat[] GuineaPig =
        {
            new Coat("ginger",     "C77B3A", "F2E3CF", null,     Rarity.Common),
            new Coat("white",      "F4F2EE", "FFFFFF", null,     Rarity.Common),
            new Coat("black",      "2D2926", "45403C", null,     Rarity.Common),
            new Coat("gingerwhite","F1ECE3", "F7F2EA", "C77B3A", Rarity.Common),
            new Coat("dutch",      "F1ECE3", "F7F2EA", "2D2926", Rarity.Uncommon),
            new Coat("agouti",     "8A6E4E", "C8B193", null,     Rarity.Common),
            new Coat("cream",      "E9D3A6", "F7EBD3", null,     Rarity.Common),
            new Coat("chocolate",  "5B3A29", "7A5440", null,     Rarity.Uncommon),
            new Coat("lilac",      "B5A4B8", "E5DCE7", null,     Rarity.Rare),
            new Coat("moon",       "C9CED6", "EEF1F5", "6E7685", Rarity.Rare),
            new Coat("odingold",   "F2C14E", "FFE9A8", "FFD36B", Rarity.Legendary, true),
        };

        /// <summary>
        /// Any species other than GuineaPig uses the hamster table.
        /// </summary>
        public static Coat[] For(Species s)
        {
            return s == Species.GuineaPig ? GuineaPig : Hamster;
        }

        /// <summary>
        /// Out-of-range indices are clamped: -3 gives the first coat and 99 the last.
        /// </summary>
        public static Coat Get(Species s, int i)
        {
            Coat[] c = For(s);
            return c[Mathf.Clamp(i, 0, c.Length - 1)];
        }

        /// <summary>
        /// Walks the table subtracting weights until the draw is used up. A hamster draw of 52
        /// leaves 2 after the five commons, and cinnamon's 4 then takes it below zero, giving index
        /// 5. The final return 0 covers rounding at the top end.
        /// </summary>
        public static int Roll(Species s, System.Random rng)
        {
            Coat[] c = For(s);
            float total = 0f;
            foreach (Coat k in c)
            {
                total += k.Weight;
            }
            float r = (float)rng.NextDouble() * total;
            for (int i = 0; i < c.Length; i++)
            {
                r -= c[i].Weight;
                if (r <= 0f)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// 40% parent a, 40% parent b, 15% blended colour, 5% a fresh roll.
        /// </summary>
        public static int Mix(Species s, int a, int b, System.Random rng)
        {
            double r = rng.NextDouble();
            if (r < 0.40)
            {
                return a;
            }
            if (r < 0.80)
            {
                return b;
            }
            if (r < 0.95)
            {
                return Blend(s, a, b);
            }
            return Roll(s, rng);
        }

        /// <summary>
        /// Averages both parents' fur and belly and returns the closest coat, weighting fur
        /// distance double. Legendary coats are eligible only if a parent already has one. Parents
        /// get a 0.02 penalty, so a near-identical distinct coat beats them. Ties keep the lower
        /// index, and the patch colour is ignored.
        /// </summary>
        public static int Blend(Species s, int a, int b)
        {
            Coat[] all = For(s);
            Coat ca = Get(s, a);
            Coat cb = Get(s, b);
            Color f = Color.Lerp(ca.Fur, cb.Fur, 0.5f);
            Color be = Color.Lerp(ca.Belly, cb.Belly, 0.5f);
            int best = a;
            float bestD = float.MaxValue;
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i].Rarity == Rarity.Legendary && i != a && i != b)
                {
                    continue;
                }
                float d = Dist(all[i].Fur, f) * 2f + Dist(all[i].Belly, be);
                if (i == a || i == b)
                {
                    d += 0.02f;
                }
                if (d < bestD)
                {
                    bestD = d;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Squared RGB distance; alpha is ignored.
        /// </summary>
        private static float Dist(Color x, Color y)
        {
            return (x.r - y.r) * (x.r - y.r) + (x.g - y.g) * (x.g - y.g) + (x.b - y.b) * (x.b - y.b);
        }
    }
}
