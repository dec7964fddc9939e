/*
 * Rarity tiers from Common to Legendary, and the two critter species.
 */
namespace CozyCritters;

public enum Rarity
{
    Common,
    Uncommon,
    Rare,
    Legendary
}

public enum Species
{
    Hamster,
    GuineaPig
}
